/*
 * Edits a chat's message filter: the page takes a filter, shows its date range and the chat's
 * users, and on save writes the checked dates, the chosen user names and a forward direction back
 * into that same filter object. The user list is rebuilt each time the page appears and disposed
 * when it disappears. Save, Clear and Cancel all end in OnClosed, which raises Closed with true or
 * false and pops the page, so the opener reads Filter once Closed fires.
 */
using Messaging.Shared.Interfaces;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Messaging.WebClients;
using ElvaTo.ViewModels.Cells;
using ElvaTo.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Messaging.Pages
{
    public partial class ChatFilteringPage : RootTabbedPage
    {
        private readonly string _chatId;
        private readonly ElvaTo.Models.TaldaTec _server;
        private readonly IMessagingDataProvider _webClient;

        public UsersViewContext UsersViewContext { get; private set; }
        /// <summary>
        /// Holds the instance the caller passed in, so Save changes the caller's filter in place;
        /// Clear instead replaces this reference with a new empty filter.
        /// </summary>
        public global::Messaging.Shared.Models.MessageFilter Filter { get; private set; }

        /// <summary>
        /// Whether the begin date is applied; it starts true only if the incoming filter already
        /// has a begin date, and Save reads the picker only while it is checked.
        /// </summary>
        public ValueProperty<bool> BeginDateFilterChecked { get; private set; }
        public ValueProperty<bool> EndDateFilterChecked { get; private set; }

        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ClearCommand { get; private set; }

        public ValueProperty<bool> InvertMessagesChecked { get; private set; }
        public event EventHandler<bool> Closed;

        public ChatFilteringPage(string chatId, ElvaTo.Models.TaldaTec server, global::Messaging.Shared.Models.MessageFilter filter)
        {
            _chatId = chatId;
            _server = server;
            // Built from the server's authenticator and registry service; each UsersViewContext
            // created in OnAppearing uses it.
            _webClient = new MessagingWebClient(_server.Authenticator, _server.RegistryService);
            Filter = filter;
            BeginDateFilterChecked = new ValueProperty<bool>(filter.BeginDate.HasValue);
            EndDateFilterChecked = new ValueProperty<bool>(filter.EndDate.HasValue);

            CancelCommand = new Command(CancelCommand_Execute);
            SaveCommand = new Command(SaveCommand_Execute);
            ClearCommand = new Command(ClearCommand_Execute);

            // The picker cells exist only after InitializeComponent, so their binding contexts are
            // set below it.
            InitializeComponent();

            // Without a stored begin date the picker starts one day before now, and a stored one
            // is shown in local time; the end picker below defaults to now in the same way.
            svTimePickerCellBeginDate.BindingContext = new SvTimePickerViewModel(AppResources.LabelBeginDate,
                filter.BeginDate == null
                    ? DateTime.Now.AddDays(-1)
                    : filter.BeginDate.HasValue
                        ? filter.BeginDate.Value.ToLocalTime()
                        : filter.BeginDate.Value);
            svTimePickerCellEndDate.BindingContext = new SvTimePickerViewModel(AppResources.LabelEndDate,
                filter.EndDate == null
                    ? DateTime.Now
                    : filter.EndDate.HasValue
                        ? filter.EndDate.Value.ToLocalTime()
                        : filter.EndDate.Value);

            Filter.BeginDate = filter?.BeginDate;
            Filter.EndDate = filter?.EndDate;
        }

        /// <summary>
        /// Creates a fresh user context on every appearance, raising the change before and after
        /// loading so bindings first get the new context and then its loaded users. Users named in
        /// the filter are preselected, and a null or empty list selects everyone. Cancelled loads
        /// end quietly; other failures are only logged.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                UsersViewContext = new UsersViewContext(_webClient);
                OnPropertyChanged("UsersViewContext");
                await UsersViewContext.Initialize(_server.Id, null, _chatId);

                if (UsersViewContext != null)
                {
                    OnPropertyChanged("UsersViewContext");
                    this.UsersViewContext.SelectUsers(Filter.Users);
                    if (Filter.Users == null || Filter.Users.Count == 0)
                        this.UsersViewContext?.SelectedAll(true);
                }
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                Messager.LogDebug("[MESSAGING]", ex, "ChatFilteringPage > OnAppearing error");
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                if (this.UsersViewContext != null)
                {
                    // The property is cleared before disposing, so the bindings notified below
                    // never see a disposed context; OnAppearing builds a new one.
                    var ctx = this.UsersViewContext;
                    this.UsersViewContext = null;
                    ctx.Dispose();
                    OnPropertyChanged("UsersViewContext");
                }
            }
            catch (Exception ex)
            {
                Messager.LogDebug("[MESSAGING]", ex, "ChatFilteringPage > OnDisappearing error");
            }
        }

        /// <summary>
        /// Swaps in a new empty filter and closes with true, leaving the caller's original object
        /// untouched; the caller gets the blank filter through Filter.
        /// </summary>
        private async void ClearCommand_Execute(object x)
        {
            try
            {
                Filter = new global::Messaging.Shared.Models.MessageFilter() { };
                await OnClosed(true);
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        private async void SaveCommand_Execute(object x)
        {
            try
            {
                // Saving needs at least one selected user; with none, a toast is shown and the
                // page stays open.
                if (this.UsersViewContext?.SelectedUsers == null || !this.UsersViewContext.SelectedUsers.Any())
                {
                    Messager.Toast(AppResources.ExceptionMessageChatWithoutUsers);
                    return;
                }

                if (this.BeginDateFilterChecked.Value || this.EndDateFilterChecked.Value)
                {
                    var beginDate = this.BeginDateFilterChecked.Value ? (this.svTimePickerCellBeginDate.BindingContext as SvTimePickerViewModel)?.SelectedDateTime : default(DateTime?);
                    var endDate = this.EndDateFilterChecked.Value ? (this.svTimePickerCellEndDate.BindingContext as SvTimePickerViewModel)?.SelectedDateTime : default(DateTime?);
                    // Rejects the range when begin is not strictly before end, when either date
                    // lies in the future, or when a picker returned default(DateTime). Example:
                    // begin 10:00 and end 09:00 fails the first test; begin 09:00 and end 10:00
                    // passes if it is now later than 10:00. An unchecked date stays null and skips
                    // its tests.
                    if ((beginDate.HasValue && endDate.HasValue && beginDate.Value >= endDate.Value)
                        || beginDate.HasValue && beginDate.Value > DateTime.Now
                        || endDate.HasValue && endDate.Value > DateTime.Now
                        || (beginDate.HasValue && beginDate.Value == default(DateTime))
                        || (endDate.HasValue && endDate.Value == default(DateTime)))
                    {
                        Messager.Toast(AppResources.ExceptionInvalidDates);
                        return;
                    }

                    this.Filter.BeginDate = beginDate;
                    this.Filter.EndDate = endDate;
                }
                else
                {
                    // With neither box checked, the filter clears its own stored dates.
                    this.Filter.ClearDateFiltering();
                }
                this.Filter.Direction = global::Messaging.Shared.Models.Directions.Next;
                // Only user names are kept, in the order SelectedUsers yields them.
                this.Filter.Users = this.UsersViewContext?.SelectedUsers?.Select(q => q.UserName).ToList();

                await OnClosed(true);
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        private async void CancelCommand_Execute(object x)
        {
            try
            {
                await OnClosed(false);
            }
            catch (Exception exception)
            {
                Messager.Error(exception);
            }
        }

        /// <summary>
        /// Closed is raised before the pop, so handlers see Filter as the command left it.
        /// IsEnabled goes false so further taps cannot run another command while the pop runs.
        /// </summary>
        private async Task OnClosed(bool result)
        {
            this.Closed?.Invoke(this, result);
            this.IsEnabled = false;
            if (this.Navigation != null)
                await this.Navigation.PopAsync();
        }
    }
}
