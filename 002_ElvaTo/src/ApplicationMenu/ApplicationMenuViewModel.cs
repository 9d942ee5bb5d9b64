/*
 * Models one entry in the navigation menu. It holds observable values for the entry's title,
 * details, loading state, expansion, selection and amount text. Every constructor chains to the
 * title-only constructor, which creates those values and wires their change handlers. The entry's
 * menu type and page then decide the gradient colours, the selection colour and the icons it
 * shows. When selection or expansion changes, the change handler re-announces the derived
 * properties, and a theme change re-announces the selection colour. Dispose detaches the instance
 * from the static theme event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Models;

namespace ElvaTo.ApplicationMenu
{
    public class ApplicationMenuViewModel : NotifyProperty, IDisposable
    {
        public ApplicationPages AppPage { get; private set; }

        public ValueProperty<string> Title { get; set; }

        public ValueProperty<string> Details { get; set; }

        public ValueProperty<bool> Loading { get; set; }

        public double Indent { get; set; }

        /// <summary>
        /// Set only by the server and page constructors. GetServer and Equals compare it against
        /// account ids.
        /// </summary>
        public string ServerId;

        /// <summary>
        /// Resolves the account management service from Kernel on each call and returns the first
        /// account whose Id equals ServerId, or null when none matches.
        /// </summary>
        public TaldaTec GetServer()
        {
            return Kernel.Get<IAccountManagement>(true).Accounts.FirstOrDefault(x => x.Id == ServerId);
        }

        public ValueProperty<bool> IsExpanded { get; set; }

        public ValueProperty<bool> IsSelected { get; set; }

        public ValueProperty<string> AmountInformation { get; set; }

        /// <summary>
        /// Each constructor except the title-only one sets this. An entry built with only a title
        /// keeps the enum's default value.
        /// </summary>
        public MenuItemType MenuType;

        /// <summary>
        /// Fixed to the gradient start colour whatever the entry's state is, so only the end colour
        /// varies.
        /// </summary>
        public Color StartGradientColor
        {
            get
            { 
                return Color.FromHex(AppHexColors.Gradient14Start);
            }
        }

        public Color EndGradientColor
        {
            get
            {
                // The conditions are tried top-down and the first match wins. An expanded Category
                // gives the end colour. A selected ApplicationPage gives the start colour and an
                // unselected one gives the end colour. A selected Action or
                // MultiserverApplicationPage gives the end colour. Everything else, including
                // Server entries and unselected Action entries, falls through to the start colour.
                return Color.FromHex( MenuType == MenuItemType.Category   && IsExpanded.Value ? AppHexColors.Gradient14End   :
                                      MenuType == MenuItemType.ApplicationPage && IsSelected.Value ? AppHexColors.Gradient14Start : 
                                      MenuType == MenuItemType.ApplicationPage && !IsSelected.Value ? AppHexColors.Gradient14End :
                                      MenuType == MenuItemType.Action   && IsSelected.Value ? AppHexColors.Gradient14End :
                                      MenuType == MenuItemType.MultiserverApplicationPage   && IsSelected.Value ? AppHexColors.Gradient14End : 
                                      AppHexColors.Gradient14Start);
                                      
            }
        }

        public Color ItemSelectedColor
        {
            get
            {
                // Read fresh on every get, so a change notification is enough for bindings to pick
                // up a new theme colour.
                return Color.FromHex( IsSelected.Value ? AppHexColors.Theme30 : AppHexColors.White10);
            }
        }

        /// <summary>
        /// The delegate for Action-type entries. Only the action constructor assigns it.
        /// </summary>
        public Action Action;

        public ApplicationMenuViewModel(ApplicationPages page,
                                        string title, 
                                        Action actionToExecute)
            : this(title)
        {
            AppPage = page;
            MenuType = MenuItemType.Action;
            Action = actionToExecute;
        }

        /// <summary>
        /// Server entries always target the Dashboard page. The description goes into Details,
        /// which the chained constructor has already created.
        /// </summary>
        public ApplicationMenuViewModel(string title,
                                        string description,
                                        string serverId)
            : this(title)
        {
            AppPage = ApplicationPages.Dashboard;
            ServerId = serverId;
            Details.Value = description;
            MenuType = MenuItemType.Server;

            OnPropertyChanged(nameof(ImagePath)); // new multiserver viewmodel doesn't pass Navigation image
        }

        /// <summary>
        /// The title is the page's Description text, obtained through EnumDescriptionConverter. The
        /// menu type comes from the PageActivatorAttribute on the page's enum member.
        /// </summary>
        public ApplicationMenuViewModel(ApplicationPages page,
                                        string serverId) 
            : this(EnumDescriptionConverter.Instance.Convert(page, typeof(string), "Description", System.Globalization.CultureInfo.CurrentCulture).ToString())
        {
            ServerId = serverId;
            AppPage = page;

             PageActivatorAttribute attribs = AttributeHelper.GetEnumAttribute<PageActivatorAttribute>(typeof(ApplicationPages), AppPage);
             // MultiServerSupport on the page's attribute chooses between the multiserver and the
             // single-server page type.
             MenuType =   attribs.MultiServerSupport ? MenuItemType.MultiserverApplicationPage : MenuItemType.ApplicationPage;
             if (AppPage == ApplicationPages.AlarmingInbox) RefreshAmount();
        }

        /// <summary>
        /// Every other constructor runs this first, so all value properties exist before they
        /// assign MenuType or Details.
        /// </summary>
        public ApplicationMenuViewModel(string title)
        {
            Title = new ValueProperty<string>(title);
            Details = new ValueProperty<string>();
            Loading = new ValueProperty<bool>(false);
            IsExpanded = new ValueProperty<bool>(false);
            IsSelected = new ValueProperty<bool>(false);
            AmountInformation = new ValueProperty<string>(String.Empty);

            // Selection and expansion share one handler, because the gradient, the selection
            // colour and the image all depend on one or both of them.
            IsSelected.PropertyChanged += IsSelected_PropertyChanged;
            IsExpanded.PropertyChanged += IsSelected_PropertyChanged;

            // A static event holds a reference to this instance until Dispose removes the handler.
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        void AppHexColors_ThemeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.ItemSelectedColor));
        }

        public void RefreshAmount()
        {
        }

        /// <summary>
        /// Re-announces every property derived from IsSelected or IsExpanded so bound views re-read
        /// them.
        /// </summary>
        void IsSelected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(EndGradientColor));
            OnPropertyChanged(nameof(ItemSelectedColor));
            OnPropertyChanged(nameof(ImagePath));
        }

        public String ImagePath
        {
            get
            {
                // Only category entries show an image here: minus when expanded and plus when
                // collapsed. All other types get an empty string.
                if (MenuType == MenuItemType.Category)
                {
                    return IsExpanded.Value ?  ImageConfig.NavigationMenuMinus : ImageConfig.NavigationMenuPlus;
                }
                else {
               return "";
        }
        }
        }
        


        public Boolean MenuItemAvailable
        {   get {
            // True for categories and for the listed pages. Any other page makes the entry
            // unavailable.
            return  MenuType == MenuItemType.Category || 
                    AppPage == ApplicationPages.WatchList ||
                    AppPage == ApplicationPages.MultiServerWatchList ||
                    AppPage == ApplicationPages.Garlatia ||
                    AppPage == ApplicationPages.Messages ||
                    AppPage == ApplicationPages.Web ||
                    AppPage == ApplicationPages.WebMain ||
                    AppPage == ApplicationPages.AlarmingInbox  ||
 
                    AppPage == ApplicationPages.Configuration ||
                    AppPage == ApplicationPages.Servers ||
                    AppPage == ApplicationPages.About ;
        }  }   


        public String MenuItemImage { get {
            // Maps the entry to an image file name. WatchList and MultiServerWatchList share an
            // icon, as do Web and WebMain, and any unlisted page falls back to Watchlist.png.
            if (MenuType == MenuItemType.Category)
            {
                return "Dash.png";
            }
            else if (AppPage == ApplicationPages.WatchList)
            {
                return "Watchlist.png";
            } 
            else if (AppPage == ApplicationPages.MultiServerWatchList)
            {
                return "Watchlist.png";
            } 
            else if (AppPage == ApplicationPages.Garlatia)
            {
                return "SettingsGeotag.png";
            } 
                else if (AppPage == ApplicationPages.Messages)
            {
                return "SettingsMessages.png";
            } 
         
            else if (AppPage== ApplicationPages.Web || AppPage == ApplicationPages.WebMain)
            {
                return "WEB.png";
            } 
             
             else if (AppPage== ApplicationPages.AlarmingInbox)
            {
                return "SettingsNotifcations.png";
            } 
           
             
            else if (AppPage == ApplicationPages.Configuration)
            {
                return "SettingsGeneral.png";
            } 
             
            else if (AppPage == ApplicationPages.Servers)
            {
                return "user.png";
            } 
            
            else if (AppPage == ApplicationPages.About)
            {
                return "about.png";
            } 

            else { return "Watchlist.png"; }

            
        } 
        }


        /// <summary>
        /// Uses string.Equals on ServerId, which is ordinal and case-sensitive. ServerId must be
        /// set, which only the server and page constructors do.
        /// </summary>
        public bool Equals(string id)
        {
            return ServerId.Equals(id);
        }

        /// <summary>
        /// Removes the static theme subscription. Without it, the theme event would keep the entry
        /// alive after it leaves the menu.
        /// </summary>
        public void Dispose()
        {
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
        }
    }
}
