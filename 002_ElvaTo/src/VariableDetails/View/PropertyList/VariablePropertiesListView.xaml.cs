/*
 * Hosts a Xamarin.Forms property list and, whenever its view model raises RefreshRequired, makes
 * each bound cell recompute its size. The view-model constructor subscribes, and Dispose
 * unsubscribes by reading the view model back from BindingContext, so BindingContext must still
 * hold it at that point.
 */
using Net.Shared.Helpers;
using System.Linq;
using System.Reflection;
using ElvaTo.VariableDetails.ViewModel.PropertyList;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.VariableDetails.View.PropertyList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VariablePropertiesListView : ContentView, IDisposable
    {
        public VariablePropertiesListView()
        {
            InitializeComponent();
        }

        public VariablePropertiesListView(VariablePropertyListViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
            viewModel.RefreshRequired += ViewModel_RefreshRequired;
        }

        public void Dispose()
        {
            var viewModel = BindingContext as VariablePropertyListViewModel;
            if (viewModel != null)
            {
                viewModel.RefreshRequired -= ViewModel_RefreshRequired;
            }
        }

        private void ViewModel_RefreshRequired(object sender, EventArgs e)
        {
            try
            {
                // Reflection finds the list's TemplatedItems runtime property by name; if it isn't
                // found, nothing is resized.
                var templatedItemsList = propertiesList.GetType()
                    .GetRuntimeProperties()
                    .FirstOrDefault(
                        info => info.Name == "TemplatedItems" );

                if (templatedItemsList != null)
                {
                    // A cell that isn't a ViewCell, or a null list, throws here and ends the loop
                    // early.
                    foreach (ViewCell c in templatedItemsList.GetValue(propertiesList) as ITemplatedItemsList<Cell>)
                    {
                        if (c.BindingContext != null)
                        {
                            c.ForceUpdateSize();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the event raiser never sees an exception.
                Messager.LogError("[REALTIMEDATA]", ex, "Can't refresh cells");
            }
        }
    }
}
