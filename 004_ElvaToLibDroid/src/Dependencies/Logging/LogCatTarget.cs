/*
 * Sends NLog output to Android's logcat, mapping each NLog level to the matching Log method under
 * a configurable tag. The Target attribute registers it under the name "LogCat" for use in NLog
 * configuration.
 */
using Android.Util;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace ElvaTo.Lib.Droid.Dependencies.Logging
{
    [Target ( "LogCat" )]
    public sealed class LogCatTarget : TargetWithLayout
    {
        public LogCatTarget ( )
        {
            // Default tag; the Tag property can override it from NLog configuration.
            Tag = "[SV]";
        }

        public string Tag { get; set; }

        protected override void Write ( LogEventInfo logEvent )
        {
            string message = Layout.Render(logEvent);
            SendTheMessageToLogCat(Tag, message, logEvent.Level);
        }

        /// <summary>
        /// Trace maps to Verbose and Fatal to Wtf, and the other levels map to Log methods of the
        /// same name. A level matching none of these, such as Off, writes nothing.
        /// </summary>
        private void SendTheMessageToLogCat ( string tag, string message, LogLevel level )
        {
            if ( level == LogLevel.Trace )
            {
                Log.Verbose(tag, message);
                return;
            }

            if ( level == LogLevel.Debug )
            {
                Log.Debug(tag, message);
                return;
            }
            
            if ( level == LogLevel.Info )
            {
                Log.Info(tag, message);
                return;
            }

            if ( level == LogLevel.Warn )
            {
                Log.Warn(tag, message);
                return;
            }
            
            if ( level == LogLevel.Error )
            {
                Log.Error(tag, message);
                return;
            }
            
            if ( level == LogLevel.Fatal )
            {
                Log.Wtf(tag, message);
            }
        }
    }
}
