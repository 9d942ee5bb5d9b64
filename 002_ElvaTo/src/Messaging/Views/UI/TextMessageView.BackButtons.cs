/*
 * Runs the reply picked by an auto-response button. The button's CommandParameter is an async
 * delegate that yields a text or media-file reply with an id, and that reply goes to
 * Manager.AutoResponseCommand after the tapped button is highlighted. Both handlers share the
 * clicking flag, so taps are dropped while one is pending.
 */
using System;

using System.Linq;
using System.Threading.Tasks;
using Messaging.Shared.Models;
using Net.Shared.Helpers;
using SignaturePad.Forms;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI
{
    public partial class TextMessageView : ContentView, IMessagingUIView, IDisposable, IDisappearable
    {
        async void BackButton_Clicked(object sender, EventArgs e)
        {
            if (Manager == null || clicking)
            {
                return;
            }

            try
            {
                clicking = true;
                // A sender that is not a Button, or that lacks this delegate type, gives a null
                // task; awaiting it throws into the catch below.
                var myResult = await ((sender as Button)?.CommandParameter as Func<Task<(string, Guid)?>>)?.Invoke();

                answer = myResult;

                // A null or empty reply stops here without dimming any buttons, and finally still
                // clears clicking.
                if (!answer.HasValue || string.IsNullOrEmpty(answer.Value.Item1))
                    return;

                // The tapped button stays fully opaque and every other button drops to 30%
                // opacity.
                foreach (var button in AutoResponseButtonsPanel.Children.OfType<Button>())
                    button.Opacity = sender == button ? 1 : .3;

                if (Manager.AutoResponseCommand.CanExecute(answer))
                {
                    Manager.AutoResponseCommand.Execute(answer);
                }
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
            }
            finally
            {
                clicking = false;
            }
        }


        async void BackButton_Attachment_Clicked(object sender, EventArgs e)
        {
            // A non-null fileAnswer means an attachment is still being sent, so a second pick is
            // refused.
            if (Manager == null || clicking || fileAnswer != null)
            {
                return;
            }

            try
            {
                clicking = true;
                Manager.IsSelectingAttachment.Value = true;
                var myResult = await ((sender as Button)?.CommandParameter as Func<Task<(MediaFile, Guid)?>>)?.Invoke();

                SetAttachment(myResult);

                // This reads fileAnswer rather than myResult, so it depends on SetAttachment
                // having stored the result.
                if (!fileAnswer.HasValue || fileAnswer.Value.Item1 == null)
                {
                    SetAttachment(null);
                    return;
                }

                foreach (var button in AutoResponseButtonsPanel.Children.OfType<Button>())
                    button.Opacity = sender == button ? 1 : .3;

                if (Manager.AutoResponseCommand.CanExecute(fileAnswer))
                {
                    Manager.AutoResponseCommand.Execute(fileAnswer);
                }

                // Clearing the stored file lets the fileAnswer guard accept the next pick.
                SetAttachment(null);
            }
            catch (Exception ex)
            {
                if (Manager.CancelCommand.CanExecute(null))
                {
                    Manager.CancelCommand.Execute(null);
                }

                SetAttachment(null);
                Messager.Error(ex);
            }
            finally
            {
                clicking = false;
            }
        }
    }
}
