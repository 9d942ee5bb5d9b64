using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Net.Shared;
using Net.Shared.Helpers;

using ElvaTo.ApplicationMenu;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.Authentication.Interfaces;

namespace ElvaTo.ApplicationMenu
{
    [XamlFilePath("ApplicationMenu\\MenuContentView.xaml")]
    public class MenuContentPage : ContentPage, INotifyPropertyChanged
    {
        IAccountManagement _serverManagement;
        object _uiLock = new object();

        public List<ApplicationMenuViewModel> MenuItems { get; set; }
        public event EventHandler<ApplicationPages> PageOpenRequested;
        public EventHandler CloseDrawer;

        public ImageSource ImagePath => ImageSource.FromFile("app_label.png");

        public MenuContentPage(string title)
        {
            Title = title;
            MenuItems = new List<ApplicationMenuViewModel>();
            InitializeComponent();
            BindingContext = this;
            itemListView.ItemTapped += ListView_ItemTapped;

            _serverManagement = Kernel.Get<IAccountManagement>(true);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ThemedLogo.Foreground = Color.FromHex(AppHexColors.Theme30);
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }
        protected override void OnDisappearing()
        {
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
            base.OnDisappearing();
        }
        void AppHexColors_ThemeChanged(object sender, EventArgs e)
        {
            ThemedLogo.Foreground = Color.FromHex(AppHexColors.Theme30);
        }
        public void UpdateMenus()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    itemListView.ItemsSource = null;
                    itemListView.ItemsSource = MenuItems.ToList();
                }
                catch (Exception ex)
                {
                    Messager.Error(ex);
                }
            });
        }
        public void BuildBaseMenu()
        {
            if (MenuItems.Any())
                return;
            
            foreach (ApplicationPages page in PageHandler.MultiServerPages)
            {
                if (!PageHandler.IsPageVisible(page))
                    continue;
                MenuItems.Add(new ApplicationMenuViewModel(page, ""));
            }
            foreach (ApplicationPages page in PageHandler.ConfigurationPages)
            {
                MenuItems.Add(new ApplicationMenuViewModel(page,
                                                           EnumDescriptionConverter.Instance.Convert(page,
                                                                       typeof(string),
                                                                       "Description",
                                                                       System.Globalization.CultureInfo.CurrentCulture).ToString(),
                                                           () => { PageOpenRequested?.Invoke(this, page); }));
            }
        }
        public void BuildServerMenuItems()
        {
            RemoveUnrelevantMenuItems();
            if (AppConfiguration.Config.MultiserverMenus)
                AddServerMenuItems();
        }
        void RemoveUnrelevantMenuItems()
        {
            foreach (ApplicationMenuViewModel menuItem in MenuItems.ToList())
            {
                // Remove if it's not a multiserver page
                if (menuItem.MenuType == MenuItemType.Server ||
                    menuItem.MenuType == MenuItemType.ApplicationPage)
                {
                    MenuItems.Remove(menuItem);
                    menuItem?.Dispose();
                }
                // Remove if it's a page and hidden by preferences
                if (menuItem.MenuType == MenuItemType.MultiserverApplicationPage && !(PageHandler.IsPageVisible(menuItem.AppPage)))
                {
                    MenuItems.Remove(menuItem);
                    menuItem?.Dispose();
                }

            }
        }
        public void ClearMenuItems()
        {
            var list = MenuItems.ToList();
            MenuItems.Clear();
            foreach (var item in list)
            {
                item?.Dispose();
            }
        }
        void AddServerMenuItems()
        {
            foreach (var server in _serverManagement.Accounts)
            {
                if (!MenuItems.Any(x => x.MenuType == MenuItemType.Server
                        && x.Equals(server.Id))) {

                    MenuItems.Insert(MenuItems.Count - PageHandler.ConfigurationPages.Count(),
                                 new ApplicationMenuViewModel(server.Alias,
                                     server.Username + "@" + server.Hostname,
                                     server.Id));
                }
            }
        }
        public void SelectMenu(ApplicationPages page)
        {
            SelectMenu(MenuItems.FirstOrDefault(x => x.AppPage == page));
        }
        void SelectMenu(ApplicationMenuViewModel selected)
        {
            foreach (ApplicationMenuViewModel item in MenuItems.Where(x => !x.Equals(selected)))
            {
                item.IsSelected.Value = false;
            }
            if (selected == null)
                return;
            if (selected.MenuType == MenuItemType.Server)
                selected.IsExpanded.Value = !selected.IsExpanded.Value;
            selected.IsSelected.Value = true;
        }

        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ListView itemListView;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout Footer;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::ElvaTo.CustomControls.ThemedIcon ThemedLogo;

        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MenuContentPage));
            ThemedLogo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ElvaTo.CustomControls.ThemedIcon>(this, "ThemedLogo");
            itemListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "itemListView");
            Footer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Footer");
        }
        #region ItemSelected handling
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ApplicationMenuViewModel thisItem = e.Item as ApplicationMenuViewModel;
                if (thisItem == null)
                    return;

                SelectMenu(thisItem);

                switch (thisItem.MenuType)
                {
                    case MenuItemType.Server:
                        PageOpenRequested?.Invoke(thisItem, ApplicationPages.Dashboard);
                        break;
                    case MenuItemType.Action:
                        thisItem.Action();
                        break;
                    case MenuItemType.MultiserverApplicationPage:
                    case MenuItemType.ApplicationPage:
                        PageOpenRequested?.Invoke(thisItem, thisItem.AppPage);
                        break;
                }

            }
            catch (Exception ex)
            {
                Messager.LogWarn("[MAINMENU]", ex, null);
            }
        }
        #endregion
    }
}
