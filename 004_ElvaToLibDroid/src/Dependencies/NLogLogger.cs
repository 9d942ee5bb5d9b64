/*
 * Adapts an NLog logger to the shared ILogger interface. Every message is prefixed with "[SV]", a
 * one-letter level tag and the Feature name. Each level method takes either plain text, or an
 * exception whose message is built by Messager.GetMessage, followed by its stack trace, and passed
 * to NLog together with the exception. The Error and Fatal overloads that take only an exception
 * also append the calling member, source file and line. NLogManager creates these instances and
 * owns the NLog configuration they write through.
 */
using Net.Shared.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class NLogLogger : ILogger
    {
        /// <summary>
        /// Feature is concatenated into every message; if it is left null it adds nothing, giving
        /// prefixes such as "[SV][I]: ".
        /// </summary>
        public string Feature { get; set; }

        /// <summary>
        /// The wrapped logger is never checked for null, so passing null makes every logging call
        /// throw NullReferenceException.
        /// </summary>
        private NLog.Logger log = null;

        public NLogLogger(NLog.Logger log)
        {
            this.log = log;
        }

        public void Trace(string text, Exception exception = null)
        {
            if(exception == null)
            {
                log.Trace("[SV][T]" + Feature + ": " + text);
            }else
            {
                // With an exception, the text after the prefix is the GetMessage result, then " ||
                // ", then the stack trace. The stack trace is null for an exception that was never
                // thrown, and in that case it adds nothing.
                log.Trace(exception, "[SV][T]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        public void Debug(string text, Exception exception = null)
        {
            if (exception == null)
            {
                log.Debug("[SV][D]" + Feature + ": " + text);
            }
            else
            {
                log.Debug(exception, "[SV][D]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        public void Info(string text, Exception exception = null)
        {
            if (exception == null)
            {
                log.Info("[SV][I]" + Feature + ": " + text);
            }
            else
            {
                log.Info(exception, "[SV][I]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        public void Warn(string text, Exception exception = null)
        {
            if (exception == null)
            {
                log.Warn("[SV][W]" + Feature + ": " + text);
            }
            else
            {
                log.Warn(exception, "[SV][W]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        public void Error(string text, Exception exception = null)
        {
            if (exception == null)
            {
                log.Error("[SV][E]" + Feature + ": " + text);
            }
            else
            {
                log.Error(exception, "[SV][E]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        public void Fatal(string text, Exception exception = null)
        {
            if (exception == null)
            {
                log.Fatal("[SV][F]" + Feature + ": " + text);
            }
            else
            {
                log.Fatal(exception, "[SV][F]" + Feature + ": " + Net.Shared.Helpers.Messager.GetMessage(exception, text) + " || " + exception.StackTrace);
            }
        }

        //Exceptions with member info automatically appended
        public void Error(Exception exception, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The caller-info parameters default to the calling member, its source file path and
            // the line of the call, so a call from a method Save ends with "Member:Save" followed
            // by that file and line. Passing explicit values overrides them.
            log.Error(exception, string.Format("[SV][E]{0}: {1} || {2} || Member:{3}; File:{4}; Line:{5}", Feature, 
                Net.Shared.Helpers.Messager.GetMessage(exception), 
                exception.StackTrace, memberName, sourceFilePath, sourceLineNumber));
        }

        public void Fatal(Exception exception, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            log.Fatal(exception, string.Format("[SV][F]{0}: {1} || {2} || Member:{3}; File:{4}; Line:{5}", Feature,
                Net.Shared.Helpers.Messager.GetMessage(exception),
                exception.StackTrace, memberName, sourceFilePath, sourceLineNumber));
        }
    }
}
