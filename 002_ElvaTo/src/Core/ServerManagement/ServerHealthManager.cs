/*
 * Turns service results and exceptions into per-feature status text on a server and raises
 * StatusChanged for each report. Success records a null status. HandleErrors sorts the exception,
 * picks a user-facing message or skips the report, and passes a null feature when the problem
 * affects the whole server. OnStatusChanged stores the status on the server and flags whether the
 * feature's accessibility changed.
 */
using System;
using System.Threading.Tasks;
using Net.Shared.Helpers;

using ElvaTo.Core.EventArg;
using ElvaTo.Exceptions;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using ElvaTo.WebClient.Const;
using ElvaTo.WebServices;
using ElvaTo.WebServices.GeoServices;
using Xamarin.Forms;

namespace ElvaTo.Core.ServerManagement
{
	public class ServerHealthManager : IServerHealthManager
    {
		public event EventHandler<ServerHealthEventArgs> StatusChanged;

        /// <summary>
        /// The feature keys are resource label names; RegistryService matches the label that
        /// RegistryService gives its FeatureStatus.
        /// </summary>
        public class Features
        {
            public static string RegistryService = "LabelRegistryService";
            public static string Tracking = "LabelTracking";
            public static string Geolocation = "LabelLocating";
            public static string Alarming = "LabelRealTimeAlarm";
            public static string Messaging = "LabelMessaging";
            public static string RealTimeData = "LabelRealTimeData";
            public static string HistoricalData = "LabelHistoricalData";
            public static string GraphicalData = "LabelGraphicalData";
        }

        /// <summary>
        /// Compares accessibility before and after storing the status, so Changed is true only on a
        /// flip, such as going from accessible with a null status to an error message. A null
        /// server counts as inaccessible both times, so its Changed is false. Handler exceptions
        /// are only logged at trace level.
        /// </summary>
        protected void OnStatusChanged(string feature, ElvaTo.Models.TaldaTec server, string status)
        {
            try
            {
                var oldAccessible = server?.IsFeatureAccessible(feature) ?? false;
                server?.SetFeatureStatus(feature, status);
                var newAccessible = server?.IsFeatureAccessible(feature) ?? false;

                StatusChanged?.Invoke(this, new ServerHealthEventArgs { Feature = feature, Server = server, Status = status, Changed = oldAccessible != newAccessible });
            }
            catch (Exception ex)
            {
                Messager.LogTrace("[STATUS]", Messager.GetMessage(ex));
            }

        }

        public void Success(string feature, ElvaTo.Models.TaldaTec server)
        {
            OnStatusChanged(feature, server, null);
        }

        public void HandleErrors(string feature, ElvaTo.Models.TaldaTec server, Exception ex)
        {
            if (ex == null) return;

            Messager.LogWarn("[STATUS]", "Server error: " + ex.Message);

            // Cancellation is never reported for a single feature; a server-wide no-servers
            // message is raised only when the server is not in the Working state.
            if (ex is System.Threading.Tasks.TaskCanceledException || ex is SvRequestCancelledException || ex is OperationCanceledException)
            {
                if (server.State != ElvaTo.Models.AuthenticationState.Working)
                {
                    OnStatusChanged(null, server, AppResources.LabelNoServersConnected);
                }
                return;
            }

            // Unwraps only the first inner exception and reports that instead of the wrapper.
            if(ex is AggregateException)
            {
                HandleErrors(feature, server, ex.InnerException);
                return;
            }

            if (ex is BrareTec svErr)
            {
                if (svErr.Result == ResultCode.E_LicenseError)
                {
                    OnStatusChanged(feature, server, feature == Features.Messaging ? AppResources.ExceptionMessagingLicense : AppResources.ExceptionBadLicenseError);
                    return;
                }

                // These codes produce no report, which leaves the feature's last status in place.
                if (svErr.Result == ResultCode.E_InvalidId ||
                    svErr.Result == ResultCode.E_MaxExceeded ||
                    svErr.Result == ResultCode.E_UnknownVariable ||
                    svErr.Result == ResultCode.E_WrongParameter ||
                    svErr.Result == ResultCode.S_Ok)
                {
                    return;
                }

                if (svErr.Result == ResultCode.E_MobilityServerNotAccessible)
                {
                    OnStatusChanged(feature, server, feature == Features.Messaging ? AppResources.ExceptionMessagingServerNotAccessible : feature == Features.Geolocation ? AppResources.ExceptionMobilityServerNotAccessible : AppResources.ExceptionSvNotAccessible);
                    return;
                }

                // A null feature makes this a server-wide report, which every Is...Update property
                // of ServerHealthEventArgs treats as its own.
                if (svErr.Result == ResultCode.E_SvNotAccessible)
                {
                    OnStatusChanged(null, server, AppResources.ExceptionSvNotAccessible);
                    return;
                }

                // An BrareTec with an unhandled code and an inner exception is judged by that
                // inner exception instead.
                if (ex.InnerException != null)
                {
                    HandleErrors(feature, server, ex.InnerException);
                    return;
                }
            }
            else if (ex is System.Net.WebException && !ConnectivityHelper.IsConnected)
            {
                // Only a web error while offline lands here. It reports connecting when Wi-Fi is
                // on, and unavailable when Wi-Fi is off or no network helper is registered.
                var networkHelper = DependencyService.Get<INetworkHelper>();
                OnStatusChanged(null, server, networkHelper != null && networkHelper.IsWiFiEnabled ? AppResources.LabelNetworkConnecting : AppResources.LabelNetworkUnavailable);
                return;
            }

			// Anything unmatched, including a BrareTec code not listed above that has no inner
			// exception, reports its own message for the feature.
			OnStatusChanged(feature, server, ex.Message);
        }
    }
}
