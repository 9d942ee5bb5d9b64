/*
 * Shows a contacts list through a view context that is rebuilt each time the page appears, from
 * one web client made per page, and is disposed and cleared when the page disappears.
 */
using Messaging.Shared.Interfaces;
using Messaging.Shared.ViewModels;
using Net.Shared.Helpers;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Messaging.WebClients;
using ElvaTo.Models;

namespace ElvaTo.Messaging.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactsPage : ContentPage
	{
		private readonly TaldaTec _server;
		private readonly IMessagingDataProvider _dataProvider;

		public UsersViewContext UsersViewContext { get; private set; }

        public ContactsPage(TaldaTec server)
        {
            _server = server;

            _dataProvider = new MessagingWebClient(server.Authenticator, server.RegistryService);

            // UsersViewContext is still null here; it is first assigned in OnAppearing.
            BindingContext = UsersViewContext;

            InitializeComponent();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

            UsersViewContext = new UsersViewContext(_dataProvider);

            UsersViewContext.Initialize(_server.Id, _server.Username, null).SafeRun();

            // Raised by name so bindings to UsersViewContext pick up the new instance.
            OnPropertyChanged("UsersViewContext");
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			if (UsersViewContext != null)
			{
                UsersViewContext.Dispose();
				UsersViewContext = null;

				// Drops the page's binding reference.
				BindingContext = null;
			}
		}
	}
}
