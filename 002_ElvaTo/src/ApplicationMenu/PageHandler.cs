/*
 * Tracks which navigation pages the app supports and which of them are currently shown, both held
 * as flag sets in static state shared by every caller. SetPages fills both sets at once.
 * CheckVisibilities then narrows or restores the visible set from server features through
 * SetPageVisibility, which never shows a page outside the supported set. The three page lists and
 * IsPageVisible read that visible set, splitting pages by their PageActivatorAttribute into
 * multi-server, single-server and settings groups. Calling SetPages again resets any visibility
 * CheckVisibilities had worked out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NaviPages = ElvaTo.ApplicationMenu.ApplicationPages;


namespace ElvaTo.ApplicationMenu
{
    public static class PageHandler
    {
        /// <summary>
        /// Upper bound for visibility; only SetPages changes it.
        /// </summary>
        private static NaviPages _supportedPages;

        /// <summary>
        /// Subset of the supported flags actually shown; SetPages and SetPageVisibility write it.
        /// </summary>
        private static NaviPages _visiblePages;

        /// <summary>
        /// Lazy query, so each enumeration re-reads the current visible flags and follows later
        /// visibility changes. HasFlag on a zero-valued member is always true, so such a member
        /// always passes the visibility test.
        /// </summary>
        public static IEnumerable<NaviPages> MultiServerPages => Enum.GetValues(typeof(ApplicationPages)).OfType<NaviPages>().Where(x => _visiblePages.HasFlag(x) && PageHandler.IsMultiServerPage(x) && !PageHandler.IsConfigurationPage(x));

        public static IEnumerable<NaviPages> SingleServerPages => Enum.GetValues(typeof(ApplicationPages)).OfType<NaviPages>().Where(x => _visiblePages.HasFlag(x) && !PageHandler.IsMultiServerPage(x) && !PageHandler.IsConfigurationPage(x));

        /// <summary>
        /// Unlike the other two lists, this one is materialized with ToList, so it is a snapshot
        /// taken at the time of the call; settings pages come highest enum value first.
        /// </summary>
        public static IEnumerable<NaviPages> ConfigurationPages => Enum.GetValues(typeof(ApplicationPages)).OfType<NaviPages>().Where(x => _visiblePages.HasFlag(x) && PageHandler.IsConfigurationPage(x)).OrderByDescending(x => (int)x).ToList();

        public static void SetPages(NaviPages pages)
        {
            PageHandler._supportedPages = pages;
            PageHandler._visiblePages = pages;
        }

        public static bool IsPageVisible(NaviPages page)
        {
            return PageHandler._visiblePages.HasFlag(page);
        }

        public static bool IsPageSupported(NaviPages page)
        {
            return PageHandler._supportedPages.HasFlag(page);
        }

        /// <summary>
        /// Pages without a PageActivatorAttribute count as neither multi-server nor settings pages,
        /// so they fall into SingleServerPages.
        /// </summary>
        public static bool IsMultiServerPage(NaviPages page)
        {
            ElvaTo.Helpers.PageActivatorAttribute enumAttribute = ElvaTo.Helpers.AttributeHelper.GetEnumAttribute<ElvaTo.Helpers.PageActivatorAttribute>(typeof(ApplicationPages), page);
            return enumAttribute != null && enumAttribute.MultiServerSupport;
        }

        public static bool IsConfigurationPage(NaviPages page)
        {
            ElvaTo.Helpers.PageActivatorAttribute enumAttribute = ElvaTo.Helpers.AttributeHelper.GetEnumAttribute<ElvaTo.Helpers.PageActivatorAttribute>(typeof(ApplicationPages), page);
            return enumAttribute != null && enumAttribute.SettingsItem;
        }

        /// <summary>
        /// A feature's pages turn on when at least one server has a non-empty endpoint URL for it
        /// and reports the feature accessible; with no servers, all nine pages are hidden.
        /// </summary>
        public static async Task CheckVisibilities(IEnumerable<ElvaTo.Models.TaldaTec> servers)
        {
            var garlatiaVisible = false;
            var messagesVisible = false;
            var alarmingVisible = false;
            var realtimedataVisible = false;
            foreach (var item in servers)
            {
                // Stops scanning once every feature has been found.
                if (garlatiaVisible && messagesVisible && alarmingVisible && realtimedataVisible)
                    break;

                // A failed registry load is ignored, and the server's endpoints are checked
                // anyway.
                try
                {
                    await item.RegistryService.EnsureLoaded(item.LifeToken);
                }
                catch
                {
                }

                if (!garlatiaVisible)
                {
                    if (!string.IsNullOrEmpty(item.RegistryService.GeoLocationEndPoint.Value?.Url) && item.IsFeatureAccessible(ElvaTo.Core.ServerManagement.ServerHealthManager.Features.Geolocation))
                        garlatiaVisible = true;
                }
                if (!messagesVisible)
                {
                    if (!string.IsNullOrEmpty(item.RegistryService.MessagingEndPoint.Value?.Url) && item.IsFeatureAccessible(ElvaTo.Core.ServerManagement.ServerHealthManager.Features.Messaging))
                        messagesVisible = true;
                }
                if (!alarmingVisible)
                {
                    if (!string.IsNullOrEmpty(item.RegistryService.RealtimeAlarmEndPoint.Value?.Url) && item.IsFeatureAccessible(ElvaTo.Core.ServerManagement.ServerHealthManager.Features.Alarming))
                        alarmingVisible = true;
                }
                if (!realtimedataVisible)
                {
                    if (!string.IsNullOrEmpty(item.RegistryService.RealtimeDataEndPoint.Value?.Url) && item.IsFeatureAccessible(ElvaTo.Core.ServerManagement.ServerHealthManager.Features.RealTimeData))
                        realtimedataVisible = true;
                }
            }

            SetPageVisibility(ApplicationPages.Garlatia, garlatiaVisible);
            SetPageVisibility(ApplicationPages.GarlatiaSettings, garlatiaVisible);
            SetPageVisibility(ApplicationPages.Messages, messagesVisible);
            SetPageVisibility(ApplicationPages.Alarming, alarmingVisible);
            SetPageVisibility(ApplicationPages.AlarmingInbox, alarmingVisible);
            SetPageVisibility(ApplicationPages.Browsing, realtimedataVisible);
            SetPageVisibility(ApplicationPages.MultiServerWatchList, realtimedataVisible);
            SetPageVisibility(ApplicationPages.VariableDetails, realtimedataVisible);
            SetPageVisibility(ApplicationPages.WatchList, realtimedataVisible);
        }

        /// <summary>
        /// Showing is limited to supported pages, but hiding always applies: with Garlatia
        /// unsupported, passing true leaves it hidden, while passing false clears its bit whatever
        /// was supported.
        /// </summary>
        private static void SetPageVisibility(NaviPages page, bool value)
        {
            if (value && !IsPageSupported(page))
                return;

            if (value)
                _visiblePages |= page;
            else
                _visiblePages &= ~page;
        }
    }
}
