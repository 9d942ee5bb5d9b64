/*
 * A tabbed root page that disposes its disposable tabs and lets subclasses intercept the back
 * button.
 */
using System;
using System.Linq;
using ElvaTo.Interfaces;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Tabbed counterpart of RootPage; disposing it disposes its tabs.
	/// </summary>
	public class RootTabbedPage : SvTabbedPage, IRootPage, IHandleBackButton, IDisposable
	{
		protected bool disposed;

		public virtual void Dispose()
		{
			disposed = true;
			// ToList takes a snapshot, so disposing a tab cannot change the collection while it is
			// being looped over.
			foreach (var child in Children.OfType<IDisposable>().ToList())
				child.Dispose();
		}

		public virtual bool CancelBackButton() => false;

		/// <summary>
		/// When CancelBackButton returns true, the back press is consumed and the base handling is
		/// skipped.
		/// </summary>
		protected override bool OnBackButtonPressed() => CancelBackButton() || base.OnBackButtonPressed();
	}
}
