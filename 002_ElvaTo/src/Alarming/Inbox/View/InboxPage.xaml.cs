/*
 * Displays the alarming inbox, with toolbar items chosen by the view model's selection mode and
 * the platform. While the page is visible it forwards appear and disappear calls to an
 * IDisappearable binding context and listens to a server health manager, copying alarming status
 * text into WarningText. It subscribes on appearing and unsubscribes on disappearing. Back
 * handling leaves selection mode before anything else.
 */
using ElvaTo.CustomControls;
using ElvaTo.Alarming.Inbox.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Interfaces;
using ElvaTo.Core.EventArg;
using Net.Shared.Helpers;
using Net.Shared.Property;

namespace ElvaTo.Alarming.Inbox.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InboxPage : RootPage
	{
        /// <summary>
        /// Non-null only while the page is visible and subscribed to StatusChanged.
        /// </summary>
        private IServerHealthManager _healthManager;

        /// <summary>
        /// Latest alarming status text, set from the health manager's StatusChanged event.
        /// </summary>
        public ValueProperty<string> WarningText { get; private set; } = new ValueProperty<string>();
        public InboxPage (InboxViewModel viewModel)
		{
            InitializeComponent();

            BindingContext = viewModel;

            // Runs after BindingContext is set, because UpdateToolbar reads the view model and
            // leaves the toolbar empty without one.
            UpdateToolbar();
            viewModel.SelectionMode.PropertyChanged += (sender, args) =>
            {
                UpdateToolbar();
            };


            Title = ElvaTo.Resources.AppResources.TitleAlarmingInbox;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var disapear = BindingContext as IDisappearable;
            if (disapear != null)
                disapear.OnAppearing();

            // The null check stops a second subscription if OnAppearing runs again without a
            // disappear in between.
            if (_healthManager == null)
            {
                _healthManager = Net.Shared.Kernel.Get<ElvaTo.Interfaces.IServerHealthManager>(true);
                _healthManager.StatusChanged += _healthManager_StatusChanged;
            }
        }

        protected override void OnDisappearing()
        {
            var disapear = BindingContext as IDisappearable;
            if (disapear != null)
                disapear.OnDisappearing();

            if (_healthManager != null)
            {
                _healthManager.StatusChanged -= _healthManager_StatusChanged;
                // Clearing the field lets the next OnAppearing resolve and subscribe again.
                _healthManager = null;
            }

            base.OnDisappearing();
        }

        private void _healthManager_StatusChanged(object sender, ServerHealthEventArgs e)
        {
            try
            {
                // Non-alarming status updates leave the current warning unchanged.
                if (e.IsAlarmingUpdate == false)
                    return;

                WarningText.Value = e.Status;
            }
            catch (Exception ex)
            {
                // Exceptions are logged here rather than thrown out of the event handler.
                Messager.LogWarn("[ALARMING]", ex);
            }
        }

        private void UpdateToolbar()
        {

            // Clearing first keeps repeated rebuilds from adding the same items twice.
            ToolbarItems.Clear();
            var model = BindingContext as InboxViewModel;
            if(model == null)
            {
                return;
            }
            if (model.SelectionMode.Value)
            {
                // On iOS tablets, selection mode shows only two items; other platforms get four.
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
                {
                    ToolbarItems.Add(SelectionItem);
                    ToolbarItems.Add(SecondaryToolbarItem);
                }
                else
                {
                    ToolbarItems.Add(MarkReadItem);
                    ToolbarItems.Add(SelectAllItem);
                    ToolbarItems.Add(SelectNoneItem);
                    ToolbarItems.Add(SelectionItem);
                }
            }
            else
            {
                ToolbarItems.Add(SelectionItem);
            }
        }

        /// <summary>
        /// Returns true only when it has just left selection mode.
        /// </summary>
        public override bool CancelBackButton()
        {
            var model = BindingContext as InboxViewModel;
            if (model != null && model.SelectionMode.Value)
            {
                model.ExitSelectionMode();
                return true;
            }

            return false;
        }


        }
    }
