/*
 * Code-behind for a messaging view: it builds auto-response buttons, sends the chosen answer
 * through Manager.AutoResponseCommand, keeps a numeric value in sync between a slider and a text
 * entry, saves a signature as a PNG file, and turns back navigation into a reply. The click
 * handlers share the clicking flag, so a click that arrives while another is still being handled
 * is ignored. The slider and entry both read and write valueToSet, where NaN means the entry is
 * empty. The changingSlider and changingText flags stop each control's update from triggering the
 * other's handler in an endless loop.
 */
using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;

using SignaturePad.Forms;

using ElvaTo.CustomControls;
using ElvaTo.Messaging.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.Interfaces;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace ElvaTo.Messaging.Views.UI;

public partial class TextMessageView : ContentView, IDisposable, IMessagingUIView, IDisappearable
{
    #region Methods

    /// <summary>
    /// Creates a button with no click handler, so the caller must attach one to the returned
    /// button. The background is bound to the Value property of ChatColor, so it follows colour
    /// changes. A disabled button is shown at 0.3 opacity.
    /// </summary>
    private Button AddButton(string buttonText, bool enabled)
    {
        var button = new Button()
        {
            FontSize = 18,
            Text = buttonText,
            TextColor = Color.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Opacity = enabled ? 1 : 0.3,
            IsEnabled = enabled,
        };
        button.SetBinding(BackgroundColorProperty, new Binding("Value", source: ChatColor));
        AutoResponseButtonsPanel.Children.Add(button);
        return button;
    }

    /// <summary>
    /// Stores the async answer function in CommandParameter, and AsyncTextButton_Clicked reads it
    /// back from there. The button is also returned, so the caller can adjust it.
    /// </summary>
    private Button AddAsyncTextAutoResponseButton(Func<Task<(string Text, Guid QueryId)?>> valueFunc, string buttonText, bool enabled)
    {
        var button = new Button()
        {
            FontSize = 18,
            Text = buttonText,
            TextColor = Color.White,
            CommandParameter = valueFunc,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Opacity = enabled ? 1 : 0.3,
            IsEnabled = enabled,
        };
        button.SetBinding(BackgroundColorProperty, new Binding("Value", source: ChatColor));
        button.Clicked += AsyncTextButton_Clicked;
        AutoResponseButtonsPanel.Children.Add(button);
        return button;
    }

    /// <summary>
    /// Same as the async variant, but takes a synchronous answer function that Button_Clicked reads
    /// from CommandParameter, and returns nothing.
    /// </summary>
    private void AddAutoResponseButton(Func<(string Text, Guid QueryId)?> valueFunc, string buttonText, bool enabled)
    {
        var button = new Button()
        {
            FontSize = 18,
            Text = buttonText,
            TextColor = Color.White,
            CommandParameter = valueFunc,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Opacity = enabled ? 1 : 0.3,
            IsEnabled = enabled,
        };
        button.SetBinding(BackgroundColorProperty, new Binding("Value", source: ChatColor));
        button.Clicked += Button_Clicked;
        AutoResponseButtonsPanel.Children.Add(button);
    }

