/*
 * Builds the general settings table from a theme picker and a maintenance-mode switch, plus
 * time-frame and update-period pickers for every client id except one. Picker callbacks write the
 * chosen item straight into Config. Each cell is enabled or disabled by the matching Restrictions
 * flag. The maintenance switch handler is attached only while the page is visible.
 */
using System;
using System.Linq;
using ElvaTo.Core.AppConfiguration;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Helpers;
using Xamarin.Forms;
using ElvaTo.Resources;

namespace ElvaTo.Configuration
{
	public class GeneralSettingsPage : ContentPage
	{
		/// <summary>
		/// Kept as a field so OnAppearing and OnDisappearing attach and detach the same handler,
		/// which keeps at most one subscription.
		/// </summary>
		private SvSwitchCell maintMode;

		public GeneralSettingsPage()
		{
			IconImageSource = "SettingsGeneral.png";

			// This constructor sets a title only on iOS; other platforms get just the icon.
			if (Device.RuntimePlatform == Device.iOS)
			{
				Title = AppResources.TitleGeneral;
			}

			var audit = new TableSection(AppResources.TitleAudit)
			{
				(maintMode = new SvSwitchCell
				{
					IsEnabled = Restrictions.MaintenanceModeEnabled,
					Label     = AppResources.LabelMaintenanceMode,
					On        = Config.MaintenanceMode
				})
			};

			// If the stored theme is not in AppHexColors.Colors, theme is null and the picker
			// falls back to the red colour resource.
			var theme = AppHexColors.Colors.FirstOrDefault(x => x.Equals(Config.CurrentTheme));
			var themeCell = new SvPickerCell<string>((cell, item) => { Config.CurrentTheme = item; })
			{
				Label               = AppResources.LabelThemeColor,
				ItemsSource         = AppHexColors.Colors.ToArray(),
				SelectedItem        = theme ?? AppResources.EnumColorRed,
			};

			// The handler is attached after the initializer, so setting the initial properties
			// does not fire it. Any later property change copies SelectedItem into Config and
			// refreshes the theme.
			themeCell.PropertyChanged += (sender, args) =>
			{
				Config.CurrentTheme = themeCell.SelectedItem;
				AppHexColors.UpdateTheme();
			};

			var visual = new TableSection(AppResources.TitleTheme) { themeCell };

			
			// For this client id the table holds only the theme and audit sections, and the time
			// and update-period pickers are never built.
			if (Config.ClientID == "BrareTro")
			{
				var root = new TableRoot { visual, audit };
				Content = new SvTableView
				{
					Intent       = TableIntent.Settings,
					RowHeight    = Device.RuntimePlatform == Device.iOS ? 65 : 40,
					HasUnevenRows = true,
					Root         = root
				};
            }	
			else
			{
				// The match is case-insensitive in the current culture, so a stored value
				// differing only in case still selects its list entry. If nothing matches, the
				// pickers fall back to the 6-hour and 15-minute resources.
				var selectedTimeTrend = ElvaTo.Helpers.QuickTimePicker.Times.FirstOrDefault(x =>
				string.Equals(x, Config.TrendTimePreference, StringComparison.CurrentCultureIgnoreCase));
				var selectedTimeLog = ElvaTo.Helpers.QuickTimePicker.Times.FirstOrDefault(x =>
				string.Equals(x, Config.LogTimePreference, StringComparison.CurrentCultureIgnoreCase));

				var preferencesTimes = new TableSection(AppResources.TitleTimeFrameProperties);
				preferencesTimes.Add(new SvPickerCell<string>((cell, item) => { Config.LogTimePreference = item; })
				{
					IsEnabled = Restrictions.LogTimePreferenceEnabled,
					Label = AppResources.TitleLogViewer,
					AutoNullItemLabel = true,
					ItemsSource = ElvaTo.Helpers.QuickTimePicker.Times.ToArray(),
					SelectedItem = selectedTimeLog ?? AppResources.EnumTimeFilterHours6,
				});

				preferencesTimes.Add(new SvPickerCell<string>((cell, item) => { Config.TrendTimePreference = item; })
				{
					IsEnabled = Restrictions.TrendTimePreferenceEnabled,
					Label = AppResources.LabelTrendViewer,
					AutoNullItemLabel = true,
					ItemsSource = ElvaTo.Helpers.QuickTimePicker.Times.ToArray(),
					SelectedItem = selectedTimeTrend ?? AppResources.EnumTimeFilterMinutes15,
				});

				var preferences = new TableSection(AppResources.TitleAppConfiguration);
				// Enumerable.Range(1, 10) offers the values 1 through 10 inclusive, with the
				// current Config.VarUpdatePeriod preselected.
				preferences.Add(new SvPickerCell<int>((cell, item) => { Config.VarUpdatePeriod = item; })
				{
					IsEnabled = Restrictions.VarUpdatePeriodEnabled,
					Label = AppResources.LabelVarUpdatePeriod,
					AutoNullItemLabel = true,
					ItemsSource = Enumerable.Range(1, 10),
					SelectedItem = Config.VarUpdatePeriod,
				});

				var root = new TableRoot { preferencesTimes, preferences, visual, audit };
				Content = new SvTableView
				{
					Intent       = TableIntent.Settings,
					RowHeight    = Device.RuntimePlatform == Device.iOS ? 65 : 40,
					HasUnevenRows = true,
					Root         = root
				};
			}

			
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			maintMode.ValueChanged += MaintMode_ValueChanged;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			maintMode.ValueChanged -= MaintMode_ValueChanged;
		}

		/// <summary>
		/// The change is ignored when Restrictions forbids editing or when the value already equals
		/// Config, so ResetLogLevel runs only on a real switch. Exceptions are logged as warnings
		/// rather than propagated.
		/// </summary>
		private void MaintMode_ValueChanged(bool val)
		{
			try
			{
				if (!Restrictions.MaintenanceModeEnabled)
					return;

				if (Config.MaintenanceMode == val)
					return;

				Config.MaintenanceMode = val;
				AppContext.ResetLogLevel();
			}
			catch (Exception ex)
			{
                Net.Shared.Helpers.Messager.LogWarn("[SETTINGS]", ex, null);
			}
		}
	}
}
