using System;
using System.Threading.Tasks;
using ElvaTo.Messaging.Views.UI.Components.ViewModels;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    public class ComponentViewBase : ContentView
    {
        #region Constructors

        public ComponentViewBase()
        {
            // Init reruns on every binding context change. Null or non-component contexts skip it,
            // and since the handler is async void, nothing awaits init.
            BindingContextChanged += async (sender, e) =>
            {
                if (BindingContext is BaseComponent)
                    await InitComponentAsync();
            };
        }

        #endregion
       
        #region Abstract methods

        protected virtual Task InitComponentAsync() => Task.CompletedTask;

        #endregion

    }

}
