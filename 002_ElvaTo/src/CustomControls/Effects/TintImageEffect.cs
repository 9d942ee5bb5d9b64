/*
 * A routing effect that carries a TintColor to the platform effect registered under EffectName.
 * The color comes from a hex string or a Color, or from an app hex constant when none is given.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Effects
{
	public class TintImageEffect : RoutingEffect
	{
		public static string EffectName => "SvEffects.TintImageEffect";

		public Color TintColor {get;set;}

		public TintImageEffect() : this(Color.FromHex(ElvaTo.Helpers.AppHexColors.Black01))
		{
		}

		public TintImageEffect(string hexColor) : this(Color.FromHex(hexColor)){}

		public TintImageEffect(Color color) : base(EffectName)
		{
			this.TintColor = color;

		}

	}
}
