/*
 * Keeps the app's observable list of server accounts in step with an IAccounts store and notifies
 * listeners when the list changes. The list is built lazily on the first read of Accounts. It
 * loads the store's accounts for the configured client, skips any stored "default" entry, and adds
 * a default account from restrictions when a default host is configured. A CollectionChanged
 * handler routes each added account's save and remove requests back to Save and Remove and cleans
 * up removed accounts. Unless the list is still being built, it then raises AccountsUpdated and
 * the "AccountsChanged" message. TryRegisterAccount turns JSON into an account and either saves it
 * for completion or tries to log in with it, and Dispose undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Net.Shared;
using Net.Shared.Helpers;
using Newtonsoft.Json;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.ApplicationMenu;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Authentication.Dependencies
{
    public class ServerManagement : IAccountManagement, IDisposable
    {
        /// <summary>
        /// The persistent account store. Add, Save and Remove write to it alongside the in-memory
        /// list.
        /// </summary>
        private readonly IAccounts _accounts;
        /// <summary>
        /// Created with thread safety enabled, so the factory runs once even if several threads
        /// read Accounts first.
        /// </summary>
        private readonly Lazy<ObservableCollection<TaldaTec>> accountsCollection;
        /// <summary>
        /// True while the factory fills the list. It stops each initial Add from raising change
        /// notifications.
        /// </summary>
        private bool _buildingAccounts;

        public event Action AccountsUpdated;

        public ObservableCollection<TaldaTec> Accounts
        {
            get
            {
                return accountsCollection.Value;
            }
        }

        /// <summary>
        /// The sender is the account raising the request. If the sender is not a TaldaTec, `as`
        /// yields null.
        /// </summary>
        private void Account_RemoveRequested(object sender, EventArgs e)
        {
            Remove(sender as TaldaTec);
        }

        private void Account_SaveRequested(object sender, EventArgs e)
        {
            Save(sender as TaldaTec);
        }

        public ServerManagement(IAccounts accounts)
        {
            _accounts = accounts;

            _accounts.AccountsUpdated += _accounts_AccountsUpdated;

            accountsCollection = new Lazy<ObservableCollection<TaldaTec>>(() =>
            {
                ObservableCollection<TaldaTec> result = new ObservableCollection<TaldaTec>();
                _buildingAccounts = true;
                // The handler is attached before any Add, so every loaded account still gets Init
                // and its request handlers.
                result.CollectionChanged += Servers_CollectionChanged;

                Messager.LogDebug("[SERVERMANAGEMENT", $"Accounts for Client {AppConfiguration.Config.ClientID}");

                foreach (var item in _accounts.GetAccounts(AppConfiguration.Config.ClientID))
                {
                    // Ignore and Legacy sideload
                    if (string.Equals(item.Id, "default", StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    result.Add(item);
                }

                // The default account is added only when restrictions name a host. Port falls back
                // to "443", Alias falls back to LabelNewAccount, and unset flags become false.
                if (!string.IsNullOrEmpty(AppConfiguration.Restrictions.DefaultAccountHost))
                {
                    //Add default account
                    if (result.Any(s => string.Equals(s.Id, "default", StringComparison.InvariantCultureIgnoreCase)) == false)
                    {
                        result.Add(new TaldaTec() {
                            Id = "default",
                            Port = AppConfiguration.Restrictions.DefaultAccountPort ?? "443",
                            Host = AppConfiguration.Restrictions.DefaultAccountHost,
                            Username = AppConfiguration.Restrictions.DefaultAccountUser,
                            ReadOnly = AppConfiguration.Restrictions.DefaultAccountReadOnly.GetValueOrDefault(),
                            Alias = AppConfiguration.Restrictions.DefaultAccountAlias ?? AppResources.LabelNewAccount,
                            IgnoreCertificateErrors = AppConfiguration.Restrictions.DefaultAccountIgnoreCertificateErrors.GetValueOrDefault()
                        });
                    }
                }

                // Runs inside the factory, so the request-result subscriptions begin only when
                // Accounts is first read.
                SubscribeToServerStatusChanges();

                // Cleared before returning so that later list changes notify listeners.
                _buildingAccounts = false;
                return result;
            }, true);

            // Sent at construction, before the lazy list has been built.
            MessagingCenter.Send(this, "AccountsChanged");
        }

        void _accounts_AccountsUpdated()
        {
            AccountsUpdated?.Invoke();
        }

        /// <summary>
        /// For a replace, as done by Save on an existing id, OldItems holds the previous instance,
        /// which is unhooked and cleaned up. NewItems holds the new instance, which is hooked and
        /// initialised.
        /// </summary>
        private void Servers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (TaldaTec item in e.OldItems.OfTypeOrNull<TaldaTec>())
            {
                item.SaveRequested -= Account_SaveRequested;
                item.RemoveRequested -= Account_RemoveRequested;
                item.Cleanup();
            }

            foreach (TaldaTec item in e.NewItems.OfTypeOrNull<TaldaTec>())
            {
                item.SaveRequested += Account_SaveRequested;
                item.RemoveRequested += Account_RemoveRequested;
                item.Init();
            }

            // Returns only after hooking, so accounts added during the build are still initialised
            // without notifying.
            if (_buildingAccounts)
                return;

            AccountsUpdated?.Invoke();
            MessagingCenter.Send(this, "AccountsChanged");
        }

        /// <summary>
        /// Writes to the store first, then to the list. The list Add triggers hooking and
        /// notifications. Ids are not checked for duplicates here.
        /// </summary>
        public void Add(TaldaTec account)
        {
            _accounts.CreateAccount(account, account.LifeToken);

            Accounts.Add(account);
        }

        public void Save(TaldaTec account)
        {
            // Username is normalised with TrimOrNull before the lookup and the store write.
            account.Username = account.Username.TrimOrNull();

            TaldaTec existingAccount = Accounts.FirstOrDefault(x => x.Id == account.Id);

            // A new account is created in the store and added to the list. It returns early
            // because the collection change already raises the notifications.
            if (existingAccount == null)
            {
                // New
                _accounts.CreateAccount(account, account.LifeToken);

                Accounts.Add(account);
                return;
            }
            else
            {
                // Existing
                _accounts.EditAccount(account, account.LifeToken);

                // Replacing at the same index keeps the menu order. The replace raises
                // CollectionChanged notifications, and AccountsUpdated fires once more below.
                int index = Accounts.IndexOf(existingAccount);

                if (index >= 0)
                {
                    Accounts[index] = account;
                }
            }

            AccountsUpdated?.Invoke();
        }

        /// <summary>
        /// Removing from the list first triggers unhooking and Cleanup. The store removal runs even
        /// if the account was not in the list.
        /// </summary>
        public void Remove(TaldaTec account)
        {
            Accounts.Remove(account);
            _accounts.RemoveAccount(account, account.LifeToken);
        }

        public TaldaTec GetAccountById(string serverId)
        {
            return Accounts.FirstOrDefault(x => x.Id == serverId);
        }

        /// <summary>
        /// Raises both notifications without changing the list, so listeners re-read the current
        /// state.
        /// </summary>
        public void NotifyRefresh()
        {
            AccountsUpdated?.Invoke();
            MessagingCenter.Send(this, "AccountsChanged");
        }

        /// <summary>
        /// Reads straight from the store. It bypasses the cached list, its "default" filtering and
        /// the added default account.
        /// </summary>
        public IList<TaldaTec> GetAccounts(string clientId)
        {
            return _accounts.GetAccounts(clientId);
        }

        private void SubscribeToServerStatusChanges()
        {
            // Forwards RequestScheduler results to the health manager, which is resolved per
            // message: successes go to Success, and errors are logged and passed to HandleErrors.
            MessagingCenter.Subscribe<RequestScheduler, RequestResult>(this,
                                                                       "RequestSuccess",
                                                                       (s, a) =>
                                                                       {
                                                                           IServerHealthManager serverHealthManager = Kernel.Get<IServerHealthManager>(true);
                                                                           serverHealthManager.Success(a.Feature, a.Account);
                                                                       });

            MessagingCenter.Subscribe<RequestScheduler, RequestResult>(this,
                                                                       "RequestError",
                                                                       (s, a) =>
                                                                       {
                                                                           Messager.LogTrace("[SERVER]", $"Request error: Endpoint={a.Account?.Hostname}; Error={a.Error.Message}");
                                                                           IServerHealthManager serverHealthManager = Kernel.Get<IServerHealthManager>(true);
                                                                           serverHealthManager.HandleErrors(a.Feature, a.Account, a.Error);
                                                                       });
        }

        private void UnsubscribeFromServerStatusChanges()
        {
            MessagingCenter.Unsubscribe<RequestScheduler, RequestResult>(this, "RequestSuccess");
            MessagingCenter.Unsubscribe<RequestScheduler, RequestResult>(this, "RequestError");
        }

        public void Dispose()
        {
            // Checked first so disposal does not trigger the factory, since reading Accounts would
            // build the list.
            if (accountsCollection.IsValueCreated)
            {
                foreach (var account in Accounts)
                {
                    account.Cleanup();
                }
            }

            if (_accounts != null)
            {
                _accounts.AccountsUpdated -= _accounts_AccountsUpdated;
            }

            UnsubscribeFromServerStatusChanges();

            (_accounts as IDisposable)?.Dispose();
        }


        /// <summary>
        /// Throws when restrictions forbid adding accounts. It returns false for blank JSON, JSON
        /// that fails to parse or yields no host, and a null model. Other failures are logged and
        /// rethrown, and true means the account was saved or a connect attempt was made.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> TryRegisterAccount(string json)
        {
            
            if (!AppConfiguration.Restrictions.CanAddAccounts)
            {
                throw new Exception(AppResources.ExceptionAccountAddRestricted);
            }

            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            TaldaTecModel model;

            try
            {
                model = JsonConvert.DeserializeObject<TaldaTecModel>(json);

                if (string.IsNullOrWhiteSpace(model.Alias))
                {
                    // Picks the first candidate from "Label", "Label 2", "Label 3" and so on that
                    // no existing alias matches, ignoring case. For example, if "Label" and "Label
                    // 2" are taken, the result is "Label 3".
                    model.Alias = Enumerable.Range(1, Int32.MaxValue)
                                            .Select(x => x == 1 ? AppResources.LabelNewAccount : $"{AppResources.LabelNewAccount} {x}")
                                            .Except(Accounts?.Select(a => a.Alias) ?? Enumerable.Empty<string>(), StringComparer.CurrentCultureIgnoreCase)
                                            .FirstOrDefault();
                }
                
                if (string.IsNullOrWhiteSpace(model.Host))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            
            
            
            try 
            {
                if (model == null)
                {
                    return false;
                }

                TaldaTec serverAccount = new TaldaTec(model);

                // Host is already known to be non-blank here. A missing password or username means
                // the account is saved and, when DisplayAccountsPage is on, the Servers page opens
                // so the user can complete it.
                if (string.IsNullOrEmpty(model.Host)  ||
                    string.IsNullOrEmpty(model.Password) ||
                    string.IsNullOrEmpty(model.Username))
                {
                    Save(serverAccount);

                    if (AppConfiguration.Config.DisplayAccountsPage == true ) 
                    {
                        MenuPageMultiservers navigationPage = Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;
                         
                        if (navigationPage != null)
                        {
                            await navigationPage.OpenPage(ApplicationPages.Servers, serverAccount.Id, serverAccount.Id);
                        } 
                    }

                }
                else
                {
                   // Full credentials skip Save here and go straight to a login attempt with the
                   // supplied password.
                   await TryAutoConnect(serverAccount, model.Password);
                }

                return true;
            }
            catch (Exception e)
            {
                Messager.LogWarn("[SERVER]", e, "Try Register Account: Error");
                
                // Rethrown after logging so the caller sees the failure. False is reserved for
                // input that cannot form an account.
                throw;
            }
        }

        /// <summary>
        /// Returns without action on a null account or an empty username. Otherwise it logs in
        /// through a ServerEditViewModel, and only on success opens the multiserver start page for
        /// the account.
        /// </summary>
        private async System.Threading.Tasks.Task TryAutoConnect(TaldaTec account, string password)
        {
            if (account == null 
            || string.IsNullOrEmpty(account.Username))
            {
                return; 
            }

            ServerEditViewModel viewModel = new ServerEditViewModel(account)
            {
                UserName = { Value = account.Username },
                Password = { Value = password },
            };

            await viewModel.Connect();

            if (viewModel.LoggedIn.Value)
            {
                MenuPageMultiservers navigationPage = Xamarin.Forms.Application.Current.MainPage as MenuPageMultiservers;
                //Navigate to Multiserver Start Page
                if (navigationPage != null)
                {
                    await navigationPage.OpenStartPage(account.Id, account.Id);
                }
            }
        }

        /// <summary>
        /// The "default" account exists only when DefaultAccountHost is set. If it is missing,
        /// TryAutoConnect receives null and returns immediately.
        /// </summary>
        public System.Threading.Tasks.Task DefaultConnect()
        {
            //Try to connect to specified service host
            return TryAutoConnect(Accounts.FirstOrDefault(s => string.Equals(s.Id, "default", StringComparison.InvariantCultureIgnoreCase)), AppConfiguration.Restrictions.DefaultAccountPass);
        }
    }
}
