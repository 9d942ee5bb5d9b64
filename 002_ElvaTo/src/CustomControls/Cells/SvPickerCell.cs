using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// Settings row with a picker. With NullItemLabel set, a first entry so labelled stands for
	/// the default value; with AutoNullItemLabel, a selected value missing from the items is
	/// listed first.
	/// </summary>
	public abstract class SvPickerCell : SettingsCell
	{
		protected Picker Picker { get; private set; }

		string _nullItemLabel, _displayValuePath;
		bool _autoNullItemLabel;

		public string NullItemLabel { get => _nullItemLabel; set { _nullItemLabel = value; Refresh(); } }

		public bool AutoNullItemLabel { get => _autoNullItemLabel; set { _autoNullItemLabel = value; Refresh(); } }

		/// <summary>
		/// Property of the item shown as its text; the item's own text when null.
		/// </summary>
		public string DisplayValuePath { get => _displayValuePath; set { _displayValuePath = value; Refresh(); } }

		public string Placeholder { get => Picker.Title; set => Picker.Title = value; }

		protected override View CreateView() => Picker = new Picker { AutomationId = "SvPicker" };

		protected string Display(object item) =>
			(DisplayValuePath == null ? item : item?.GetType().GetProperty(DisplayValuePath)?.GetValue(item))?.ToString();

		protected abstract void Refresh();
	}

	public class SvPickerCell<T> : SvPickerCell
	{
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(T), typeof(SvPickerCell<T>), default(T), propertyChanged: (b, o, n) => ((SvPickerCell<T>)b).Refresh());

		public T SelectedItem
		{
			get { return (T)GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		IEnumerable<T> _itemsSource;

		public IEnumerable<T> ItemsSource { get => _itemsSource; set { _itemsSource = value; Refresh(); } }

		readonly Action<SvPickerCell<T>, T> _changed;
		List<T> _values = new List<T>();
		bool _busy;

		/// <summary>
		/// changed runs when the user picks an item, not when SelectedItem is set in code.
		/// </summary>
		public SvPickerCell(Action<SvPickerCell<T>, T> changed)
		{
			_changed = changed;
			Picker.SelectedIndexChanged += (s, e) =>
			{
				if (_busy || Picker.SelectedIndex < 0)
					return;
				_busy = true;
				SelectedItem = _values[Picker.SelectedIndex];
				_busy = false;
				_changed?.Invoke(this, SelectedItem);
			};
		}

		protected override void Refresh()
		{
			if (_busy || Picker == null)
				return;
			_busy = true;
			var values = (_itemsSource ?? Enumerable.Empty<T>()).ToList();
			var label = NullItemLabel ?? (AutoNullItemLabel && !values.Contains(SelectedItem) ? Display(SelectedItem) : null);
			if (label != null)
				values.Insert(0, NullItemLabel != null ? default(T) : SelectedItem);
			_values = values;
			Picker.ItemsSource = values.Select((x, i) => i == 0 && label != null ? label : Display(x)).ToList();
			Picker.SelectedIndex = values.IndexOf(SelectedItem);
			_busy = false;
		}
	}
}
