/*
 * Settings cell showing a right-aligned switch that is two-way bound to its On property. Tapping
 * the cell toggles On, and each change of On raises ValueChanged. Exceptions thrown by handlers go
 * to Messager.Error instead of propagating.
 */
using System;
using Net.Shared.Helpers;
using Xamarin.Forms;
using ElvaTo.Core;

namespace ElvaTo.CustomControls.Cells
{
	public class SvSwitchCell : SettingsCell
	{
		/// <summary>
		/// The propertyChanged callback runs only when the value actually differs, so setting On to
		/// its current value raises no event.
		/// </summary>
		public static readonly BindableProperty OnProperty = BindableProperty.Create(
			"On", typeof(bool), typeof(SvSwitchCell), false, BindingMode.OneWay, propertyChanged: (b, o, n) => ((SvSwitchCell)b).OnValueChanged((bool)n));

		public event Action<bool> ValueChanged;

		void OnValueChanged(bool value)
		{
			try
			{
				ValueChanged?.Invoke(value);
			}
			catch (Exception ex)
			{
				Messager.Error(ex);
			}
		}

		public bool On
		{
			get { 
				return (bool)GetValue(OnProperty);
			}
			set
			{
				SetValue(OnProperty, value);
			}
		}


		protected override View CreateView()
		{
			return Core.Misc.Bind(new Switch
			{
				AutomationId= "SvSwitch",
				HorizontalOptions = LayoutOptions.End
			},
			Switch.IsToggledProperty,
			nameof(On),
			this,
			BindingMode.TwoWay);
		}

		protected override void OnTapped()
		{
			On = !On;
		}
	}
}
