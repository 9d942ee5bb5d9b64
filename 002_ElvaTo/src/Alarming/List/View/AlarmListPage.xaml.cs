/*
 * Shows an alarm list view model and keeps the toolbar in step with that model's selection-mode
 * flag. The toolbar is rebuilt once at construction and again on every change of the flag.
 * Appearing and disappearing are passed on to the view model when it implements IDisappearable. A
 * back press in selection mode leaves selection mode.
 */
using XamarinEssentials = Xamarin.Essentials;
using ElvaTo.Alarming.List.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Interfaces;
using Newtonsoft.Json;
using ElvaTo.CustomControls;
using ElvaTo.Core;

namespace ElvaTo.Alarming.List.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmListPage : RootPage
    {
        public AlarmListPage(AlarmListViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            UpdateToolbar();
            // The call above covers the flag's initial value, and this handler covers every later
            // change.
            viewModel.SelectionMode.PropertyChanged += (sender, args) =>
            {
                UpdateToolbar();
            };
        }

        void UpdateToolbar()
        {
            var vm = BindingContext as AlarmListViewModel;

            if (vm == null)
                return;

            // Clearing first stops items from piling up across repeated rebuilds.
            ToolbarItems.Clear();

            if (vm.SelectionMode.Value)
            {
                // On iOS phones only the selection item and a secondary item are shown. Other
                // devices get the full set of actions.
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
                {
                    ToolbarItems.Add(SelectionItem);
                    ToolbarItems.Add(SecondaryToolbarItem);
                }
                else
                {
                    ToolbarItems.Add(AckToolbarItem);
                    ToolbarItems.Add(MaskToolbarItem);
                    ToolbarItems.Add(UnMaskToolbarItem);
                    ToolbarItems.Add(SelectAllToolbarItem);
                    ToolbarItems.Add(UnSelectToolbarItem);
                    ToolbarItems.Add(SelectionItem);
                }
            }
            else
            {
                ToolbarItems.Add(ChangeFilterToolbarItem);
                ToolbarItems.Add(SelectionItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IDisappearable)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            (BindingContext as IDisappearable)?.OnDisappearing();
            base.OnDisappearing();
        }

        public override bool CancelBackButton()
        {
            var vm = BindingContext as AlarmListViewModel;

            if (vm != null)
            {
                if (vm.SelectionMode.Value)
                {
                    vm.ExitSelectionMode();
                    // Returning true consumes the back press; false is returned when not in
                    // selection mode.
                    return true;
                }
            }

            return false;
        }
    }
}
