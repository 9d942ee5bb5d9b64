/*
 * Logger contract with six levels from Trace to Fatal, each taking text and an optional exception.
 * The exception-only Error and Fatal overloads default their last three parameters to the caller's
 * member name, file path and source line.
 */
using System;
using System.Runtime.CompilerServices;

namespace Net.Shared.Interfaces
{
    public interface ILogger

    {
        void Trace(string text, Exception exception = null);
        void Debug(string text, Exception exception = null);
        void Info(string text, Exception exception = null);
        void Warn(string text, Exception exception = null);
        void Error(string text, Exception exception = null);
        void Fatal(string text, Exception exception = null);

        void Error(Exception exception,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0);

        void Fatal(Exception exception,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0);
    }
}
