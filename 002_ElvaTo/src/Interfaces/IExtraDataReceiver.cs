using System.Threading.Tasks;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// A page that handles data handed to it when it is opened, such as a notification's payload.
    /// </summary>
    public interface IExtraDataReceiver
    {
        Task HandleExtraData(string data);
    }
}
