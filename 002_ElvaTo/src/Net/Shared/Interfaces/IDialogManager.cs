/*
 * Contract for user dialogs: errors with or without an exception, blocking or async, toasts, a yes
 * or no question, and an action sheet that returns the chosen option string; messages take extra
 * arguments.
 */
using System.Threading.Tasks;

namespace Net.Shared.Interfaces
{
    public interface IDialogManager
    {
        void Error(System.Exception ex, string message, params object[] args);
        void Error(string message, params object[] args);
        Task ErrorAsync(System.Exception ex, string message, params object[] args);
        Task ErrorAsync(string message, params object[] args);
        void Toast(string message, params object[] args);
        Task ToastAsync(string message, object[] args);
        Task<bool> Question(string message, params object[] args);
        Task<string> ActionSheet(string title, string cancel, string delete, params string[] options);
    }
}
