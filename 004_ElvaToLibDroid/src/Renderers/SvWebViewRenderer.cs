/*
 * Hosts an SvWebView in an Android WebView and connects page scripts to native code. On each page
 * load it injects a Native and a NativeFunc helper, and both send JSON through the Xamarin
 * JavaScript interface. Uri and Source changes on the element are turned into WebView loads, which
 * run on the main thread and are skipped once the renderer is disposed. When the element goes away
 * or the renderer is disposed, the WebView is blanked, detached and destroyed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.CustomControls;
using ElvaTo.Pages.BrareTro;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	public partial class SvWebViewRenderer : ViewRenderer<SvWebView, Android.Webkit.WebView> {
		#region Fields

		/// <summary>
		/// The "Xamarin" prefix must match the name the JavaScript interface is registered and
		/// removed under.
		/// </summary>
		private const string NativeFuncCall = "Xamarin.call";
		/// <summary>
		/// Native(action, data) sends {a: action, d: data} as a JSON string to
		/// SvWebViewJsInterface.Call.
		/// </summary>
		private const string NativeFunction = @"function Native(action, data){Xamarin.call(JSON.stringify({ a: action, d: data }));}";
		private bool disposed;

		/// <summary>
		/// Used for touch dispatch and for the zoom settings, which are read only when the WebView
		/// is created.
		/// </summary>
		private bool Interactive => this.Element != null && this.Element.IsInteractive && !this.Element.InputTransparent;
		#endregion

		#region Construction

		public SvWebViewRenderer(Context context) : base(context) {
		}

		public override Xamarin.Forms.SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) {
			var desiredSize = base.GetDesiredSize(widthConstraint, heightConstraint);
			// Only the height is reset to 0: a base request of 320 by 1200 becomes 320 by 0, so
			// the page's content height does not set the element's height.
			desiredSize.Request = new Size(desiredSize.Request.Width, 0);
			return desiredSize;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<SvWebView> e) {
			base.OnElementChanged(e);
			if (this.Control == null) {
				// The WebView is created with the application context rather than the renderer's
				// context.
				var webView = new Android.Webkit.WebView(Android.App.Application.Context.ApplicationContext) {
					ScrollBarStyle = ScrollbarStyles.OutsideOverlay,
					Settings = {
						JavaScriptEnabled = true,
						DomStorageEnabled = true,
						BuiltInZoomControls = this.Interactive,
						DisplayZoomControls = false,
						UseWideViewPort = false,
						LoadWithOverviewMode = false,
						DatabaseEnabled = true
					}
				};

				webView.Settings.SetSupportZoom(this.Interactive);
				var version = AppConfiguration.Config.FullVersionName;
				// The app name, client ID, version, API level and idiom are put in front of the
				// WebView's default user agent, which is kept at the end.
				webView.Settings.UserAgentString =
					$"ElvaToXamarinApp/{AppConfiguration.Config.ClientID}/{version} Android (Level {Android.OS.Build.VERSION.SdkInt}) {Xamarin.Forms.Device.Idiom} {webView.Settings.UserAgentString}";

				if ((int)Build.VERSION.SdkInt >= 16) {
					webView.Settings.AllowUniversalAccessFromFileURLs = true;
				}

				webView.SetBackgroundColor(this.Element?.BackgroundColor.ToAndroid() ?? Color.White.ToAndroid());

				// The clients come from virtual factories, so subclasses can supply their own.
				webView.SetWebViewClient(this.GetWebViewClient());
				webView.SetWebChromeClient(this.GetWebChromeClient());

				// Add the Javascript->native interface
				webView.AddJavascriptInterface(new SvWebViewJsInterface(this), "Xamarin");
				SetNativeControl(webView);
			}

			// Cleanup runs only when no new element follows; an element swap keeps the same
			// WebView.
			if (e.OldElement != null) {
				this.Unbind(e.OldElement);
				if (e.NewElement == null) {
					this.HandleCleanup();
				}
			}

			if (e.NewElement != null) {
				this.Bind();
			}
		}

		public override bool DispatchTouchEvent(MotionEvent? e) {
			base.DispatchTouchEvent(e);
			// The event always reaches the WebView, but when not interactive it is reported as not
			// consumed.
			return this.Interactive;
		}

		protected virtual WebViewClient GetWebViewClient() {
			return new SvWebViewClient(this);
		}

		protected virtual WebChromeClient GetWebChromeClient() {
			return new SvWebViewChromeClient();
		}

		private void HandleCleanup() {
			if (this.Control ==  null)
				return;

			// The page is blanked and the clients and bridge detached before Destroy, so the dying
			// view raises no more callbacks into this renderer.
			this.Control.LoadUrl("about:blank");
			this.Control.SetWebViewClient(null);
			this.Control.SetWebChromeClient(null);
			this.Control.RemoveJavascriptInterface("Xamarin");
			Messager.LogTrace("[SvWebViewRenderer]", "Destroy web view");
			this.Control.Destroy();
		}

		#endregion

		#region Actions

		internal void OnPageFinished() {
			if (Element == null) {
				return;
			}

			// Each new page starts with empty script state, so both helpers are injected again
			// after every load, before listeners are told the load finished.
			Inject(NativeFunction);
			Inject(this.GetFuncScript());
			this.Element.OnLoadFinished(this, EventArgs.Empty);
		}
		#endregion

		#region Methods

		protected override void Dispose(bool disposing) {
			// The flag is set first, so actions already queued on the main thread see it and skip
			// the disposed control.
			disposed = true;
			Messager.LogInfo("[SvWebViewRenderer]", "Dispose native web view");
			this.Unbind(base.Element);
			this.HandleCleanup();
			base.Dispose(disposing);
		}

		private void Inject(string script) {
			if (this.Control == null)
				return;

			Android.Util.Log.Warn("SvWebViewRenderer", $"Inject script: {script}");
			// Scripts run by loading a javascript: URL on the main thread.
			Device.BeginInvokeOnMainThread(() => {
				if (disposed) {
					return;
				}

				this.Control?.LoadUrl($"javascript: {script}");
			});
		}

		private void Load(Uri uri, IDictionary<string, string>? extraHeaders = null) {
			try {
				Android.Util.Log.Warn("SvWebViewRenderer", $"LoadURI: {uri} extraHeaders({extraHeaders})");
				if (uri != null && this.Control != null && !string.IsNullOrEmpty(uri.AbsoluteUri)) {
					// With no extra headers, the plain LoadUrl overload is used.
					if (extraHeaders == null || extraHeaders.Count == 0) {
						Device.BeginInvokeOnMainThread(() => {
							if (disposed) {
								return;
							}

							this.Control?.LoadUrl(uri.AbsoluteUri);
						});
					}
					else {
						Device.BeginInvokeOnMainThread(() => {
							if (disposed) {
								return;
							}

							this.Control?.LoadUrl(uri.AbsoluteUri, extraHeaders);
						});
					}
				}
			}
			catch {
				throw;
			}
		}

		private void LoadFromContent(object sender, string contentFullName) {
			if (this.Element == null)
				return;

			Android.Util.Log.Warn("SvWebViewRenderer", $"LoadFromContent: {contentFullName}");
			// Only the element's Uri is set here; the load then goes through the Uri change
			// handled in OnElementPropertyChanged.
			this.Element.Uri = new Uri($"file:///android_asset/{contentFullName}");
		}

		private void LoadContent(object sender, string contentFullName) {
			if (this.Control != null) {
				Android.Util.Log.Warn("SvWebViewRenderer", $"LoadContent: {contentFullName}");
				Device.BeginInvokeOnMainThread(() => {
					if (disposed) {
						return;
					}

					// The string is loaded as HTML content with the asset folder as its base, so
					// relative links resolve against the app's assets.
					this.Control?.LoadDataWithBaseURL("file:///android_asset/", contentFullName, "text/html", "UTF-8", null);
				});
			}
		}

		private void LoadFromString(string html) {
			if (this.Control != null) {
				Android.Util.Log.Warn("SvWebViewRenderer", $"LoadFromString: {html}");
				Device.BeginInvokeOnMainThread(() => {
					if (disposed) {
						return;
					}

					// Base64 encoding stops characters such as '#' and '%' in the HTML from being
					// read as URL syntax by LoadData.
					this.Control?.LoadData(Convert.ToBase64String(Encoding.UTF8.GetBytes(html)), "text/html; charset=utf-8", "base64");
				});
			}
		}

		protected override void OnElementPropertyChanged(
			object sender,
			System.ComponentModel.PropertyChangedEventArgs e) {
			Messager.LogTrace(
				"[SvWebViewRenderer]",
				$"OnElementPropertyChanged; Control={this.Control != null}; Element={this.Element != null}");
			base.OnElementPropertyChanged(sender, e);

			// Property changes that arrive after the element is gone only unbind the sender.
			if (this.Element == null) {
				if (sender is SvWebView element) {
					this.Unbind(element);
				}

				return;
			}

			if (e.PropertyName == SvWebView.UriProperty.PropertyName) {
				this.Load(base.Element.Uri);
			} else if (e.PropertyName == SvWebView.SourceProperty.PropertyName) {
				this.LoadSource();
			}
		}

		private string GetFuncScript() {
			var script = new StringBuilder();
			script.Append("NativeFuncs = [];");
			script.Append("function NativeFunc(action, data, callback){");
			// push returns the new length, so the first callback gets index 0 and the second gets
			// index 1; that index is sent as c.
			script.Append("  var callbackIdx = NativeFuncs.push(callback) - 1;");
			script.Append(NativeFuncCall);
			script.Append("(JSON.stringify({ a: action, d: data, c: callbackIdx }));}");
			// A page that defines window.NativeFuncsReady is told once the helpers exist.
			script.Append(" if (typeof(window.NativeFuncsReady) !== 'undefined') { ");
			script.Append("   window.NativeFuncsReady(); ");
			script.Append(" } ");
			return script.ToString();
		}

		private void LoadSource() {
			if (this.Element == null)
				return;

			// HTML is checked first, then SvUrlWebViewSource, so a source that carries headers is
			// loaded with them before the plain UrlWebViewSource case.
			if ((this.Element.Source as HtmlWebViewSource)?.Html != null) {
				this.LoadFromString(((HtmlWebViewSource)this.Element.Source).Html);
				return;
			}

			if ((this.Element.Source as SvUrlWebViewSource)?.Url != null) {
				var src = this.Element.Source as SvUrlWebViewSource;
				this.Load(new Uri(src.Url), src.Headers);
				return;
			}

			var source = this.Element.Source as UrlWebViewSource;
			if (source == null) {
				return;
			}

			this.Load(new Uri(source.Url));
		}

		private void OnInjectRequest(object sender, string script) {
			this.Inject(script);
		}

		private void OnNavigating(object sender, Uri e) {
		}

		internal void TryInvoke(string function, string data) {
			if (this.Element != null &&
				this.Element.TryGetAction(function, out var action)) {
				action(data);
			}
		}
		#endregion
	}
}
