using System;
using ElvaTo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Base of the pages opened from the menu. A back press asks CancelBackButton first; the page
	/// is disposed when it is popped.
	/// </summary>
	public class RootPage : ContentPage, IRootPage, IHandleBackButton, IDisposable
	{
		public RootPage()
		{
			CustomPadding = false;
		}

		/// <summary>
		/// True when the page sets its own Padding; otherwise iOS pads it to the safe area.
		/// </summary>
		public bool CustomPadding
		{
			get => !iOSPage.UsingSafeArea(On<iOS>());
			set => iOSPage.SetUseSafeArea(On<iOS>(), !value);
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// True consumes the back press; the base lets it through.
		/// </summary>
		public virtual bool CancelBackButton() => false;

		protected override bool OnBackButtonPressed() => CancelBackButton() || base.OnBackButtonPressed();
	}
}
