/*
 * Routes Android WebView callbacks back to the renderer that owns the view, and handles
 * render-process crashes and TLS certificate errors. The client holds the renderer only weakly, so
 * page-finished and crash notices are dropped once the renderer has been collected. Certificate
 * errors pass silently for hosts whose account allows ignoring them; otherwise the user chooses to
 * proceed or cancel in a dialog.
 */
using System;
using System.Linq;
using Android.Webkit;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Renderers {
	internal class SvWebViewClient : WebViewClient {
		public SvWebViewClient(SvWebViewRenderer webHybrid) {
			// The flag is static, so creating any new client lets the out-of-resources message
			// appear once more.
			_renderErrorDisplayed = false;
			// A weak reference keeps this client from holding the renderer alive.
			this._webHybridRef = new WeakReference<SvWebViewRenderer>(webHybrid);
		}

		public override void OnPageFinished(Android.Webkit.WebView view, string url) {
			base.OnPageFinished(view, url);
			if (this._webHybridRef == null || !this._webHybridRef.TryGetTarget(out var webHybrid))
				return;
			webHybrid.OnPageFinished();
		}

		public override bool OnRenderProcessGone(Android.Webkit.WebView view, RenderProcessGoneDetail detail) {
			// The message is shown once across all clients, while the crash itself is logged every
			// time.
			if (!_renderErrorDisplayed) {
				Messager.Error(AppResources.ErrorNotEnoughResources);
				_renderErrorDisplayed = true;
			}

			Messager.LogError("[WEBVIEW]", $"Crashed={detail.DidCrash()} view.Url - {view?.Url}");
			// The view can't be used again once its render process is gone: it leaves its
			// renderer and is destroyed, which makes later calls on it do nothing.
			if (this._webHybridRef != null && this._webHybridRef.TryGetTarget(out var webHybrid))
				webHybrid.RemoveView(view);
			view?.Destroy();
			// Returning true reports the crash as handled, so Android does not end the app
			// process.
			return true;
		}

		public override WebResourceResponse? ShouldInterceptRequest(Android.Webkit.WebView? view, IWebResourceRequest? request) {
			return base.ShouldInterceptRequest(view, request);
		}

		public override void OnReceivedSslError(
			Android.Webkit.WebView? view,
			SslErrorHandler? handler,
			Android.Net.Http.SslError? error) {
			
			Messager.LogTrace("[WEBVIEW]", $"SSL Error received: {error?.Url ?? "unknown URL"} - cert: {error?.Certificate?.IssuedBy.ToString() ?? "unknown issuer"} expire:{error?.Certificate?.ValidNotAfterDate.ToString() ?? "unknown date"}");

			var urlString = view!.Url ?? error?.Url;
			if (string.IsNullOrEmpty(urlString)) {
				Messager.LogTrace("[WEBVIEW]", "URL is empty");
				handler!.Cancel();
				return;
			}

			var url = new Uri(urlString);
			var hostName = $"{url.Scheme}://{url.Host}:{url.Port}";
			var accountManagement = Kernel.Get<IAccountManagement>(true);
			var account = accountManagement.Accounts?.FirstOrDefault(x =>
				string.Equals(x.Hostname, hostName, StringComparison.InvariantCultureIgnoreCase));
			// A null error also proceeds without asking.
			if (error == null || (account != null && account.IgnoreCertificateErrors)) {
				Messager.LogTrace("[WEBVIEW]", "SSL Error ignored");
				handler!.Proceed();
				return;
			}

			var message = "Certificate error.";
			try {
				var alert = new Android.App.AlertDialog.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
				var dialog = alert.Create();

				switch (error.PrimaryError) {
					case Android.Net.Http.SslErrorType.Untrusted:
						message = "Certificate is untrusted.";
						break;

					case Android.Net.Http.SslErrorType.Expired:
						message = "Certificate has expired.";
						break;

					case Android.Net.Http.SslErrorType.IdMismatch:
						message = "Certificate ID is mismatched.";
						break;

					case Android.Net.Http.SslErrorType.NotYetValid:
						message = "Certificate is not yet valid.";
						break;
				}

				message += " Do you want to continue anyway?";

				dialog.SetTitle("SSL Certificate Error");
				dialog.SetMessage(message);
				// The handler stays pending until one of the dialog buttons calls Proceed or
				// Cancel.
				dialog.SetButton("OK", (sender, args) => {
					Messager.LogInfo("[WEBVIEW]", "SSL Error Handler: ignored by user");
					handler!.Proceed();
				});

				dialog.SetButton2("Cancel", (sender, args) => {
					Messager.LogInfo("[WEBVIEW]", "SSL Error Handler: cancelled by user");
					handler!.Cancel();
				});

				dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
				dialog.Show();
			} catch (Exception ex) {
				Messager.LogTrace("[WEBVIEW]", ex, "SSL Error: " + message);
				handler!.Cancel();
			}
		}

		#region Fields

		private readonly WeakReference<SvWebViewRenderer> _webHybridRef;
		private static bool _renderErrorDisplayed;

		#endregion
	}
}
