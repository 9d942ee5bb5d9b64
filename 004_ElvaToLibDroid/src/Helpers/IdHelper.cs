/*
 * Gives a native Android view the resource id named by its Forms element's AutomationId. The id is
 * looked up by reflection on Resource.Id. Any failure is logged instead of thrown.
 */
using System;
using System.Reflection;
using Android.Views;
using Net.Shared.Helpers;
using Xamarin.Forms;
using View = Android.Views.View;

namespace ElvaTo.Lib.Droid.Helpers
{
    /// <summary>
    /// Id helper.
    /// Maps the AutomationId of a Xamarin.Forms element to the Android resource id of the same (lower case) name.
    /// </summary>
    public static class IdHelper
    {
        /// <summary>
        /// Maps the automation identifier.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="e">The element.</param>
        public static void MapAutomationId(this View view, Element e)
        {
            try
            {
                // Null elements and empty AutomationIds leave the view's id unchanged.
                if (!string.IsNullOrEmpty(e?.AutomationId))
                {
                    // The name is lower-cased before lookup, so "LoginButton" resolves to the
                    // public static field "loginbutton". A missing field makes GetField return
                    // null, and the resulting exception lands in the catch.
                    view.Id = (int)typeof(Resource.Id).GetField(e.AutomationId.ToLower(), BindingFlags.Static | BindingFlags.Public).GetValue(null);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the view keeps whatever id it had.
                Messager.LogError("[RENDERS]", "Couldn't set Id to the element " + e.AutomationId + " - " + ex.Message);
            }
        }
    }
}
