/*
 * Builds a tabbed settings screen whose tabs are added or removed each time it appears, depending
 * on which services Config enables. The four section pages are created once and only attached or
 * detached afterwards, so membership checks always compare the same instances. The page title
 * follows the selected tab.
 */
using System;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.CustomControls;
using Xamarin.Forms;
using ElvaTo.Resources;

namespace ElvaTo.Configuration
{
	public class AdvancedSettingsPage : RootTabbedPage
	{
		private readonly GeneralSettingsPage      _generalSettingsPage;
		private readonly GeoTagSettingsPage       _getoGeoTagSettingsPage;
		private readonly MessagingSettingsPage    _messagingSettingsPage;
		private readonly NotificationSettingsPage _notificationSettingsPage;

		public AdvancedSettingsPage()
		{
			Title = AppResources.TitleAppConfiguration;

			// The pages are constructed but not added here, so Children holds none of them until
			// OnAppearing runs.
			_generalSettingsPage      = new GeneralSettingsPage();
			_getoGeoTagSettingsPage   = new GeoTagSettingsPage();
			_messagingSettingsPage    = new MessagingSettingsPage();
			_notificationSettingsPage = new NotificationSettingsPage();
		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

			// If there is no current page or its title is empty, the configuration title is used
			// so the header is never blank.
			var title = CurrentPage?.Title;
			Title = string.IsNullOrEmpty(title) ? AppResources.TitleAppConfiguration : title;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				if (Children == null)
					return;

				EnsureVisibility(_generalSettingsPage, true);
				EnsureVisibility(_messagingSettingsPage, Config.UsesMessagingServices);
				EnsureVisibility(_getoGeoTagSettingsPage, Config.UsesLocationsServices);
				EnsureVisibility(_notificationSettingsPage, Config.UsesAlarmingServices);
			}
			catch (Exception ex)
			{
                Net.Shared.Helpers.Messager.LogWarn("[SETTINGS]", ex, null);
			}
		}

		/// <summary>
		/// Adds section only when it is absent and wanted, and removes it only when it is present
		/// and unwanted, so repeated calls leave Children unchanged.
		/// </summary>
		private void EnsureVisibility(ContentPage section, bool visible)
		{
			var contains = Children.Contains(section);

			if (!contains & visible)
			{
				Children.Add(section);
			}
			else if (contains && !visible)
			{
				Children.Remove(section);
			}

			//When there is only one tab page, don't display the tab titles
			HideTabs = Children.Count <= 1;
		}
	}
}
