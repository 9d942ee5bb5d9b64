/*
 * Cell view that, when its touch frame is tapped, starts the view model's loading state and pushes
 * a BrareTroPage built with the stored server object; two handlers end that loading state, either
 * as success or with a failure message.
 */
using ElvaTo.CustomControls;
using ElvaTo.Models;
using ElvaTo.Pages.BrareTro;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.BrareTro.MainPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrareTroCell : ContentView
    {
        /// <summary>
        /// Resolved from BindingContext on every access, so replacing BindingContext redirects
        /// later calls; yields null if the context is not a BrareTroCellViewModel.
        /// </summary>
        private BrareTroCellViewModel _viewModel { get => BindingContext as BrareTroCellViewModel; }
        private TaldaTec _server { get; set; }
        public BrareTroCell(BrareTroCellViewModel viewModel, TaldaTec server)
        {
            _server = server;
            BindingContext = viewModel;
            InitializeComponent();
            // The frame is created by the XAML, so this subscription must follow
            // InitializeComponent.
            TouchSupportFrameBrareTro.Tapped += TouchSupportFrame_Tapped;
        }

        private async void TouchSupportFrame_Tapped(object sender, EventArgs e)
        {
            // Loading starts before the await, so the view model is already in its loading state
            // while the page is pushed.
            _viewModel.InitLoading();
            await Navigation.PushAsync(new BrareTroPage(_server));
        }

        private void View_LoadingFailed(object sender, string e)
        {
            _viewModel.StopLoading(false, e);
        }

        private void View_LoadingSuccess(object sender, EventArgs e)
        {
            // Success passes an empty message, while the failure handler forwards the received
            // text.
            _viewModel.StopLoading(true, "");
            
        }
    }
}
