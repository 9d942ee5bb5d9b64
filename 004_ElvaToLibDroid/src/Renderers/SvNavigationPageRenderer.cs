/*
 * Lets a page veto a back-navigation pop. If the page implements IHandleBackButton and
 * CancelBackButton returns true, the pop is refused with a completed false result, except while
 * the SvNavigationPage reports CleaningUp.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using Android.Content;
using ElvaTo.ApplicationMenu;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Renderers
{
    public class SvNavigationPageRenderer : NavigationPageRenderer
    {
        public SvNavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            // The != true test also runs the check when Element is not an SvNavigationPage.
            if ((Element as SvNavigationPage)?.CleaningUp != true) {
                if (page is IHandleBackButton ihbb && ihbb.CancelBackButton())
                    return System.Threading.Tasks.Task.FromResult<bool>(false);
            }

            return base.OnPopViewAsync(page, animated);
        }
    }
}
