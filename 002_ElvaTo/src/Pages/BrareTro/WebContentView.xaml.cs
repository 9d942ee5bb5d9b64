/*
 * Shows web content beneath a centred status panel that reports connecting, reconnecting and
 * failure states. Every instance Load method hands its work to one of the two SafeLoading
 * overloads, which run it, hide the panel and raise LoadingSuccess on success, or show a formatted
 * failure and raise LoadingFailed. The server-bound constructors subscribe to token refreshes,
 * which replay the last async loading task, and to server health changes, which drive the panel.
 * String content waits for OnAppearing, and Dispose unhooks both subscriptions and releases the
 * web view.
 */
using ElvaTo.Interfaces;
using ElvaTo.Services;
using ElvaTo.Models;
using System;
using System.Threading.Tasks;
using ElvaTo.Core;
using Net.Shared;
using Net.Shared.Interfaces;
using System.Collections.Generic;
using ElvaTo.Core.EventArg;
using ElvaTo.Core.Const;
using ElvaTo.WebServices.GraphicalData;
using Net.Shared.Property;
using ElvaTo.Helpers;
using Net.Shared.Helpers;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using System.Threading;

namespace ElvaTo.Pages.BrareTro
{
    public partial class WebContentView : ContentView, IDisposable, IDisappearable
    {
        /// <summary>
        /// Set only by OnAppearing and never reset; until then LoadFromContent only stores the
        /// content name.
        /// </summary>
        bool _appeared = false;

        /// <summary>
        /// Stays null for the parameterless, content and Uri constructors, so LoadBrareTro,
        /// LoadMimic, LoadSymbol and LoadBranch throw NotSupportedException and TryPing returns at
        /// once on those instances.
        /// </summary>
        IGraphicsWebClient _graphicsWebClient = null;

        SvWebView _webView;
        Label _statusLabel;
        View _retryView;
        View _errorView;
        StackLayout _statusPanel;
        /// <summary>
        /// When set, supplies the authenticator and LifeToken, and health events for any other
        /// server are ignored.
        /// </summary>
        TaldaTec _server = null;
        /// <summary>
        /// Read inside the posted main-thread callback of SetStatus, because a post queued before
        /// Dispose can run after it.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// Every use goes through ?., so without a logger the calls are simply skipped.
        /// </summary>
        private ILogger Logger = Kernel.Get<ILogManager>(false)?.ForFeature("[WEBVIEW]");
        IServerHealthManager _serverHealthManager = null;

        public event EventHandler<string> LoadingFailed;
        public event EventHandler<EventArgs> LoadingSuccess;

