/*
 * Modal login form. Login checks that both fields are non-empty, turns StatusMode on and passes
 * the trimmed username and password to the caller's callback. A failed check or an exception
 * thrown by the callback turns StatusMode back off and writes its message into the caller-supplied
 * Error property. Cancel pops the modal page with animation.
 */
using System;

using Net.Shared.Helpers;
using Net.Shared.Property;

using ElvaTo.Core;
using ElvaTo.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Misc = Net.Shared.Helpers.Misc;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Accounts
{
    public partial class LoginContentPage : ContentPage
    {
        private readonly Action<string, string> _onLogin;

        public Command LoginCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public Color ButtonBackgroundColor => Color.FromHex(AppHexColors.VeryTransparentWhite);
        public Color FormBackgroundColor => Color.FromHex(AppHexColors.SemiTransparentRed);

        public string AppName => AppConfiguration.Config.ClientDisplayName;

        public ValueProperty<string> Error { get; set; }
        public ValueProperty<bool> StatusMode { get; set; }

        public LoginContentPage(string userName, Action<string, string> onLogin, ValueProperty<string> error)
        {
            _onLogin = onLogin;
            // The page is its own binding context, and the commands and properties are assigned
            // before InitializeComponent, so the XAML bindings find them already set.
            BindingContext = this;
            LoginCommand = new Command(LoginExecute);
            CancelCommand = new Command(CancelExecute);
            Error = error;
            // StatusMode starts false on each new page. Error is shared with the caller, so
            // messages the caller writes also appear here.
            StatusMode = new ValueProperty<bool>(false);

            InitializeComponent();
            UserEntry.Text = userName;
        }

        private void LoginExecute()
        {
            try
            {
                // IsNullOrEmpty lets whitespace-only input pass this check; trimming happens only
                // in the handoff below.
                if (string.IsNullOrEmpty(UserEntry.Text))
                    throw new Exception(Misc.TryFormat(ElvaTo.Resources.AppResources.ExceptionNotNull, ElvaTo.Resources.AppResources.LabelUsername));
                if (string.IsNullOrEmpty(PassEntry.Text))
                    throw new Exception(Misc.TryFormat(ElvaTo.Resources.AppResources.ExceptionNotNull, ElvaTo.Resources.AppResources.LabelPassword));
                // StatusMode is set before the callback runs and is not reset here when the
                // callback succeeds.
                StatusMode.Value = true;
                _onLogin(Misc.TrimOrNull(UserEntry.Text), Misc.TrimOrNull(PassEntry.Text));
            }
            catch (Exception ex)
            {
                StatusMode.Value = false;
                Error.Value = ex.Message;
            }
        }

        private async void CancelExecute()
        {
            await Navigation.PopModalAsync(true);
        }
    }
}
