/*
 * Navigation page that uses the safe area and large titles on iOS and can unwind its stack to the
 * root page.
 */
using System;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;

namespace ElvaTo.ApplicationMenu
{
    public class SvNavigationPage : NavigationPage
    {
        public bool CleaningUp { get; private set; }

        public SvNavigationPage(Page root)
            : base(root)
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetPrefersLargeTitles(true);

            // Padding takes the insets read once here, at construction.
            var insets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            Padding = insets;
        }

        /// <summary>
        /// Pops without animation until the root page is current, then disposes the root if it is
        /// IDisposable. Any exception silently ends the loop, and CleaningUp stays true only while
        /// this runs, since finally resets it.
        /// </summary>
        public async Task PopAllPages()
        {
            try
            {
                CleaningUp = true;
                while (CurrentPage != RootPage)
                {
                    Messager.LogWarn("[MAINMENU][TTTA]", $"CURRPAGE {CurrentPage?.GetType()}");
                    Messager.LogWarn("[MAINMENU][TTTA]", $"ROOTPAGE {RootPage?.GetType()}");
                    await PopAsync(false);
                }
                (CurrentPage as IDisposable)?.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                CleaningUp = false;
            }
        }
    }
}
