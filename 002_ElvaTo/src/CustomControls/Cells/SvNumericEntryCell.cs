using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// Entry row for a number: a completed text is parsed, shown with StringFormat and reported by
	/// Completed; text that is no number or lies outside Minimum..Maximum is reported as null.
	/// </summary>
	public class SvNumericEntryCell : SvEntryCell
	{
		public decimal Minimum { get; set; } = decimal.MinValue;

		public decimal Maximum { get; set; } = decimal.MaxValue;

		public string StringFormat { get; set; }

		public event Action<decimal?> Completed;

		public SvNumericEntryCell()
		{
			Keyboard = Keyboard.Numeric;
		}

		protected override void OnTextCompleted(string text)
		{
			decimal? value = null;
			if (decimal.TryParse(text, out var number) && number >= Minimum && number <= Maximum)
			{
				value = number;
				Text = number.ToString(StringFormat);
			}
			base.OnTextCompleted(Text);
			Completed?.Invoke(value);
		}
	}
}
