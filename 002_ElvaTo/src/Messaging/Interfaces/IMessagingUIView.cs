using System.Threading.Tasks;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Interfaces
{
    /// <summary>
    /// A reply view shown in place of the message list for a UI message.
    /// </summary>
    public interface IMessagingUIView
    {
        Task RefreshAsync();
        void UpdateChat(Chat chat);
        /// <summary>
        /// True when the view consumed the back press.
        /// </summary>
        bool CancelBackButton();
    }
}