        /// <summary>
        /// The web view and the status panel share the grid's single cell, so the panel is drawn
        /// over the page. It starts visible with the connecting text and a running spinner, and
        /// stays until SetStatus hides it.
        /// </summary>
        View CreateView()
        {
            this.Logger?.Info("WebContentView: Creating view...");

            this._webView = new SvWebView();
            this._statusLabel = new Label
            {
                Text = ElvaTo.Resources.AppResources.LabelConnecting,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            this._retryView = new ActivityIndicator
            {
                IsRunning = true,
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            this._errorView = new DrabeLia
            {
                EmbeddedSource = "ElvaTo.Resources.warning.png",
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
            };

            this._statusPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex(Helpers.AppHexColors.LightGrey08),
                WidthRequest = 300,
                Padding = new Thickness(20),
                Children = { this._retryView, this._errorView, this._statusLabel }
            };

            var content = new Grid
            {
                Children = { this._webView, this._statusPanel }
            };

            return content;
        }

        /// <summary>
        /// An empty or null message hides the panel. With reconnecting true the spinner shows and
        /// the message is placed in the reconnecting text; with false the warning icon shows the
        /// raw message. For example ("Timeout", true) gives a visible spinner and the reconnecting
        /// text containing "Timeout".
        /// </summary>
        void SetStatus(string message, bool reconnecting)
        {
            this.Logger?.Info("WebContentView: Status changed to " + message);

            AsyncHelper.PostInMainThread(() =>
            {
                if (this._disposed || this._statusPanel == null)
                    return;

                try
                {
                    this._statusPanel.IsVisible = !string.IsNullOrEmpty(message);
                    this._errorView.IsVisible = !string.IsNullOrEmpty(message) && !reconnecting;
                    // Spinner and warning icon are complements, so exactly one of them is visible
                    // whenever the panel is.
                    this._retryView.IsVisible = !this._errorView.IsVisible;
                    if (this._statusLabel != null)
                    {
                        this._statusLabel.Text = string.IsNullOrEmpty(message)
                            ? string.Empty
                            : reconnecting ? Net.Shared.Helpers.Misc.TryFormat(ElvaTo.Resources.AppResources.LabelConnectionIssueReconnecting, message) : message;
                    }
                }
                catch (Exception)
                {
                    // Any failure while updating the controls just hides the whole panel.
                    this._statusPanel.IsVisible = false;
                }
            });
        }

        public WebContentView()
        {
            this.Content = this.CreateView();
        }

        public WebContentView(string contentFullName)
        {
            this.Content = this.CreateView();

            // _appeared is still false here, so this only records the content; the page is loaded
            // on the first OnAppearing.
            this.LoadFromContent(contentFullName);
        }

        public WebContentView(Uri uri, Dictionary<string, string> headers = null)
        {
            this.BackgroundColor = Color.White;
            this.Content = this.CreateView();

            // CreateView has already created the web view, so the null guard in LoadUri passes.
            this.LoadUri(uri, headers);
        }

        public WebContentView(TaldaTec server)
        {
            this._server = server;
            if (this._server?.Authenticator != null)
                this._server.Authenticator.RefreshTokenUpdated += Authenticator_RefreshTokenUpdated;

            // Resolved with true and subscribed straight away; StatusChanged is removed again in
            // Dispose.
            this._serverHealthManager = Kernel.Get<IServerHealthManager>(true);
            this._serverHealthManager.StatusChanged += this.WebContentView_StatusChanged;

            this._graphicsWebClient = new GraphicsWebClient(server.Authenticator, server.RegistryService);

            this.Content = this.CreateView();

            // Only this client ID loads the page during construction; others get an empty view
            // until a Load method is called.
            if (AppConfiguration.Config.ClientID == "BrareTro")
            {
                try
                {
                    this.LoadBrareTro();
                }
                catch (Exception)
                {
                }
            }
        }

        public WebContentView(ActionTypes actionType, CaseInsensitiveDictionary<string> actionParameters, string computedBranch, TaldaTec server)
        {
            this._server = server;
            if (this._server?.Authenticator != null)
                this._server.Authenticator.RefreshTokenUpdated += Authenticator_RefreshTokenUpdated;

            this._serverHealthManager = Kernel.Get<IServerHealthManager>(true);
            this._serverHealthManager.StatusChanged += this.WebContentView_StatusChanged;

            this._graphicsWebClient = new GraphicsWebClient(server.Authenticator, server.RegistryService);

            this.Content = this.CreateView();

            switch (actionType)
            {
                case ActionTypes.ShowMimic:
                    // A missing parameter becomes an empty name, which is passed on unchanged.
                    this.LoadMimic(ValidationHelper.GetValue<string>(actionParameters, "mimic", String.Empty), computedBranch);
                    break;

                case ActionTypes.ShowSymbol:
                    this.LoadSymbol(ValidationHelper.GetValue<string>(actionParameters, "symbol", String.Empty), computedBranch);
                    break;

                default:
                    // Any other action type makes construction fail, after both subscriptions
                    // above have been registered.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Re-runs the last task given to the async SafeLoading, ping included; loads made through
        /// the Action overload are never recorded, so they are not replayed.
        /// </summary>
        private void Authenticator_RefreshTokenUpdated(object sender, string e)
        {
            try
            {
                if (this._lastLoadingTask == null)
                    return;

                Messager.LogDebug("[WEBVIEW]", "WebContentView: Reload");
                this.SafeLoading(this._lastLoadingTask, true);
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[WEBVIEW]", ex, "WebContentView: Reload failed");
            }
        }

        private void WebContentView_StatusChanged(object sender, ServerHealthEventArgs e)
        {
            // Health events from other servers are ignored.
            if (this._server != e.Server)
                return;

            // While the device is connected and the server is Working nothing is shown, and an
            // existing status is not cleared here either.
            if (ConnectivityHelper.IsConnected && this._server.State == AuthenticationState.Working)
                return;

            // Passing IsConnected as reconnecting means offline shows the warning icon with the
            // raw status, while online with a non-Working server shows the spinner and the
            // reconnecting text.
            this.SetStatus(e.Status, ConnectivityHelper.IsConnected);
        }

        public void LoadFromContent(string contentFullName)
        {
            this._contentToLoad = contentFullName;
            if (!this._appeared)
                return;

            if (!string.IsNullOrEmpty(this._contentToLoad))
            {
                // This statement lambda returns nothing, so it binds to the Action overload and
                // runs synchronously.
                this.SafeLoading(() =>
                {
                    this._webView.LoadFromContent(this._contentToLoad);
                });
                // Cleared only after the synchronous load has read the field, so a later
                // OnAppearing does not load the same content again.
                this._contentToLoad = null;
            }
        }

        public void LoadBrareTro()
        {
            if (this._graphicsWebClient == null)
                throw new NotSupportedException("GraphicsWebClient was not initialized");

            this.SafeLoading(async () =>
            {
                // Without a server the request runs with CancellationToken.None.
                this._webView.Source = await this._graphicsWebClient.GetBrareTro(this._server?.LifeToken ?? CancellationToken.None);
            });
        }

        public void LoadMimic(string name, string branch)
        {
            if (this._graphicsWebClient == null)
                throw new NotSupportedException("GraphicsWebClient was not initialized");

            this.SafeLoading(async () =>
            {
                this._webView.Source = await this._graphicsWebClient.GetMimicSource(name, branch, this._server?.LifeToken ?? CancellationToken.None);
            });
        }

        public void LoadSymbol(string name, string branch)
        {
            if (this._graphicsWebClient == null)
                throw new NotSupportedException("GraphicsWebClient was not initialized");

            this.SafeLoading(async () =>
            {
                this._webView.Source = await this._graphicsWebClient.GetSymbolSource(name, branch, this._server?.LifeToken ?? CancellationToken.None);
            });
        }

        public void LoadBranch(string branch)
        {
            if (this._graphicsWebClient == null)
                throw new NotSupportedException("GraphicsWebClient was not initialized");

            this.SafeLoading(async () =>
            {
                this._webView.Source = await this._graphicsWebClient.GetBranchSource(branch, this._server?.LifeToken ?? CancellationToken.None);
            });
        }

        public void LoadWebViewSource(WebViewSource source)
        {
            this.SafeLoading(async () =>
            {
                this._webView.Source = source;
                // The source is set before the yield; the yield only makes this an async lambda
                // for the Func<Task> overload.
                await Task.Yield();
            });
        }

        /// <summary>
        /// Pings first and returns null when the service is not accessible or when any step throws,
        /// so callers only need a null check. It touches no view.
        /// </summary>
        public static async Task<WebViewSource> LoadBranchSource(TaldaTec server, string branch)
        {
            try
            {
                var graphicsWebClient = new GraphicsWebClient(server.Authenticator, server.RegistryService);
                var status = await graphicsWebClient.Ping(server.LifeToken);

                Messager.LogTrace("[WEBVIEW]", $"WebContentView: Service accessible: {status.Accessible}.");
                if (!status.Accessible)
                    return null;

                Messager.LogTrace("[WEBVIEW]", "WebContentView: Try loading branch " + branch);
                return await graphicsWebClient.GetBranchSource(branch, server.LifeToken);
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[WEBVIEW]", ex, "WebContentView: Branch " + branch + " not loaded");
                return null;
            }
        }

        public void LoadUri(Uri uri, Dictionary<string, string> headers = null)
        {
            if (this._webView == null)
                return;

            this.SafeLoading(() =>
            {
                // Without headers the plain Uri is set; otherwise a source carrying the headers is
                // built from the absolute URI.
                if (headers == null || headers.Count == 0)
                {
                    this._webView.Uri = uri;
                }
                else
                {
                    this._webView.Source = new SvUrlWebViewSource
                    {
                        Url = uri.AbsoluteUri,
                        Headers = headers,
                    };
                }

                // Returning a completed Task selects the async overload, so this load is recorded
                // and replayed on token refresh.
                return Task.FromResult(true);
            });
        }

        /// <summary>
        /// Only reports problems: an accessible result leaves the panel as it is. Exceptions become
        /// a reconnecting status showing the exception message.
        /// </summary>
        private async Task TryPing()
        {
            if (this._graphicsWebClient == null)
                return;

            try
            {
                var status = await this._graphicsWebClient.Ping(this._server?.LifeToken ?? CancellationToken.None);
                if (!status.Accessible)
                {
                    this.SetStatus(ElvaTo.Resources.AppResources.LabelServerNotAccessible, true);
                }
            }
            catch (Exception ex)
            {
                this.Logger?.Error("WebContentView: GraphicalData Ping error", ex);
                this.SetStatus(ex.Message, true);
            }
        }

        /// <summary>
        /// Unlike the async overload it shows no loading placeholder, runs no ping and is not
        /// stored for replay.
        /// </summary>
        public void SafeLoading(Action loadingAction)
        {
            if (this._webView == null)
                return;

            this.Logger?.Debug("WebContentView: Loaded html source");

            try
            {
                this.Logger?.Debug("WebContentView: Calling html source");
                loadingAction.Invoke();
                this.SetStatus(null, true);
                this.Logger?.Debug("WebContentView: Calling html source task finished");
                this.LoadingSuccess?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                this.SetStatus(Net.Shared.Helpers.Misc.TryFormat(ElvaTo.Resources.AppResources.LabelConnectionFailed, ex.Message), true);
                this.Logger?.Error("WebContentView: Got html source task exception", ex);
                this.LoadingFailed?.Invoke(this, ex.Message);
            }
        }

        Func<Task> _lastLoadingTask;

        /// <summary>
        /// As async void, it returns to the caller at the first await; failures of the task are
        /// caught here and reach callers only through LoadingFailed.
        /// </summary>
        public async void SafeLoading(Func<Task> loadingTask, bool ensureServiceAccessibility = true)
        {
            if (this._webView == null)
                return;

            // Stored before running, so a load that fails is still repeated after the next token
            // refresh.
            this._lastLoadingTask = loadingTask;

            // A loading placeholder fills the view until the task sets the real source.
            this._webView.Source = ElvaTo.Resources.AppResources.LabelLoading.AsHtmlSource();

            this.Logger?.Debug("WebContentView: Loaded html source");

            try
            {
                this.Logger?.Debug("WebContentView: Calling html source");
                if (ensureServiceAccessibility)
                    this.TryPing().SilentRun();
                await loadingTask.Invoke();
                this.SetStatus(null, true);
                this.Logger?.Debug("WebContentView: Calling html source task finished");
                this.LoadingSuccess?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // The exception message is put into the connection-failed text and shown with the
                // spinner, not the warning icon.
                this.SetStatus(Net.Shared.Helpers.Misc.TryFormat(ElvaTo.Resources.AppResources.LabelConnectionFailed, ex.Message), true);
                this.Logger?.Error("WebContentView: Got html source task exception", ex);
                this.LoadingFailed?.Invoke(this, ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Finalizer calls do nothing; all cleanup runs only on an explicit Dispose.
            if (!disposing)
                return;

            // Set first so pending SetStatus callbacks stop touching the controls.
            this._disposed = true;

            this.Logger?.Info("WebContentView: Disposing webview");

            if (this._server?.Authenticator != null)
                this._server.Authenticator.RefreshTokenUpdated -= Authenticator_RefreshTokenUpdated;

            if (this._webView != null)
            {
                this._webView.Dispose();
                // Nulling the field turns later SafeLoading and LoadUri calls into no-ops.
                this._webView = null;
            }

            if (this._serverHealthManager != null)
            {
                this._serverHealthManager.StatusChanged -= this.WebContentView_StatusChanged;
                this._serverHealthManager = null;
            }
        }

        /// <summary>
        /// Holds content passed before the view appeared; cleared once it is loaded.
        /// </summary>
        string _contentToLoad;

        public void OnAppearing()
        { 
            // The flag must be set before LoadFromContent so the stored content is actually
            // loaded.
            this._appeared = true;
            this.LoadFromContent(this._contentToLoad);

            this.Logger?.Info("WebContentView: OnAppearing");

            this._webView?.OnAppearing();

            // The status panel is refreshed from a ping on each appearance; without a graphics
            // client the call returns at once.
            this.TryPing().SafeRun();
        }

        /// <summary>
        /// Only forwards to the web view; _appeared stays true, so content passed later loads
        /// immediately.
        /// </summary>
        public void OnDisappearing()
        {
            this.Logger?.Info("WebContentView: OnDisappearing");

            this._webView?.OnDisappearing();
        }
    }
}
