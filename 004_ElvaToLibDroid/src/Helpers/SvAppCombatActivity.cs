/*
 * Extends the Xamarin.Forms app-compat activity so that activity results reach subscribers through
 * an event and Intent always holds the latest intent.
 */
using Android.App;
using Android.Content;
using System;
using Xamarin.Forms.Platform.Android;
using svc = ElvaTo.Core.AppConfiguration;
using Net.Shared.Helpers;
using ElvaTo.Lib.Droid.Dependencies;

namespace ElvaTo.Lib.Droid.Helpers
{

   public class SvAppCombatActivity : FormsAppCompatActivity
   {
      public event Action<int, Result, Intent> ActivityResultReturned;

      /// <summary>
      /// Request codes for launched activities whose results return through ActivityResultReturned.
      /// </summary>
      public struct RequestCodes
      {
         public const int LoginActivity = 1664;
         public const int CreateAccountActivity = 1665;
         public const int AccountPreferencesActivity = 1666;
      }

      protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
      {
         Messager.LogTrace("[SvAppCombatActivity]", $"OnActivityResult: request: {requestCode}, result: {resultCode}, data: {data}");
         base.OnActivityResult(requestCode, resultCode, data);
         // Raised after base handling; subscribers use the request code to ignore results they did
         // not request.
         ActivityResultReturned?.Invoke(requestCode, resultCode, data);
      }

      protected override void OnNewIntent(Intent intent)
      {
         base.OnNewIntent(intent);

         Messager.LogTrace("[SvAppCombatActivity]", $"OnNewIntent: {intent}");

         // Later reads of Intent see the newest intent, not the one that first launched the
         // activity.
         Intent = intent;
      }

   }
}
