/*
 * Builds a four-row panel in code: title and close icon, start date and time pickers, end date and
 * time pickers, and an Apply button across all columns. The two picker pairs hold the only state,
 * and StartDateTime and EndDateTime join each pair into one DateTime and split it back. Apply
 * reports the range as it stands at click time, and the constructor seeds it with the last hour.
 */
using System;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Panel for a custom time range: Apply raises Applied with the fixed range, the close icon
	/// raises Cancelled. The panel does not hide itself.
	/// </summary>
	public class SvTimeFrameView : ContentView
	{
		/// <summary>
		/// PeriodMinutes is End minus Start, e.g. 09:00 to 10:30 gives 90; nothing orders the two,
		/// so an inverted range gives a negative value.
		/// </summary>
		public event EventHandler<TimeframeChangedArgs> Applied;
		public event Action Cancelled;

		readonly DatePicker _startDate = new DatePicker(), _endDate = new DatePicker();
		readonly TimePicker _startTime = new TimePicker(), _endTime = new TimePicker();

		public SvTimeFrameView()
		{
			var close = new DrabeLia { EmbeddedSource = "ElvaTo.Resources.CloseModal.png", HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End };
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => Cancelled?.Invoke();
			close.GestureRecognizers.Add(tap);
			var apply = new SvButton { Text = AppResources.ButtonApply, BackgroundColor = Color.Transparent };
			apply.SetDynamicResource(Button.TextColorProperty, "Theme30");
			apply.Clicked += (s, e) => Applied?.Invoke(this, new TimeframeChangedArgs
			{
				Start = StartDateTime,
				End = EndDateTime,
				PeriodMinutes = (EndDateTime - StartDateTime).TotalMinutes
			});
			var grid = new Grid { Padding = 10, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition(), new ColumnDefinition() } };
			// This Add overload takes left, right, top and bottom, so the title spans columns 0
			// and 1 of row 0 and leaves column 2 for the close icon.
			grid.Children.Add(new Label { Text = AppResources.TitleTimeframe, VerticalOptions = LayoutOptions.Center }, 0, 2, 0, 1);
			grid.Children.Add(close, 2, 0);
			grid.Children.Add(new Label { Text = AppResources.LabelBeginDate, VerticalOptions = LayoutOptions.Center }, 0, 1);
			grid.Children.Add(_startDate, 1, 1);
			grid.Children.Add(_startTime, 2, 1);
			grid.Children.Add(new Label { Text = AppResources.LabelEndDate, VerticalOptions = LayoutOptions.Center }, 0, 2);
			grid.Children.Add(_endDate, 1, 2);
			grid.Children.Add(_endTime, 2, 2);
			grid.Children.Add(apply, 0, 3, 3, 4);
			var frame = new Frame { Padding = 0, HasShadow = false, Content = grid };
			frame.SetDynamicResource(BackgroundColorProperty, "White10");
			Content = frame;
			SetTimes(DateTime.Now.AddHours(-1), DateTime.Now);
		}

		public DateTime StartDateTime
		{
			// Joins the picked day with the picked time of day.
			get => _startDate.Date + _startTime.Time;
			set { _startDate.Date = value.Date; _startTime.Time = value.TimeOfDay; }
		}

		public DateTime EndDateTime
		{
			get => _endDate.Date + _endTime.Time;
			set { _endDate.Date = value.Date; _endTime.Time = value.TimeOfDay; }
		}

		public void SetTimes(DateTime start, DateTime end)
		{
			StartDateTime = start;
			EndDateTime = end;
		}
	}
}
