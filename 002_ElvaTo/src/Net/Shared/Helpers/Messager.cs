/*
 * Sends log calls to the ILogger that the kernel's ILogManager gives for a tag, and falls back to
 * debug output when there is none. Sends user dialogs to the kernel's IDialogManager, or, when
 * none is registered, to a private default that shows alerts on the Xamarin.Forms main page. The
 * default logs each error or toast before showing it and runs every alert on the main thread. It
 * hands back a task that completes when the alert closes or fails. Dialog failures are logged as
 * warnings and never thrown: Question then answers false and ActionSheet answers the cancel text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Interfaces;
using Xamarin.Forms;

namespace Net.Shared.Helpers
{
    /// <summary>
    /// Logging through the registered ILogManager, and user dialogs through the registered
    /// IDialogManager.
    /// </summary>
    public static class Messager
    {
        /// <summary>
        /// Looked up on every call, so a manager registered later takes over at once; when the
        /// kernel gives null, the private default is used.
        /// </summary>
        private static IDialogManager Dialogs => Kernel.Get<IDialogManager>(false) ?? DefaultDialogManager.Instance;

        public static void InitializeDefaultMessager()
        {
            // Registers the default only when the kernel has no dialog manager, so a manager
            // registered earlier is kept.
            if (Kernel.Get<IDialogManager>(false) == null)
                Kernel.InitializeDependency<IDialogManager>(DefaultDialogManager.Instance);
        }

        /// <summary>
        /// The text shown for an exception: the innermost message of an aggregate, after text if any.
        /// </summary>
        public static string GetMessage(Exception exception, string text = null)
        {
            // Unwraps aggregates that hold exactly one inner exception, such as those Task.Wait
            // and Task.Result throw, so the user sees the real failure; an aggregate with several
            // inner exceptions keeps its own message.
            while (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                exception = aggregate.InnerException;
            var message = exception?.Message;
            // With text "Save failed" and message "Timeout" this gives "Save failed: Timeout"; a
            // null exception with text gives just the text, and no text gives the message, which
            // is null for a null exception.
            return string.IsNullOrEmpty(text) ? message : string.IsNullOrEmpty(message) ? text : $"{text}: {message}";
        }

        /// <summary>
        /// Null when no ILogManager is registered, which makes Write fall back to debug output.
        /// </summary>
        private static ILogger Logger(string tag) => Kernel.Get<ILogManager>(false)?.ForFeature(tag);

        /// <summary>
        /// Log tags of the app's features.
        /// </summary>
        public static class Log
        {
            public const string Alarming = "[ALARMING]";
        }

        /// <summary>
        /// Hands the feature logger to log when there is one; otherwise writes a single debug line
        /// such as "[E][MESSAGER] text: message", so nothing is lost while no log manager is
        /// registered.
        /// </summary>
        private static void Write(string level, string tag, string text, Exception ex, Action<ILogger> log)
        {
            var logger = Logger(tag);
            if (logger != null)
                log(logger);
            else
                System.Diagnostics.Debug.WriteLine($"[{level}]{tag} {GetMessage(ex, text)}");
        }

        /// <summary>
        /// Each level has a text form and an exception form; the letter is used only in the
        /// fallback debug line, and text may be null in the exception form.
        /// </summary>
        public static void LogTrace(string tag, string text) => Write("T", tag, text, null, l => l.Trace(text));
        public static void LogTrace(string tag, Exception ex, string text = null) => Write("T", tag, text, ex, l => l.Trace(text, ex));
        public static void LogDebug(string tag, string text) => Write("D", tag, text, null, l => l.Debug(text));
        public static void LogDebug(string tag, Exception ex, string text = null) => Write("D", tag, text, ex, l => l.Debug(text, ex));
        public static void LogInfo(string tag, string text) => Write("I", tag, text, null, l => l.Info(text));
        public static void LogInfo(string tag, Exception ex, string text = null) => Write("I", tag, text, ex, l => l.Info(text, ex));
        public static void LogWarn(string tag, string text) => Write("W", tag, text, null, l => l.Warn(text));
        public static void LogWarn(string tag, Exception ex, string text = null) => Write("W", tag, text, ex, l => l.Warn(text, ex));
        public static void LogError(string tag, string text) => Write("E", tag, text, null, l => l.Error(text));
        public static void LogError(string tag, Exception ex, string text = null) => Write("E", tag, text, ex, l => l.Error(text, ex));

        /// <summary>
        /// Error and Toast start the dialog and return without waiting; the async forms give a task
        /// that ends when the alert closes.
        /// </summary>
        public static void Error(Exception ex) => Dialogs.Error(ex, null);
        public static void Error(Exception ex, string message, params object[] args) => Dialogs.Error(ex, message, args);
        public static void Error(string message, params object[] args) => Dialogs.Error(message, args);
        public static Task ErrorAsync(Exception ex, string message = null, params object[] args) => Dialogs.ErrorAsync(ex, message, args);
        public static Task ErrorAsync(string message, params object[] args) => Dialogs.ErrorAsync(message, args);
        /// <summary>
        /// Shows only the GetMessage text of the exception; this call logs no error, unlike Error.
        /// </summary>
        public static void Toast(Exception ex) => Dialogs.Toast(GetMessage(ex));
        public static void Toast(string message, params object[] args) => Dialogs.Toast(message, args);
        public static Task ToastAsync(string message, params object[] args) => Dialogs.ToastAsync(message, args);
        public static Task<bool> Question(string message, params object[] args) => Dialogs.Question(message, args);
        public static Task<string> ActionSheet(string title, string cancel, string delete, params string[] options) => Dialogs.ActionSheet(title, cancel, delete, options);

        /// <summary>
        /// Dialogs shown on the current main page.
        /// </summary>
        private class DefaultDialogManager : IDialogManager
        {
            /// <summary>
            /// Shared by the Dialogs fallback and InitializeDefaultMessager, so both use one
            /// instance; it keeps no state of its own.
            /// </summary>
            public static readonly DefaultDialogManager Instance = new DefaultDialogManager();

            /// <summary>
            /// Read on each dialog, so a main page that was replaced is used; null while there is
            /// no application or page.
            /// </summary>
            private static Page Page => Application.Current?.MainPage;

            /// <summary>
            /// Formats only when arguments are given, so a message with braces but no arguments is
            /// shown as it is.
            /// </summary>
            private static string Text(string message, object[] args) => args == null || args.Length == 0 ? message : message.TryFormat(args);

            /// <summary>
            /// Posts the alert to the main thread, where Forms pages must be used, and returns a
            /// task that completes after the user closes it.
            /// </summary>
            private static Task Show(string title, string text)
            {
                var tcs = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // With no main page the alert is skipped but the task still completes, so
                        // awaiting callers are not left waiting.
                        if (Page != null)
                            await Page.DisplayAlert(title, text, Resources.GetString("ButtonOK"));
                    }
                    catch (Exception ex)
                    {
                        // A failed alert is logged rather than rethrown, because the posted async
                        // lambda has no caller to receive the exception.
                        LogWarn("[MESSAGER]", ex, text);
                    }
                    // Reached on both the success and the failure path, so the returned task
                    // always completes.
                    tcs.TrySetResult(true);
                });
                return tcs.Task;
            }

            /// <summary>
            /// Starts the async form without awaiting it, so the caller returns before the alert is
            /// shown.
            /// </summary>
            public void Error(Exception ex, string message, params object[] args) => ErrorAsync(ex, message, args);
            public void Error(string message, params object[] args) => ErrorAsync(message, args);

            public Task ErrorAsync(Exception ex, string message, params object[] args)
            {
                LogError("[MESSAGER]", ex, message);
                // Cancellations and IgnoreException are logged but never shown, so cancelling an
                // operation raises no error dialog.
                if (ex is OperationCanceledException || ex is Exceptions.IgnoreException)
                    return Task.CompletedTask;
                // For example, an exception "Timeout" with message "Load {0}" and argument "A"
                // shows "Load A: Timeout"; a null message shows only "Timeout".
                return Show(Resources.GetString("TitleError"), GetMessage(ex, message == null ? null : Text(message, args)));
            }

            public Task ErrorAsync(string message, params object[] args)
            {
                LogError("[MESSAGER]", Text(message, args));
                return Show(Resources.GetString("TitleError"), Text(message, args));
            }

            public void Toast(string message, params object[] args) => ToastAsync(message, args);

            public Task ToastAsync(string message, object[] args)
            {
                LogInfo("[MESSAGER]", Text(message, args));
                // A toast here is an untitled alert with an OK button that the user has to close.
                return Show(null, Text(message, args));
            }

            public Task<bool> Question(string message, params object[] args)
            {
                var tcs = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Yes gives true; No, a missing main page or a failed alert gives false,
                        // so callers treat all of them as a refusal.
                        tcs.TrySetResult(Page != null && await Page.DisplayAlert(null, Text(message, args), Resources.GetString("ButtonYes"), Resources.GetString("ButtonNo")));
                    }
                    catch (Exception ex)
                    {
                        LogWarn("[MESSAGER]", ex, message);
                        tcs.TrySetResult(false);
                    }
                });
                return tcs.Task;
            }

            public Task<string> ActionSheet(string title, string cancel, string delete, params string[] options)
            {
                var tcs = new TaskCompletionSource<string>();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Null options are dropped before the sheet is built; the result is the
                        // text of the chosen button, and with no main page it is the cancel text,
                        // as if the user had cancelled.
                        tcs.TrySetResult(Page == null ? cancel : await Page.DisplayActionSheet(title, cancel, delete, options?.Where(o => o != null).ToArray()));
                    }
                    catch (Exception ex)
                    {
                        LogWarn("[MESSAGER]", ex, title);
                        // A failure answers with cancel, so callers see the same value as for a
                        // dismissed sheet.
                        tcs.TrySetResult(cancel);
                    }
                });
                return tcs.Task;
            }
        }
    }
}
