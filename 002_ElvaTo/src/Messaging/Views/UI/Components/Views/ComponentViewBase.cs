/*
 * Stores the Component each time the binding context changes, then runs overridable
 * initialization, skipping other context types and logging failures as warnings instead of
 * throwing.
 */
using Net.Shared.Helpers;
using ElvaTo.Messaging.Views.UI.Components.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    public class ComponentViewBase : ContentView
    {
        protected Component fbn;

        protected Component Context => fbn;

        public ComponentViewBase()
        {
            //http://stackoverflow.com/questions/41615658/xamarin-forms-use-grid-and-listview-in-detailsview-template
            VerticalOptions = LayoutOptions.Fill;
        }

        /// <summary>
        /// Default setup does nothing; subclasses override for synchronous work.
        /// </summary>
        protected virtual void InitComponent()
        {
            return;
        }

        protected virtual async Task InitComponentAsync()
        {
            this.InitComponent();
            // Yields after the synchronous setup so the returned task completes asynchronously.
            await Task.Yield();
        }

        /// <summary>
        /// Being async void, callers cannot await or catch this, so errors are logged here.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // The as-cast gives null for non-Component contexts, which leaves fbn null and
                // skips initialization.
                fbn = BindingContext as Component;
                if (fbn == null)
                    return;

                await InitComponentAsync();
            }
            catch (Exception ex)
            {
                Messager.LogWarn("[MODEUI]", $"Error when loading the component {fbn?.Name}: {ex}");
            }
        }
    }
}
