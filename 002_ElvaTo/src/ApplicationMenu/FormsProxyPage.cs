using Xamarin.Forms;

namespace ElvaTo.ApplicationMenu
{
    /// <summary>
    /// An empty page a platform can show in place of the Forms main page.
    /// </summary>
    public class FormsProxyPage : ContentPage
    {
    }
}
