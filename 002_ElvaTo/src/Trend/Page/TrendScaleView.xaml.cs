/*
 * Holds a form where the user types a maximum and minimum for a trend's Y scale, then either
 * applies or cancels. ApplyCommand reads the two text cells and raises Applied with a fixed-mode
 * scale only when both parse and the maximum exceeds the minimum. Otherwise it does nothing.
 * Tapping the frame raises Cancelled.
 */
using System;
using ElvaTo.Helpers.Gestures;
using ElvaTo.Trend.EventArgs;
using ElvaTo.Trend.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Trend.Page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TrendScaleView : ContentView
	{
		public Net.Shared.Property.ValueProperty<string> Max { get; private set; }
		public Net.Shared.Property.ValueProperty<string> Min { get; private set; }

		public Net.Shared.Property.Command ApplyCommand { get; private set; }

		public event EventHandler<TrendSettingsChangedArgs> Applied;
		public event Action Cancelled;

		public TrendScaleView() 
		{

            this.Max = new Net.Shared.Property.ValueProperty<string>();
            this.Min = new Net.Shared.Property.ValueProperty<string>();

            this.ApplyCommand = new Net.Shared.Property.Command(() =>
            {
                double min = 0;
                double max = 0;
                    

                // Parsing uses the current culture's number format. For example, "10" and "2" give
                // max 10 and min 2, and Applied is raised.
                if (!double.TryParse(this.MaxCell.Text, out max) ||
                    !double.TryParse(this.MinCell.Text, out min))
                {
                    return;
                }

                // Equal values such as 5 and 5 are rejected too, so an applied range always has a
                // positive height.
                if (max <= min)
                    return;

                this.Applied?.Invoke(this, new TrendSettingsChangedArgs
                {
                    MaximumScale = max,
                    MinimumScale = min,
                    Mode = TrendAreaY.Modes.Fixed
                });
            });

            // The cells and the frame come from the XAML, so they exist only after this call. The
            // command's lambda touches them only when it runs later.
            this.InitializeComponent ();

			this.MinCell.TextColor = Color.FromHex(Helpers.AppHexColors.Black01);
			this.MaxCell.TextColor = Color.FromHex(Helpers.AppHexColors.Black01);


			this.TouchSupportFrameTrend.Tapped += (object sender, System.EventArgs args) => 
			{  
				this.Cancelled?.Invoke();
			};
		}
		 
	}
}
