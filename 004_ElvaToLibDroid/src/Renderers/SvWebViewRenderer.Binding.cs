using ElvaTo.CustomControls;

namespace ElvaTo.Lib.Droid.Renderers {
	public partial class SvWebViewRenderer {
		/// <summary>
		/// Follows the element's content requests and loads what it already shows.
		/// </summary>
		private void Bind() {
			this.Element.ContentRequested += this.LoadFromContent;
			if (this.Element.Uri != null)
				this.Load(this.Element.Uri);
			else
				this.LoadSource();
		}

		private void Unbind(SvWebView element) {
			if (element != null)
				element.ContentRequested -= this.LoadFromContent;
		}
	}
}
