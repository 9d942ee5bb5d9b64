#pragma warning disable 1591

namespace ElvaTo.Lib.Droid
{
	/// <summary>Resource ids of this library, as aapt numbered them from Resources/ (aapt package -m -J).</summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("aapt", "1")]
	public partial class Resource
	{
		static Resource ()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}

		public partial class Drawable
		{
			// aapt resource value: 0x7F020000
			public const int app_notification = 2130837504;
			// aapt resource value: 0x7F020001
			public const int hide_pass = 2130837505;
			// aapt resource value: 0x7F020002
			public const int show_pass = 2130837506;
		}

		public partial class Id
		{
			// aapt resource value: 0x7F050002
			public const int DetailView = 2131034114;
			// aapt resource value: 0x7F050000
			public const int ImageView = 2131034112;
			// aapt resource value: 0x7F050001
			public const int TextView = 2131034113;
			// aapt resource value: 0x7F050003
			public const int sliding_tabs = 2131034115;
			// aapt resource value: 0x7F050004
			public const int toolbar = 2131034116;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7F030000
			public const int nativecell = 2130903040;
			// aapt resource value: 0x7F030001
			public const int tabs = 2130903041;
			// aapt resource value: 0x7F030002
			public const int toolbar = 2130903042;
		}

		public partial class Style
		{
			// aapt resource value: 0x7F040000
			public const int SvTheme = 2130968576;
		}
	}
}
#pragma warning restore 1591
