/*
 * Shows a caller-supplied view under a title, with an optional expand button whose clicks are
 * raised as Expanded; disposing the view disposes its content if the content is disposable.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.CustomControls;


namespace ElvaTo.VariableDetails.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitledView : ContentView , IDisposable
    {
        public bool CanExpand
        {
            // Reports false while the button is still null.
            get { return expandButton?.IsVisible ?? false; }
            set { expandButton.IsVisible = value; }
        }

        public event EventHandler Expanded;
    

        public TitledView()
        {
            
            InitializeComponent();

            // Must follow InitializeComponent, since the setter dereferences expandButton; the
            // button starts hidden.
            CanExpand = false;
        }


        public void Init(string title, Xamarin.Forms.View content)
        {
            contentView.Content = content;
            titleView.Text = title;
        }

        public void Dispose( )
        {
            ((contentView?.Content) as IDisposable)?.Dispose();
        }


        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Passes on the clicked button as the sender, not this view.
            Expanded?.Invoke(sender, e);
        }
    }
}
