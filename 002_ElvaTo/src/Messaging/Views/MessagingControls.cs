using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views
{
    /// <summary>
    /// The message entry; Command runs when the user completes the text (the keyboard's send key).
    /// </summary>
    public class MessagingEntry : Entry
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MessagingEntry));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public MessagingEntry()
        {
            Completed += (s, e) =>
            {
                if (Command?.CanExecute(null) == true)
                    Command.Execute(null);
            };
        }
    }

    /// <summary>
    /// The slider of numeric replies.
    /// </summary>
    public class SvSlider : Slider
    {
    }
}
