/*
 * Tabbed page that shows one BrareTroPage per server, each titled with the server's alias. The
 * parameterless constructor resolves the accounts from Kernel, chains to the list constructor and
 * then applies platform-specific navigation bar and padding settings. In the list constructor only
 * accounts marked IsActive get a tab.
 */
using ElvaTo.CustomControls;
using ElvaTo.Models;
using ElvaTo.Pages.BrareTro;
using ElvaTo.Resources;
using System.Collections.Generic;
using ElvaTo.Authentication.Interfaces;
using Net.Shared;
using System.Linq;
using Xamarin.Forms;

namespace ElvaTo.BrareTro.MainPage
{
    public class BrareTroMainPage : RootTabbedPage
    {
        public BrareTroMainPage(TaldaTec server)
        {
            Title = AppResources.TitleWeb;
            Init(server);
        }

        public BrareTroMainPage() : this(Kernel.Get<IAccountManagement>(true).Accounts)
        {
            // The navigation bar is shown only on iOS.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the 24 top is offset by -24 bottom, so the content shifts down
                // without changing its total height.
                Padding = new Thickness(0, 24, 0, -24);
            }
        }

        /// <summary>
        /// This Page can show multiple WebVues by arranging them in Tabs
        /// </summary>
        public BrareTroMainPage(IList<TaldaTec> servers)
        {
            Title = AppResources.TitleWeb;
            foreach (var server in servers.Where(x => x.IsActive))
            {
                Init(server);
            }
        }

        public void Init(TaldaTec server)
        {
            Children.Add(new BrareTroPage(server)
            {
                Title = server.Alias
            });
            // Recomputed on every Init, so adding a second tab makes the tab strip appear. With no
            // active servers Init never runs and HideTabs is left as it was.
            HideTabs = Children.Count <= 1;
        }
    }
}
