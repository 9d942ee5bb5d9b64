/*
 * Xamarin.Forms view that binds to an alarm list view model and disposes that model, if it is
 * disposable, when the view is disposed.
 */
using System;
using ElvaTo.Alarming.List.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Alarming.List.View
{
	public partial class AlarmContentView : ContentView, IDisposable
	{
		public AlarmContentView()
		{
			InitializeComponent();
		}

		public AlarmContentView(AlarmListViewModel viewModel)
		{
			InitializeComponent();
			BindingContext = viewModel;
		}

		#region IDisposable
		public void Dispose()
		{
			(BindingContext as IDisposable)?.Dispose();
			// Setting null detaches the bindings from the disposed model.
			BindingContext = null;
		}
		#endregion
	}
}
