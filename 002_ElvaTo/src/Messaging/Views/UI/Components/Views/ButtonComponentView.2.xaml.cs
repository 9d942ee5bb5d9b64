using System;
using System.Threading.Tasks;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.Messaging.Views.UI.Components.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonComponentView : ComponentViewBase
    {
        /// <summary>
        /// Null when the binding context is any other component type, so init assumes a
        /// ButtonComponent is bound.
        /// </summary>
        protected new ButtonComponent Context => BindingContext as ButtonComponent;

        public ButtonComponentView()
        {
            InitializeComponent();
        }

        protected override async Task InitComponentAsync()
        {

            await Context.LoadImage(imageContent, Context.ImageSource);


        }
    }
}
