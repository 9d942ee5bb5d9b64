/*
 * Forwards image-loader log calls to the shared logger under the feature tag "[IMG]". When the
 * lookup returns no log manager, the logger stays null and every call does nothing.
 */
using FFImageLoading;
using FFImageLoading.Helpers;
using Net.Shared.Interfaces;
using System;

namespace ElvaTo.Core
{
    public class SvMiniLogger : IMiniLogger
    {
        private readonly ILogger _logger = Net.Shared.Kernel.Get<ILogManager>(false)?.ForFeature("[IMG]");

        public void Debug(string message)
        {
            _logger?.Debug(message);
        }

        public void Error(string errorMessage)
        {
            _logger?.Error(errorMessage);
        }

        public void Error(string errorMessage, Exception ex)
        {
            _logger?.Error(errorMessage, ex);
        }
    }
}
