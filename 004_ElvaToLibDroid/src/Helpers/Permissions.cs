/*
 * Custom Xamarin.Essentials permission sets whose required Android permissions depend on the
 * running API level. Callers pass these types to the Essentials permission check and request APIs.
 * Every entry is marked as a runtime permission.
 */
using System.Collections.Generic;
using Android.OS;
using Android;
using Xamarin.Essentials;

using Xamarin.Forms;
using System.Net.Http;
using Net.Shared.Helpers;
using ElvaTo.Models;
using System.Linq;

namespace ElvaTo.Lib.Droid.Helpers
{
    public static class Permissions
    {
        /// <summary>
        /// Bluetooth use together with both location permissions, which are requested on every API
        /// level.
        /// </summary>
        public class Bluetooth : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    // From API level 31 the scan and connect permissions replace the older
                    // Bluetooth and BluetoothAdmin pair.
                    if ((int)Build.VERSION.SdkInt >= 31)
                    {
                        return new List<(string androidPermission, bool isRuntime)>()
                        {
                            (Manifest.Permission.BluetoothScan, true),
                            (Manifest.Permission.BluetoothConnect, true),
                            (Manifest.Permission.AccessCoarseLocation, true),
                            (Manifest.Permission.AccessFineLocation, true)
                        }.ToArray();
                    }

                    return new List<(string androidPermission, bool isRuntime)>()
                    {
                        (Manifest.Permission.Bluetooth, true),
                        (Manifest.Permission.BluetoothAdmin, true),
                        (Manifest.Permission.AccessCoarseLocation, true),
                        (Manifest.Permission.AccessFineLocation, true)
                    }.ToArray();
                }
            }
        }

        /// <summary>
        /// Permission set for showing notifications.
        /// </summary>
        public class Notifications : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    // Below API level 33 only Internet is listed. From 33, PostNotifications is
                    // added in front of it.
                    if ((int)Build.VERSION.SdkInt < 33)
                    {
                        return new List<(string androidPermission, bool isRuntime)>()
                        {
                            (Manifest.Permission.Internet, true)
                        }.ToArray();
                    }

                    return new List<(string androidPermission, bool isRuntime)>()
                    {
                        (Manifest.Permission.PostNotifications, true),
                        (Manifest.Permission.Internet, true)
                    }.ToArray();
                }
            }
        }
    }
}
