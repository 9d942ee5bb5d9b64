/*
 * Lists the app's pages as [Flags] values, each tying a title resource key to the page type it
 * opens and its menu options: settings entry, icon, multi-server support and connected-only. A set
 * of pages is an OR of these values.
 */
using ElvaTo.Accounts.Accounts;
using ElvaTo.Alarming.Inbox.View;
using ElvaTo.Alarming.List.View;
using ElvaTo.Browsing.Page;
using ElvaTo.Configuration;
using ElvaTo.Helpers;
using System;
using ElvaTo.Logging.Page;
using ElvaTo.WatchList.Page;
using ElvaTo.VariableDetails.Page;
using ElvaTo.Garlatia;
using ElvaTo.Pages.BrareTro;
using ElvaTo.BrareTro.MainPage;
using ElvaTo.Messaging.Pages;
using ElvaTo.MaintenanceBoard;
using ElvaTo.About;

namespace ElvaTo.ApplicationMenu
{
    [Flags]
    public enum ApplicationPages
    {
        /// <summary>
        /// Configuration and Servers use bits 16 and 17, apart from the page bits 0 to 13, and are
        /// settings items.
        /// </summary>
        [Description(ResourceKey = "TitleAppConfiguration")]
        [PageActivator(typeof(AdvancedSettingsPage), true, SettingsItem = true, IconName = "settings.png")]
        Configuration = 1 << 16,

        [Description(ResourceKey = "TitleAccounts")]
        [PageActivator(typeof(ServersListPage), true, SettingsItem = true, IconName = "settings.png")]
        Servers = 1 << 17,

        [Description(ResourceKey = "TitleBrowsing")]
        [PageActivator(typeof(BrowsingTabbedPage), false)]
        Browsing = 1 << 0,

        [Description(ResourceKey = "TitleWatchList")]
        [PageActivator(typeof(WatchListPage), true, IconName = "watchlist.png")]
        WatchList = 1 << 1,

        [Description(ResourceKey = "TitleAlarmList")]
        [PageActivator(typeof(AlarmListPage), true)]
        Alarming = 1 << 2,

        [Description(ResourceKey = "TitleAlarmingInbox")]
        [PageActivator(typeof(InboxPage), true, MultiServerSupport = true)]
        AlarmingInbox = 1 << 3,

        /// <summary>
        /// Same page type, icon and title key as WatchList, but multi-server and with its own bit,
        /// so the two can be chosen apart.
        /// </summary>
        [Description(ResourceKey = "TitleWatchList")]
        [PageActivator(typeof(WatchListPage), true, MultiServerSupport = true, IconName = "watchlist.png")]
        MultiServerWatchList = 1 << 4,

        [Description(ResourceKey = "TitleLogViewer")]
        [PageActivator(typeof(LogListPage), true, IconName = "loglist.png")]
        LogViewer = 1 << 5,

        [Description(ResourceKey = "TitleVariableDetails")]
        [PageActivator(typeof(VariableDetailsPage), true, IconName = "loglist.png")]
        VariableDetails = 1 << 6,

        /// <summary>
        /// The only page with EstablishedConnectionOnly set; GarlatiaSettings below shares its
        /// title key.
        /// </summary>
        [Description(ResourceKey = "TitleGarlatia")]
        [PageActivator(typeof(GarlatiaPage), true, MultiServerSupport = true, EstablishedConnectionOnly = true)]
        Garlatia = 1 << 7,

        [Description(ResourceKey = "TitleGarlatia")]
        [PageActivator(typeof(GarlatiaSettingsPage), true, MultiServerSupport = true)]
        GarlatiaSettings = 1 << 8,

        [Description(ResourceKey = "TitleWeb")]
        [PageActivator(typeof(BrareTroPage), false)]
        Web = 1 << 9,

        /// <summary>
        /// Same title key as Web, but a different page type with multi-server support.
        /// </summary>
        [Description(ResourceKey = "TitleWeb")]
        [PageActivator(typeof(BrareTroMainPage), true, MultiServerSupport = true)]
        WebMain = 1 << 10,

        [Description(ResourceKey = "TitleChats")]
        [PageActivator(typeof(MessagesMainPage), false, MultiServerSupport = true)]
        Messages = 1 << 11,

        [Description(ResourceKey = "TitleChats")]
        [PageActivator(typeof(MessagesPage), false)]
        Accounts = 1 << 12,

        [Description(ResourceKey = "TitleAccounts")]
        [PageActivator(typeof(MaintenanceDashboardPage), false)]
        Dashboard = 1 << 13,

        /// <summary>
        /// A settings item like Configuration and Servers, with its own icon.
        /// </summary>
        [Description(ResourceKey = "TitleAbout")]
        [PageActivator(typeof(AboutPage), true, SettingsItem = true, IconName = "about.png")]
        About = (1 << 12) + (1 << 13),

        /// <summary>
        /// No page: a notification that names it leaves the app where it is.
        /// </summary>
        Main = 0,

        /// <summary>
        /// Twenty set bits, 2^20 − 1 = 1048575, covering bits 0 to 19: every page bit here,
        /// Configuration (16) and Servers (17) included, plus the unused bits 14, 15, 18 and 19.
        /// </summary>
        All = 0b11111111111111111111
    }
}
