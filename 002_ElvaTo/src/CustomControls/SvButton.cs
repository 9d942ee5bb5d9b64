/*
 * Button with a corner radius of 3 and no border; the ButtonType constructor also applies a style
 * for that type.
 */
using System;
using Xamarin.Forms;

using ElvaTo.Helpers;

namespace ElvaTo.CustomControls
{
	public class SvButton :Button
	{
		public SvButton()
		{
			this.CornerRadius = 3;
			this.BorderWidth = 0;
		}

		public SvButton(ButtonType type)
		{
			this.CornerRadius = 3;
			this.BorderWidth = 0;

			switch (type)
			{
				case ButtonType.InlineLink:
					this.TextColor = Color.White;
					this.BorderColor = Color.White;
					this.BackgroundColor = Color.FromHex(AppHexColors.VeryTransparentWhite);
					break;
				default:
					// Only InlineLink is handled, so any new ButtonType value needs its own case
					// here.
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

	}
}
