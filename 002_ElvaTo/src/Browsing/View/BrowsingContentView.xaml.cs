/*
 * Content view for the browsing list that binds to a given list view model and, while shown,
 * copies server health status into its warning text. OnAppearing resolves the health manager once
 * and subscribes; OnDisappearing unsubscribes and clears the field, so a later appearance
 * subscribes again without attaching the handler twice.
 */
using System;
using ElvaTo.Browsing.ViewModel;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using Xamarin.Forms.Xaml;
using Net.Shared.Helpers;
using ElvaTo.Core.EventArg;

namespace ElvaTo.Browsing.View
{
    public partial class BrowsingContentView : IDisappearable
    {
        private IServerHealthManager _healthManager;
        public BrowsingListViewModel ViewModel { get; private set; }

        public BrowsingContentView(BrowsingListViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.BindingContext = this.ViewModel;
            this.InitializeComponent();
        }

        public void OnAppearing()
        {
            if (_healthManager == null)
            {
                _healthManager = Net.Shared.Kernel.Get<IServerHealthManager>(true);
                _healthManager.StatusChanged += _healthManager_StatusChanged;
            }
        }

        public void OnDisappearing()
        {
            if (_healthManager != null)
            {
                _healthManager.StatusChanged -= _healthManager_StatusChanged;
                _healthManager = null;
            }
        }

        private void _healthManager_StatusChanged(object sender, ServerHealthEventArgs e)
        {
            try
            {
                if (ViewModel == null)
                    return;

                // && binds tighter than ||, so the status is written for every real-time data
                // update, and for alarming updates only when the status is null or empty.
                if (e.IsRealTimeDataUpdate || e.IsAlarmingUpdate && string.IsNullOrEmpty(e.Status))
                    ViewModel.WarningText.Value = e.Status;
            }
            catch (Exception ex)
            {
                Messager.LogWarn("[REALTIMEDATA]", ex);
            }
        }
    }
}
