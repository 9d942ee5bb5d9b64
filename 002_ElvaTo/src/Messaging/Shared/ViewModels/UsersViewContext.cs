/*
 * Loads the users of a server, or of one chat, through the data provider and exposes a sorted,
 * filtered and selectable list. Initialize replaces any earlier load. Each completed load or
 * filter change rebuilds DisplayedUsers, which leaves out the current user. Selection flows both
 * ways: AllChecked pushes its value to every loaded user, and a user's Selected change sets
 * AllChecked back to true once all users are selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Net.Shared.Helpers;
using Net.Shared.Property;

namespace Messaging.Shared.ViewModels
{
    public class UsersViewContext : NotifyProperty, IDisposable
    {
        private readonly IMessagingDataProvider _dataProvider;

        private string _serverId;
        private string _username;
        private string _chatId;

        public AsyncItems<User> Users { get; private set; }

        public ValueProperty<List<User>> DisplayedUsers { get; private set; }

        public ValueProperty<string> FilterText { get; private set; }

        public IEnumerable<User> SelectedUsers
        {
            get
            {
                var users = Users.Items;
                return users?.Where(u => u.Selected.Value);
            }
        }

        public ValueProperty<bool> AllChecked { get; private set; }

        public Cached<bool> IsLoading { get; private set; }

        public UsersViewContext(IMessagingDataProvider dataProvider)
        {
            if (dataProvider == null) throw new ArgumentNullException(nameof(dataProvider));

            _dataProvider = dataProvider;

            FilterText = new ValueProperty<string>();
            FilterText.PropertyChanged += (s, e) => RefreshList();

            // Reads the busy state of the current Users. Initialize and RefreshList call
            // UpdateCache after Users changes.
            IsLoading = new Cached<bool>(() => Users != null && Users.IsBusy);

            AllChecked = new ValueProperty<bool>();
            AllChecked.PropertyChanged += (a, b) =>
            {
                // Before Initialize, or while Users has no items, a toggle changes nothing.
                if (Users == null || Users.Items == null)
                    return;

                foreach (var user in Users.Items)
                {
                    // Covers every loaded user, including the current user that DisplayedUsers
                    // hides.
                    user.Selected.Value = AllChecked.Value;
                }
            };

            DisplayedUsers = new ValueProperty<List<User>>(new List<User>());
        }

        public async Task Initialize(string serverId, string username, string chatId = null)
        {
            _serverId = serverId;
            _username = username;
            _chatId = chatId;

            // The previous loader is disposed and dropped before a new one is created for these
            // ids.
            Cleanup();

            Users = new AsyncItems<User>
            {
                LoadingTask = async w => await _dataProvider.DownloadUsers(_serverId, _chatId, w.Token),
            };

            PostPropertyChanged(nameof(Users));

            // The handler is attached before LoadAsync starts, so the first completed load
            // refreshes the list. LoadAsync is not awaited here, but Wait is.
            Users.Loaded += RefreshList;
            Users.LoadAsync($"Loading data...");

            IsLoading.UpdateCache();

            await Users.Wait();
        }

        public void SelectUsers(ICollection<string> selectedUsers)
        {
            // Ignored before Initialize and while loading, so callers must call it after
            // Initialize completes. A null collection deselects everyone.
            if (Users == null || Users.IsBusy)
                return;

            foreach (var user in Users?.Items ?? Enumerable.Empty<User>())
            {
                user.Selected.Value = selectedUsers?.Any(q =>
                    string.Equals(q, user.UserName, StringComparison.CurrentCultureIgnoreCase)) ?? false;
            }

            if (Users != null && Users.Items != null)
            {
                // AllChecked is only ever set to true here, never back to false.
                if (Users.Items.All(q => q.Selected.Value))
                    AllChecked.Value = true;
            }
        }

        public void SelectUsers(ICollection<ChatAccess> selectedUsers)
        {
            if (Users == null || Users.IsBusy)
                return;

            foreach (var user in Users?.Items ?? Enumerable.Empty<User>())
            {
                // Users without a matching entry are deselected and given Read access. Matched
                // users are selected with their stored Access bits.
                var selected =
                    selectedUsers == null ? null : selectedUsers.FirstOrDefault(q => string.Equals(q.UserId, user.UserName, StringComparison.CurrentCultureIgnoreCase));
                user.SelectedAccess.Value = (PermissionLevels)(selected?.Access ?? (int)PermissionLevels.Read);
                user.Selected.Value = selected != null;
            }

            if (Users != null && Users.Items != null)
            {
                if (Users.Items.All(q => q.Selected.Value))
                    AllChecked.Value = true;
            }
        }

        public void SelectedAll(bool value = true)
        {
            AllChecked.Value = value;
        }

        private void RefreshList()
        {
            try
            {
                IsLoading.UpdateCache();

                // Handlers are detached from the old list before it is replaced, so a user kept
                // across refreshes is not subscribed twice.
                foreach (var user in (DisplayedUsers?.Value) ?? Enumerable.Empty<User>())
                {
                    user.Selected.PropertyChanged -= Selected_PropertyChanged;
                }

                // Without a filter, users with a blank DisplayText are also dropped. With a
                // filter, DisplayText must contain the filter text ignoring case, so "an" keeps
                // "Plant Team". Both branches sort by DisplayText.
                DisplayedUsers.Value = Users?.Items == null
                    ? new List<User>()
                    : (string.IsNullOrWhiteSpace(FilterText.Value)
                        ? Users.Items
                            .Where(q => !string.Equals(q.UserName, _username, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrWhiteSpace(q.DisplayText))
                            .OrderBy(q => q.DisplayText)
                            .ToList()
                        : Users.Items
                            .Where(u => !string.Equals(u.UserName, _username, StringComparison.CurrentCultureIgnoreCase) && u.DisplayText.ToLower().Contains(FilterText.Value.ToLower()))
                            .OrderBy(q => q.DisplayText)
                            .ToList());

                foreach (var user in DisplayedUsers.Value)
                {
                    user.Selected.PropertyChanged += Selected_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. An exception while building the list leaves
                // the previous DisplayedUsers in place.
                Messager.LogError("[MESSAGING]", ex);
            }
        }

        private void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checks all loaded users, not only the displayed ones.
            if (Users != null && Users.Items != null)
            {
                if (Users.Items.All(q => q.Selected.Value))
                    AllChecked.Value = true;
            }
        }

        public void Dispose()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            if (Users != null)
            {
                Users.Dispose();
                Users = null;
            }
        }
    }
}
