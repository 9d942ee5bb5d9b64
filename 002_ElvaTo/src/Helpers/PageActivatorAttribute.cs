using System;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Tells the menu which page an ApplicationPages value opens and how. multiServerConnection
    /// says the page connects to every account itself, so it is built with no arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class PageActivatorAttribute : Attribute
    {
        public Type PageType { get; }
        public bool MultiServerConnection { get; }
        public bool MultiServerSupport { get; set; }
        public bool SettingsItem { get; set; }
        public bool EstablishedConnectionOnly { get; set; }
        public string IconName { get; set; }

        public PageActivatorAttribute(Type pageType, bool multiServerConnection)
        {
            PageType = pageType;
            MultiServerConnection = multiServerConnection;
        }
    }
}
