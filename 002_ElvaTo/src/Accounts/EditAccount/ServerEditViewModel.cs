/*
 * Edits, connects and disconnects one server account held in a TaldaTec object. The constructor
 * seeds observable properties from that object; the editing page later writes edited values back
 * through SaveParameters, which copies them onto the server and saves them through the
 * account-management service. Connect validates the stored parameters, saves the user name, logs
 * in through the server's Authenticator, then rebuilds the feature status and subscribes to push.
 * DoLogout reverses this. IsBusy and BusyContent are shared busy indicators that every operation
 * sets and clears. LoggedIn caches Server.IsActive and is only re-read when UpdateCache is called
 * after a login or logout attempt.
 */
using System ;
using System.Linq ;
using System.Threading.Tasks ;
using Net.Shared.Helpers ;
using Net.Shared ;
using Net.Shared.Property ;
using ElvaTo.Authentication.Interfaces ;
using ElvaTo.Core ;
using ElvaTo.Helpers ;
using ElvaTo.Models ;
using ElvaTo.Resources ;
using ElvaTo.WebServices ;
using Xamarin.Forms ;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Accounts.EditAccount
{
    public class ServerEditViewModel : NotifyProperty
    {
        /// <summary>
        /// Fetched once in the constructor and used both to persist the server and to raise
        /// NotifyRefresh after status changes.
        /// </summary>
        private IAccountManagement _serverManagement ;

        public TaldaTec Server { get ; }
        
        /// <summary>
        /// Holds a cached copy of server.IsActive, so it stays stale until UpdateCache is called;
        /// DoLogout and Connect both refresh it after talking to the authenticator.
        /// </summary>
        public Cached<bool> LoggedIn { get; set; }
        public ValueProperty<bool> IsBusy { get; set; }
        public ValueProperty<string> BusyContent { get; set; }
        public ValueProperty<string> UserName { get; set; }
        public ValueProperty<string> Password { get; set; }
        
        /// <summary>
        /// Null unless maintenance mode is on, and also null when the platform reports a blank
        /// Wi-Fi id; otherwise it is the id formatted into the current-network label.
        /// </summary>
        public Cached<string> WiFiId { get ; set ; }

        public ValueProperty<string> Alias { get; set; }
        public ValueProperty<string> HostName { get; set; }
        /// <summary>
        /// Kept as text because it mirrors the entry cell; ValidatePort later replaces the server's
        /// port with its normalized result before login.
        /// </summary>
        public ValueProperty<string> Port { get; set; }
        public ValueProperty<bool> IgnoreCertificateErrors { get; set; }
        public ValueProperty<ServerStatus> ServerStatus { get; set; }

        /// <summary>
        /// Looks at Server.Host, not the HostName edit value, so it reflects whatever
        /// SaveParameters last copied onto the server.
        /// </summary>
        public bool IsValid =>
            !string.IsNullOrWhiteSpace(Server?.Host);

        public Command ConnectCommand { get ; private set ; }
        public Command CancelCommand { get ; private set ; }

        public Command LogoutCommand { get ; private set ; } 


        public ServerEditViewModel(TaldaTec server)
        {
            Server = server ;

            _serverManagement = Kernel.Get<IAccountManagement>(true);

            LoggedIn = new Cached<bool>(() => server.IsActive);
            
            IsBusy = new ValueProperty<bool>(false);
            BusyContent = new ValueProperty<string>();
            UserName = new ValueProperty<string>(server.Username);
            // Starts empty and is never read from the server; it is only passed to Login.
            Password = new ValueProperty<string>(string.Empty) ;

            WiFiId = new Cached<string>(() =>
                                        {
                                            if (!AppConfiguration.Config.MaintenanceMode)
                                            {
                                                return null ;
                                            }

                                            var wifi = DependencyService.Get<IWiFiInfo>().GetWiFiId() ;

                                            return string.IsNullOrWhiteSpace(wifi)
                                                       ? null
                                                       : AppResources.LabelCurrentNetwork.TryFormat(wifi) ;
                                        }) ;

            //Mandatories
            Alias = new ValueProperty<string>(server.Alias);
            HostName = new ValueProperty<string>(server.Host);
            Port = new ValueProperty<string>(server.Port);
            IgnoreCertificateErrors = new ValueProperty<bool>(server.IgnoreCertificateErrors);

            ServerStatus = new ValueProperty<ServerStatus>();

            // Connect catches its own exceptions, so the command handler only awaits it.
            ConnectCommand = new Command(async (x) => await Connect());
            CancelCommand = new Command(CancelCommand_Execute) ;
            LogoutCommand = new Command(LogoutCommand_Execute) ;
        }

        /// <summary>
        /// Host and port are compared case-insensitively, so changing "Example.com" to
        /// "example.com" does not count as a change; alias edits never disconnect.
        /// </summary>
        public void SaveParameters()
        {
            //If host is changed and server is connected then close connection
            if (!string.Equals(Server.Host, HostName.Value, StringComparison.CurrentCultureIgnoreCase) ||
                !string.Equals(Server.Port, Port.Value, StringComparison.CurrentCultureIgnoreCase) ||
                Server.IgnoreCertificateErrors != IgnoreCertificateErrors.Value)
            {
                // Logged in and idle means log out; busy but not yet logged in means a connect is
                // running, so it is cancelled. Busy while logged in matches neither branch and
                // leaves the connection alone.
                if (LoggedIn.Value && !IsBusy.Value)
                {
                    // DoLogout is async void, so the fields below are overwritten and saved while
                    // the logout is still running.
                    DoLogout();
                }
                else if (!LoggedIn.Value && IsBusy.Value)
                {
                    CancelCommand.Execute(null) ;
                }
            }

            Server.Alias = Alias.Value;
            Server.Host = HostName.Value;
            Server.Port = Port.Value;
            Server.IgnoreCertificateErrors = IgnoreCertificateErrors.Value;

            // The edited values are copied onto Server above even when invalid; only the save is
            // skipped when the host is blank.
            if (IsValid)
            {
                _serverManagement.Save(Server) ;
            }
        }

        

        /// <summary>
        /// Being async void, any failure in the confirmation dialog or the logout start is caught
        /// here and only logged.
        /// </summary>
        private async void LogoutCommand_Execute()
        {
            try
            {
                if (!await Messager.Question(AppResources.QuestionConfirmLogout))
                {
                    return;
                }

                DoLogout();
            }
            catch (Exception e)
            {
                Messager.LogError("[SERVER]", e.Message);
            }
        }

        /// <summary>
        /// The finally block always clears the busy state and re-reads LoggedIn, even when Logout
        /// throws.
        /// </summary>
        private async void DoLogout()
        {
            //Sanity check
            if (Server?.Authenticator == null)
                return ;

            try
            {
                BusyContent.Value = AppResources.LabelLoggingOut ;
                IsBusy.Value = true ;

                // The push unsubscription is requested before Logout is awaited, and is skipped
                // when no PushManager instance exists.
                PushManager.Instance?.OnUnsubscribeSilent(new(Server)) ;

                await Server.Authenticator.Logout();
                _serverManagement?.NotifyRefresh();
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
            finally
            {
                LoggedIn.UpdateCache();
                BusyContent.Value = string.Empty;
                IsBusy.Value = false;
            }
        }

        /// <summary>
        /// Only IsBusy is cleared here; BusyContent keeps its last text.
        /// </summary>
        private void CancelCommand_Execute()
        {
            Server?.Authenticator?.Cancel();
            IsBusy.Value = false;
        }

        /// <summary>
        /// A second call while the authenticator reports Connenting turns into a cancel: it shows
        /// the cancelling label and returns. The first call, still awaiting Login, clears IsBusy
        /// and BusyContent on every path it can finish by.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                if (Server?.Authenticator==null)
                    return;

                if (Server?.Authenticator?.Connenting??false)
                {
                    IsBusy.Value = true;
                    BusyContent.Value = AppResources.LabelCancelling;
                    Server?.Authenticator?.Cancel();
                    return;
                }

                BusyContent.Value = AppResources.LabelConnecting;
                IsBusy.Value = true;

                // Validation throws plain exceptions carrying localized text, which the general
                // catch shows. It runs before the user name is saved, so invalid parameters stop
                // the attempt before anything is persisted.
                await ValidateServerParameters();

                // Persisted before the login attempt, so the name is kept even if Login fails.
                Server.Username = UserName.Value;
                _serverManagement.Save(Server) ;

                await Server.Authenticator.Login(Server.Username, Password.Value);

                // Busy is cleared before the status refresh, so the feature pings run without the
                // busy indicator.
                LoggedIn.UpdateCache();
                BusyContent.Value = string.Empty;
                IsBusy.Value = false;

                await RefreshStatus() ;

                await PushManager.Instance.OnSubscribe(new(true)) ;

                _serverManagement?.NotifyRefresh();
            }
            catch (OperationCanceledException)
            {
                BusyContent.Value = string.Empty;
                IsBusy.Value = false;
            }
            catch (Exception e)
            {
                BusyContent.Value = string.Empty;
                IsBusy.Value = false;

                // An exception whose message contains this Java certificate-path class name gets a
                // dedicated message formatted with the host instead of the raw error.
                if (e.Message.Contains("java.security.cert.CertPathValidatorException"))
                {
                    Messager.Error(string.Format(AppResources.ExceptionCertPathValidator, Server.Host));
                }
                else
                {
                    Messager.Error(e);
                }
            }
        }

        /// <summary>
        /// Checks the values on Server, not the edit properties, so it sees what SaveParameters
        /// last wrote. Alias and host must be non-blank, and the port is replaced with
        /// ValidatePort's result. If ValidateHttps rejects the host name, the user is asked to
        /// confirm the scheme, and declining throws.
        /// </summary>
        private async Task ValidateServerParameters()
        {
            if (string.IsNullOrWhiteSpace(Server.Alias))
            {
                throw new Exception(AppResources.ExceptionNotNull.TryFormat(AppResources.LabelAlias));
            }

            if (string.IsNullOrWhiteSpace(Server.Host))
            {
                throw new Exception(AppResources.ExceptionNotNull.TryFormat(AppResources.LabelHost));
            }

            Server.Port = HttpsValidator.ValidatePort(Server.Port);

            var validHost = HttpsValidator.ValidateHttps(Server.Hostname, out var result);

            if (!validHost)
            {
                if (!await HttpsValidator.ConfirmScheme(result))
                {
                    throw new Exception(AppResources.ExceptionServerNotValid.TryFormat(result));
                }
            }
        }

        /// <summary>
        /// Does nothing while logged out, so no pings are sent for an inactive account.
        /// </summary>
        public async Task UpdateStatus()
        {
            if (!LoggedIn.Value)
                return ;

            await RefreshStatus() ;

            _serverManagement?.NotifyRefresh() ;
        }

        /// <summary>
        /// For a disabled account, every feature is marked inaccessible, the status is published,
        /// and the method returns.
        /// </summary>
        private async Task RefreshStatus()
        {
            // A fresh object is built and assigned each time, so bindings on ServerStatus receive
            // a new value instead of a mutated one.
            var status = new ServerStatus() ;

            if (Server.State == AuthenticationState.Disabled)
            {
                Messager.LogInfo("[SERVER]", "RefreshStatus: server disabled " + Server.Hostname);
                foreach (var feat in status.Features)
                {
                    feat.Accessible = false ;
                }

                ServerStatus.Value = status;
                return ;
            }

            Messager.LogTrace("[SERVER]", $"RefreshStatus for server '{Server.Hostname}'. Supported features: {AppContext.SupportedFeatures.Count}");
            // Features are flagged as loading and published before the pings start, so the view
            // can show progress while they run.
            var services = status.InitSupportedServices(Server.Authenticator, Server.RegistryService);

            //Set loading flags
            foreach (var item in status.Features)
            {
                item.Loading = true ;
            }

            ServerStatus.Value = status;
            
            // The pings run concurrently. If any throws, WhenAll rethrows after all have finished
            // and the exception reaches the caller.
            await Task.WhenAll(services.Select(x => x.Ping(Server.LifeToken)));

            // The fallback to an empty array keeps the log line valid when Features is null.
            Messager.LogInfo("[SERVER]", $"All services pinged for server '{Server.Hostname}': {String.Join(",", status.Features?.Select(q=>$"{q.ResourceKey} = {q.Accessible}") ?? new string[0])}");
        }
    }
}
