using Xamarin.Forms;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A message list cell; its user colour paints the current user's messages.
    /// </summary>
    public interface IMessageCell
    {
        Color UserColor { get; }
    }
}
