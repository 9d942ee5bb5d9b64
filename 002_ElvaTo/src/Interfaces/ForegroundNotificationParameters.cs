/*
 * Plain holder for the title and text strings of a foreground notification.
 */
namespace ElvaTo.Interfaces
{
    public class ForegroundNotificationParameters
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
