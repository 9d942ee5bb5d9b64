/*
 * Manages the Firebase Cloud Messaging token kept in AppConfiguration.Config.FirebaseToken.
 * Initialize compares the installed package name and version with those saved from the last start.
 * On a change it deletes the token and then registers. Registration fetches a token only when none
 * is stored, so clearing the stored token is what forces a new one. Unregistering turns off
 * auto-init and deletes the token on the thread pool.
 */
using System;
using ElvaTo.Core;
using Android.Gms.Extensions;
using Firebase.Messaging;
using Net.Shared.Helpers;
using Android.OS;
using Android.Content.PM;

using Application = Android.App.Application;

namespace ElvaTo.Lib.Droid.Push
{
    /// <summary>
    /// Firebase Push Notification Manager
    /// </summary>
    public static class FirebasePushNotificationManager
    {
        /// <summary>
        /// Initialize Firebase
        /// </summary>
        /// <param name="autoRegistration">if set to <c>true</c> will automatically register to Firebase</param>
        public static void Initialize(bool autoRegistration = true)
        {
            // With autoRegistration false, Firebase auto-init is turned off and no version check
            // or registration happens.
            FirebaseMessaging.Instance.AutoInitEnabled = autoRegistration;

            if (autoRegistration)
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    string packageName;
                    long packageVersionCode;
                    string packageVersionName;

                    // From API level 33 GetPackageInfo takes a PackageInfoFlags wrapper. Older
                    // levels take the flags enum directly. Both branches read the same three
                    // values.
                    if ((int)Build.VERSION.SdkInt >= 33)
                    {
                        packageName = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageManager.PackageInfoFlags.Of((long)PackageInfoFlags.MetaData)).PackageName;
                        packageVersionCode = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageManager.PackageInfoFlags.Of((long)PackageInfoFlags.MetaData)).LongVersionCode;
                        packageVersionName = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageManager.PackageInfoFlags.Of((long)PackageInfoFlags.MetaData)).VersionName;
                    }
                    else
                    {
                        packageName = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).PackageName;
                        packageVersionCode = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).LongVersionCode;
                        packageVersionName = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).VersionName;
                    }

                    try
                    {
                        // Check for same App Version
                        var savedVersionName = AppConfiguration.Config.FirebaseAppVersionName;
                        var savedVersionCode = AppConfiguration.Config.FirebaseAppVersionCode;
                        var savedPackageName = AppConfiguration.Config.FirebaseAppVersionPackageName;

                        // An empty saved package name means nothing was stored yet, so no cleanup
                        // happens on the first start.
                        if (!string.IsNullOrEmpty(savedPackageName))
                        {
                            // Any difference triggers cleanup. For example, saved code "41" and
                            // installed code 42 differ, so the old token is deleted and
                            // FirebaseToken is emptied. RegisterForPushNotifications below then
                            // fetches a new token.
                            if (!savedPackageName.Equals(packageName, StringComparison.CurrentCultureIgnoreCase) ||
                                !savedVersionName.Equals(packageVersionName, StringComparison.CurrentCultureIgnoreCase) ||
                                !savedVersionCode.Equals($"{packageVersionCode}", StringComparison.CurrentCultureIgnoreCase))
                            {
                                CleanUp();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messager.LogError("[PUSH]", $"FCM Push notifications Unregistration Failed: {ex}");
                    }
                    finally
                    {
                        // Runs even if the comparison or cleanup threw, so the next start compares
                        // against the version now installed.
                        AppConfiguration.Config.FirebaseAppVersionName = packageVersionName;
                        AppConfiguration.Config.FirebaseAppVersionCode = $"{packageVersionCode}";
                        AppConfiguration.Config.FirebaseAppVersionPackageName = packageName;
                    }

                    // Runs after the version check, so a token cleared by CleanUp is refetched
                    // here.
                    RegisterForPushNotifications();
                });
        }

        /// <summary>
        /// Registers the FCM push notifications.
        /// </summary>
        public static async void RegisterForPushNotifications()
        {
            // Turns auto-init back on, since UnregisterForPushNotifications switches it off.
            FirebaseMessaging.Instance.AutoInitEnabled = true;

            try
            {
                // Register for Push Notifications
                if (string.IsNullOrEmpty(AppConfiguration.Config.FirebaseToken))
                {
                    // Get Token
                    var token = (await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>());
                    // Only reached when no token is stored. An existing token is never refreshed
                    // here; OnNewToken in the messaging service updates it instead.
                    AppConfiguration.Config.FirebaseToken = token.ToString();
                }
            }
            catch (Exception ex)
            {
                // Null keeps the token empty, so the next registration call tries again.
                AppConfiguration.Config.FirebaseToken = null;
                Messager.LogError("[PUSH]", $"FCM Push notifications registration Failed: {ex}");
            }
        }

        /// <summary>
        /// Unregisters the FCM push notifications.
        /// </summary>
        public static void UnregisterForPushNotifications()
        {
            // Auto-init is turned off immediately; the token deletion itself runs later on the
            // thread pool.
            FirebaseMessaging.Instance.AutoInitEnabled = false;

            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    CleanUp();
                }
                catch (Exception ex)
                {
                    Messager.LogError("[PUSH]", $"FCM Push notifications UnregistrationFailed: {ex}");
                }
            });
        }

        /// <summary>
        /// The empty string marks the token as absent for the IsNullOrEmpty check in
        /// RegisterForPushNotifications.
        /// </summary>
        private static void CleanUp()
        {
            FirebaseMessaging.Instance.DeleteToken();
            AppConfiguration.Config.FirebaseToken = string.Empty;
        }
    }
}
