/*
 * Chooses at construction which account store the app uses. If a fixed companion package is
 * installed on the device, it uses the AccountManager-based AuthenticationService; otherwise it
 * uses SQLite-backed storage.
 */
using Android.Accounts;
using Android.App;
using Android.Content.PM;
using Android.OS;
using ElvaTo.Authentication.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Interfaces;
using ElvaTo.WebClient;
using ElvaTo.WebServices.OAuth;
using ElvaTo.WebServices.OAuth.Models;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
    public class AccountsPlatformService : IAccountsPlatformService
    {
        public IAccounts AccountsService { get; }

        public AccountsPlatformService()
        {
            if (IsPlatformSpecificAccountHandlingInstalled())
                AccountsService = new AuthenticationService();
            else
                AccountsService = new AccountsSqLiteStorage(new SQLiteClient());
        }
        
        /// <summary>
        /// Android 13 (Tiramisu) and later need the PackageInfoFlags overload of GetPackageInfo,
        /// and older versions use the int-flag overload. An uninstalled package throws
        /// NameNotFoundException, which is mapped to false.
        /// </summary>
        private bool IsPlatformSpecificAccountHandlingInstalled()
        {
            try
            {
                var packageName = "com.renrolin.accountmanager";
                var packageManager = Application.Context.ApplicationContext.PackageManager;
                PackageInfo packageInfo;

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                    packageInfo = packageManager.GetPackageInfo(
                        packageName, PackageManager.PackageInfoFlags.Of((long)PackageInfoFlags.Activities));
                else
                    packageInfo = packageManager.GetPackageInfo(packageName, PackageInfoFlags.Activities);

                return packageInfo != null;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
    }
}
