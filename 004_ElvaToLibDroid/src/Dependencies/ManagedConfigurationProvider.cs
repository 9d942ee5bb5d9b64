/*
 * Reads values from the app's managed restrictions bundle, the configuration that can be pushed to
 * the device from outside the app. A dotted key walks nested bundles one segment per level, and
 * the last segment is read as a string, bool or int. A missing level or a missing key yields null
 * instead of throwing, so callers can tell "not configured" apart from a real value.
 */
using Android.App;
using Android.Content;
using Org.Xmlpull.V1;
using ElvaTo.Interfaces;
using System;
using System.Text;
using Xamarin.Essentials;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class ManagedConfigurationProvider : IManagedConfigurationProvider
    {
        private Android.OS.Bundle GetMainBundle()
        {
            // The restrictions bundle is fetched again on every public lookup, so each call sees
            // the configuration as it is at that moment.
            var appRestrictionsManager = (Android.Content.RestrictionsManager)Xamarin.Essentials.Platform.AppContext.GetSystemService("restrictions");
            return appRestrictionsManager.ApplicationRestrictions;
        }

        private Android.OS.Bundle GetSection(Android.OS.Bundle bundle, string key)
        {
            // Returning null lets a missing section pass through the rest of the walk, because
            // every helper treats a null bundle as absent.
            if (bundle == null || !bundle.ContainsKey(key))
            {
                return null;
            }
            return bundle.GetBundle(key);
        }

        private string GetStringValue(Android.OS.Bundle bundle, string key)
        {
            if (bundle == null || !bundle.ContainsKey(key))
            {
                return null;
            }
            return bundle.GetString(key);
        }

        private bool? GetBoolValue(Android.OS.Bundle bundle, string key)
        {
            if (bundle == null || !bundle.ContainsKey(key))
            {
                return null;
            }
            // Null is returned only because of the ContainsKey check above; without it, an unset
            // key would read as false.
            return bundle.GetBoolean(key);
        }

        private int? GetIntValue(Android.OS.Bundle bundle, string key)
        {
            if (bundle == null || !bundle.ContainsKey(key))
            {
                return null;
            }
            return bundle.GetInt(key);
        }

        public string GetStringValue(string key)
        {
            var bundle = GetMainBundle();
            // For "a.b.c" the loop descends into section a, then section b, then reads c. A key
            // with no dot splits into one segment and is read straight from the top-level bundle.
            var keys = key.Split('.');
            for (var i=0; i< keys.Length; i++)
            {
                if(i == keys.Length-1)
                {
                    return GetStringValue(bundle, keys[i]);
                }else
                {
                    bundle = GetSection(bundle, keys[i]);
                }
            }
            return null;
        }

        public bool? GetBoolValue(string key)
        {
            var bundle = GetMainBundle();
            var keys = key.Split('.');
            for (var i = 0; i < keys.Length; i++)
            {
                if (i == keys.Length - 1)
                {
                    return GetBoolValue(bundle, keys[i]);
                }
                else
                {
                    bundle = GetSection(bundle, keys[i]);
                }
            }
            return null;
        }

        public int? GetIntValue(string key)
        {
            var bundle = GetMainBundle();
            var keys = key.Split('.');
            for (var i = 0; i < keys.Length; i++)
            {
                if (i == keys.Length - 1)
                {
                    return GetIntValue(bundle, keys[i]);
                }
                else
                {
                    bundle = GetSection(bundle, keys[i]);
                }
            }
            return null;
        }

    }
}
