using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// Row showing a date and time as text. A tap opens the date picker, then the time picker; the
	/// picked value is kept within Minimum..Maximum (and not before or after now when past or
	/// future values are not allowed) and reported by ValueChanged.
	/// </summary>
	public class SvDateTimeCell : SettingsCell
	{
		readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center };
		readonly DatePicker _date = new DatePicker { IsVisible = false };
		readonly TimePicker _time = new TimePicker { IsVisible = false };
		DateTime _value = DateTime.Now;
		string _displayFormat, _placeholder;
		bool _busy;

		protected bool HasDate = true, HasTime = true;

		public event Action<DateTime> ValueChanged;

		public SvDateTimeCell()
		{
			_label.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "Black01");
			_date.DateSelected += (s, e) =>
			{
				Pick(e.NewDate + _value.TimeOfDay);
				if (HasTime && !_busy)
					Open(_time);
			};
			_time.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(TimePicker.Time))
					Pick(_value.Date + _time.Time);
			};
		}

		public DateTime Value { get => _value; set { _value = value; Show(); } }

		public DateTime Minimum { get; set; } = DateTime.MinValue;

		public DateTime Maximum { get; set; } = DateTime.MaxValue;

		public bool AllowFutureValues { get; set; } = true;

		public bool AllowPastValues { get; set; } = true;

		public string DisplayFormat { get => _displayFormat; set { _displayFormat = value; Show(); } }

		/// <summary>
		/// Text shown while Value is unset (default).
		/// </summary>
		public string Placeholder { get => _placeholder; set { _placeholder = value; Show(); } }

		protected override View CreateView() => new Grid { Children = { _date, _time, _label } };

		protected override void OnTapped()
		{
			if (IsEnabled)
				Open(HasDate ? (View)_date : _time);
		}

		static void Open(View picker) => Device.BeginInvokeOnMainThread(() =>
		{
			picker.Unfocus();
			picker.Focus();
		});

		void Pick(DateTime value)
		{
			if (_busy)
				return;
			var now = HasTime ? DateTime.Now : DateTime.Today;
			var min = AllowPastValues || Minimum > now ? Minimum : now;
			var max = AllowFutureValues || Maximum < now ? Maximum : now;
			Value = value < min ? min : value > max ? max : value;
			ValueChanged?.Invoke(Value);
		}

		void Show()
		{
			_busy = true;
			_date.Date = _value.Date;
			_time.Time = _value.TimeOfDay;
			_busy = false;
			_label.Text = _value == default(DateTime) ? Placeholder : _value.ToString(DisplayFormat ?? (HasDate ? HasTime ? "g" : "d" : "t"));
		}
	}
}
