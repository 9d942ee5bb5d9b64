/*
 * JavaScript bridge object that page scripts reach as Xamarin.call. Each call hands its string
 * message to the renderer's element.
 */
using System;
using Android.Webkit;
using Java.Interop;
using Java.Lang;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	public class SvWebViewJsInterface : Java.Lang.Object {
		public SvWebViewJsInterface(SvWebViewRenderer webHybrid) {
			this.webHybridRef = new WeakReference<SvWebViewRenderer>(webHybrid);
		}

		[JavascriptInterface]
		[Export("call")]
		public void Call(string message) {
			// Calls arrive on a WebView background thread. They are dropped once the renderer has
			// been collected or has no element.
			if (this.webHybridRef == null || !this.webHybridRef.TryGetTarget(out var webHybrid) || webHybrid.Element == null) return;
			webHybrid.Element.MessageReceived(message);
		}

		#region Fields

		private readonly WeakReference<SvWebViewRenderer> webHybridRef;

		#endregion
	}
}
