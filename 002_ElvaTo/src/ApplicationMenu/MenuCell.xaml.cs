/*
 * Menu list cell that recolours its ThemedIcon with the current Theme30 colour whenever the theme
 * changes. It listens only while the cell is on screen, subscribing in OnAppearing and
 * unsubscribing in OnDisappearing.
 */
using ElvaTo.Helpers;
using Xamarin.Forms;

namespace ElvaTo.ApplicationMenu
{
    public partial class MenuCell : ViewCell
    {
        public MenuCell()
        {
            InitializeComponent();
        }

        protected override void  OnAppearing()
        {
 	        base.OnAppearing();
            AppHexColors.ThemeChanged += AppHexColors_ThemeChanged;
        }

        void AppHexColors_ThemeChanged(object sender, System.EventArgs e)
        {
            ThemedIcon.Foreground = Color.FromHex(AppHexColors.Theme30);
        }

        protected override void OnDisappearing()
        {
	        base.OnDisappearing();
            AppHexColors.ThemeChanged -= AppHexColors_ThemeChanged;
        }
    }
}
