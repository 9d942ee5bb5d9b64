using System;
using System.Threading.Tasks;
using ElvaTo.ApplicationMenu;

namespace ElvaTo.Lib.Droid.Dependencies
{
    /// <summary>
    /// What a tap on one kind of notification does: the handlers turn the server id and the
    /// notification's data into the data handed to the page, and OpenPage names that page.
    /// </summary>
    public class NotificationClickHandler
    {
        public Func<string, ApplicationPages> OpenPage { get; set; }
        public Func<string, string, string> CustomHandler { get; set; }
        public Func<string, string, Task<string>> CustomAsyncHandler { get; set; }
    }
}
