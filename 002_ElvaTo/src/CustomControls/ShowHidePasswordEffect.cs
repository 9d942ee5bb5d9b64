/*
 * A routing effect that the platform resolves to the effect registered under the id
 * "SvEffects.ShowHidePasswordEffect"; it has no settings of its own.
 */
using Xamarin.Forms;

namespace ElvaTo.CustomControls {
    public class ShowHidePasswordEffect : RoutingEffect {

        public ShowHidePasswordEffect() : base("SvEffects.ShowHidePasswordEffect") {
        }
    }
}
