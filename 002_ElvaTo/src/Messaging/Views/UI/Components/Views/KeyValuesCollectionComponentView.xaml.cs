/*
 * Lists the component's key-value items and runs its click command with the tapped item's key,
 * then clears the selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.Messaging.Views.UI.Components.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeyValuesCollectionComponentView : ComponentViewBase
    {
        protected KeyValuesCollectionComponent Context { get { return fbn as KeyValuesCollectionComponent; } }

        public KeyValuesCollectionComponentView()
        {
            InitializeComponent();
        }

        protected override void InitComponent()
        {
            // The list shows the source's Items collection as given.
            listView.ItemsSource = Context.Source.Items;
        }

        void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            BotParameter item = e.SelectedItem as BotParameter;

            // A null or non-BotParameter selection runs nothing, which covers the event raised
            // when the selection is cleared below.
            if ((item != null) && (Context.ClickCommand.CanExecute(item.Key)))
            {
                Context.ClickCommand.Execute(item.Key);
            }

            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;
        }
    }
}