    /// <summary>
    /// The handler is async void, so every exception is caught and reported through Messager.Error
    /// rather than escaping. The clicking flag is set before the await, so a second tap while the
    /// function is still running returns at once. An answer that is null or has empty text leaves
    /// the button opacities and the command untouched.
    /// </summary>
    private async void AsyncTextButton_Clicked(object sender, EventArgs e)
    {
        if (Manager is null || clicking)
        {
            return;
        }
        try
        {
            clicking = true;
            // If the sender is not a Button, or its parameter is another type, answer becomes null
            // and the handler stops at the next check.
            answer = (sender as Xamarin.Forms.Button)?.CommandParameter is Func<Task<(string Text, Guid QueryId)?>> valueFunc2 ? await valueFunc2() : default(( string, Guid )?);
            if (answer is null || string.IsNullOrEmpty(answer.Value.Text))
            {
                return;
            }
            // Highlights the chosen button at opacity 1 and dims all the others to 0.3, overriding
            // the opacity set from the enabled state.
            foreach (Button button in AutoResponseButtonsPanel.Children.OfType<Button>())
            {
                button.Opacity = sender == button ? 1 : 0.3;
            }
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

    /// <summary>
    /// Runs the same steps as AsyncTextButton_Clicked: it guards with clicking, awaits the stored
    /// function, checks the answer, dims the other buttons and executes the command.
    /// </summary>
    private async void AsyncFileButton_Clicked(object sender, EventArgs e)
    {
        if (Manager is null || clicking)
        {
            return;
        }
        try
        {
            clicking = true;
            answer = (sender as Xamarin.Forms.Button)?.CommandParameter is Func<Task<(string Text, Guid QueryId)?>> valueFunc2 ? await valueFunc2() : default(( string, Guid )?);
            if (answer is null || string.IsNullOrEmpty(answer.Value.Text))
            {
                return;
            }
            foreach (Button button in AutoResponseButtonsPanel.Children.OfType<Button>())
            {
                button.Opacity = sender == button ? 1 : 0.3;
            }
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

    /// <summary>
    /// Synchronous counterpart of the async handlers, using a Func that returns the answer
    /// directly.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        if (Manager is null || clicking)
        {
            return;
        }
        try
        {
            clicking = true;
            answer = (sender as Xamarin.Forms.Button)?.CommandParameter is Func<(string Text, Guid QueryId)?> valueFunc ? valueFunc() : default(( string, Guid )?);
            if (answer is null || string.IsNullOrEmpty(answer.Value.Text))
            {
                return;
            }
            foreach (Button button in AutoResponseButtonsPanel.Children.OfType<Button>())
            {
                button.Opacity = sender == button ? 1 : 0.3;
            }
            if (Manager.AutoResponseCommand.CanExecute(answer))
            {
                Manager.AutoResponseCommand.Execute(answer);
            }
        }
        catch (Exception error)
        {
            Messager.Error(error);
        }
        finally
        {
            clicking = false;
        }
    }

    /// <summary>
    /// Forces a fresh layout measurement once editing finishes, so the view can resize to its new
    /// content.
    /// </summary>
    private void Entry_OnCompleted(object sender, EventArgs e)
    {
        InvalidateMeasure();
    }

    /// <summary>
    /// Steps the value down and clamps it to minimum. With increment 2 and minimum 0, a value of 5
    /// becomes 3, and a value of 1 becomes 0 because 1 − 2 = −1 is below the floor. An empty entry
    /// (NaN) jumps straight to minimum.
    /// </summary>
    private void Decrease_OnClicked(object sender, EventArgs e)
    {
        if (double.IsNaN(valueToSet) == false && valueToSet - increment >= minimum)
        {
            valueToSet -= increment;
        }
        else
        {
            valueToSet = minimum;
        }

        RefreshSlider();
        RefreshText();
    }

    /// <summary>
    /// Mirror of Decrease: it steps up by increment, but NaN or an overshoot past maximum sets the
    /// value to maximum.
    /// </summary>
    private void Increase_OnClicked(object sender, EventArgs e)
    {
        if (double.IsNaN(valueToSet) == false && valueToSet + increment <= maximum)
        {
            valueToSet += increment;
        }
        else
        {
            valueToSet = maximum;
        }

        RefreshSlider();
        RefreshText();
    }

    /// <summary>
    /// When RefreshSlider assigns svSlider.Value, this handler fires again; changingSlider is
    /// already true then, so the echo is ignored.
    /// </summary>
    private void SvSlider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (changingSlider)
        {
            return;
        }
        try
        {
            changingSlider = true;

            valueToSet = svSlider.Value;

            RefreshText();
        }
        finally
        {
            changingSlider = false;
        }
    }

    private void ValueEntry_OnCompleted(object sender, EventArgs e)
    {
        if (changingText)
        {
            return;
        }
        try
        {
            changingText = true;

            // Parsing uses the invariant culture with NumberStyles.Float, so "2.5" gives 2.5,
            // while "2,5" fails and leaves the previous value unchanged. Blank text clears the
            // value to NaN.
            var enteredValue = (sender as InputView)?.Text;
            if (string.IsNullOrWhiteSpace(enteredValue))
            {
                valueToSet = double.NaN;
            }
            else
            {
                if (double.TryParse(enteredValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    valueToSet = value;
                }
            }

            RefreshSlider();
        }
        finally
        {
            changingText = false;
        }
    }

    private void ValueEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (changingText)
        {
            return;
        }
        try
        {
            changingText = true;

            // Same parsing as ValueEntry_OnCompleted, applied on every keystroke. The changingText
            // guard also drops the TextChanged that RefreshText's own assignment raises.
            var enteredValue = e.NewTextValue;
            if (string.IsNullOrWhiteSpace(enteredValue))
            {
                valueToSet = double.NaN;
            }
            else
            {
                if (double.TryParse(enteredValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    valueToSet = value;
                }
            }

            RefreshSlider();
        }
        finally
        {
            changingText = false;
        }
    }

    private void RefreshSlider()
    {
        // A hidden slider and a NaN value are not pushed, so clearing the entry leaves the slider
        // where it was.
        if (changingSlider || svSlider.IsVisible == false || double.IsNaN(valueToSet))
        {
            return;
        }
        try
        {
            changingSlider = true;

            svSlider.Value = valueToSet;
        }
        finally
        {
            changingSlider = false;
        }
    }

    private void RefreshText()
    {
        if (changingText)
        {
            return;
        }
        try
        {
            changingText = true;

            // NaN is shown as an empty entry. Any other value is formatted with the format field
            // and the invariant culture, which matches the parser.
            ValueEntry.Text = double.IsNaN(valueToSet) ? string.Empty : valueToSet.ToString(format, CultureInfo.InvariantCulture);
        }
        finally
        {
            changingText = false;
        }
    }

    /// <summary>
    /// Writes the signature as a PNG to a newly generated data path and wraps that path in a
    /// MediaFile marked Temporary. The using block disposes the image stream after the write.
    /// </summary>
    private async Task<MediaFile> GetSignatureImage(CancellationToken token)
    {
        var fs = Kernel.Get<IFileService>(true);
        
        var imgFile = fs.GenerateFilePath(".png", FileNature.Data);
        using (var stream = await signatureView.GetImageStreamAsync(SignatureImageFormat.Png, true, true))
        {
            await fs.WriteFileAsync(stream, null, imgFile, null, token);
        }

        return new MediaFile
        {
            Extension = ".png",
            Type = MediaTypes.Photo,
            FilePath = imgFile,
            Temporary = true
        };
    }

    public void SendCloseMessage()
    {
        try
        {
            // Sends ExtraBackValue paired with the MessageID, the same tuple shape as a button
            // answer. Unlike the click handlers it skips CanExecute, and any error is only logged,
            // never shown.
            if (String.IsNullOrEmpty(Message?.ExtraBackValue) == false)
            {
                Manager.AutoResponseCommand.Execute((Message.ExtraBackValue, Message.MessageID));
            }
        }
        catch (Exception e)
        {
            Messager.LogError("[MESSAGING]", e, null);
        }
    }

    /// <summary>
    /// Returns true only when the message has a back value, after trying to send it; otherwise it
    /// returns false and does nothing.
    /// </summary>
    public bool CancelBackButton()
    {
        if (String.IsNullOrEmpty(Message?.ExtraBackValue) == false)
        {
            SendCloseMessage();
            return true;
        }

        return false;
    }
    #endregion

}
