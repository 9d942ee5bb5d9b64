using Xamarin.Forms;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A page that can be opened from the main menu.
    /// </summary>
    public interface IRootPage
    {
        INavigation Navigation { get; }
    }
}
