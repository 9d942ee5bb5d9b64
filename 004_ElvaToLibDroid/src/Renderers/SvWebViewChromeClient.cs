/*
 * Answers every geolocation prompt from page content by allowing it for that origin without
 * retaining the decision.
 */
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
namespace ElvaTo.Lib.Droid.Renderers {
	internal class SvWebViewChromeClient : WebChromeClient {
		#region Methods

		public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) {
			// The arguments are allow true and retain false, so each new prompt is answered again
			// the same way.
			callback.Invoke(origin, true, false);
		}
		#endregion
	}
}
