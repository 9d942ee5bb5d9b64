/*
 * Modal page that shows one image file: the source is set at construction and on every appearance,
 * cleared on disappearance, and the back command pops the page with animation.
 */
using System;
using Xamarin.Forms.Xaml;

using Net.Shared.Property;
using ElvaTo.CustomControls;

namespace ElvaTo.Messaging.Pages
{
	public partial class PhotoPage : Xamarin.Forms.ContentPage, IDisposable
	{
        private string _imageFile;

        public Command BackCommand { get; private set; }
        
        public PhotoPage(string imageFile)
		{
            _imageFile = imageFile;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                Padding = new Xamarin.Forms.Thickness(0, 10, 0, 0);

            BackCommand = new Command(async x=>await Navigation.PopModalAsync(true));

            InitializeComponent ();
            // Only valid after InitializeComponent, which creates the image control.
            image.FileSource = _imageFile;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-applied because OnDisappearing clears the image.
            image.FileSource = _imageFile;
        }

        protected override void OnDisappearing()
        {
            image.Clear();
            base.OnDisappearing();
        }

        public void Dispose()
        {
            image?.Dispose();
        }
    }
}
