#pragma warning disable 1591

namespace ElvaTo.Droid {
	
	
	/// <summary>Aapt-generated type providing strongly-typed references to these application's resources.</summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
