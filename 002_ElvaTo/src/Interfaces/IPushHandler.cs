using System.Threading.Tasks;
using ElvaTo.Core.EventArg;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Handles the push messages of one kind.
    /// </summary>
    public interface IPushHandler
    {
        Task HandleMessage(PushMessageEventArgs msg);
        Task Subscribe(PushSubscribeEventArgs e);
        Task Unsubscribe(PushUnsubscribeEventArgs e);
    }
}
