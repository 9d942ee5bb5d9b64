/*
 * Writes a new value to one named variable through the real-time data web client and turns every
 * failure into a user message or a log entry instead of letting it escape, so a caller cannot tell
 * from the completed task whether the write succeeded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealTimeData;
using Xamarin.Forms;
using Net.Shared.Helpers;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariableCommander : IDisposable
    {
        private readonly IRealTimeDataWebClient _rtdWebClient;

        private readonly string _variableName;

        /// <summary>
        /// Builds its own data client from the account's authenticator and registry service.
        /// </summary>
        public VariableCommander(TaldaTec account, string variableName) : this(variableName, new RealTimeDataWebClient(account.Authenticator, account.RegistryService))
        {
        }

        /// <summary>
        /// Neither argument is checked for null.
        /// </summary>
        public VariableCommander(string variableName, IRealTimeDataWebClient realTimeDataWebClient)
        {
            _variableName = variableName;
            _rtdWebClient = realTimeDataWebClient;
        }

        public async Task Write(object value, CancellationToken token)
        {
            try
            {
                // The name and the value travel as parallel one-element arrays.
                await _rtdWebClient.WriteVariables(new[] { _variableName }, new[] { value }, token);
            }
            catch (AggregateBrareTec ex1)
            {
                var error = ex1.ErrorModels.FirstOrDefault();

                // Prefixes the value-not-changed label, then shows the first error's description
                // or a message picked by its code, with the no-command label as the fallback.
                Messager.Error(AppResources.LabelValueNotChanged + Environment.NewLine +
                        (error == null
                            ? AppResources.LabelNoCommandAvailable
                            : !string.IsNullOrEmpty(error.ErrorDescription)
                                ? error.ErrorDescription
                                : error.Code == ResultCode.E_UnknownVariable
                                    ? AppResources.ExceptionUnknownVariable
                                    : error.Code == ResultCode.E_InsufficientRights
                                        ? AppResources.ExceptionInsufficientRights
                                        : error.Code == ResultCode.E_AccessDenied
                                            ? AppResources.LabelNoCommandAvailable
                                            : AppResources.LabelNoCommandAvailable));
            }
            catch (TaskCanceledException tcs)
            {
                // TaskCanceledException derives from OperationCanceledException, so this clause
                // has to come first; both clauses only log a warning and show nothing to the user.
                Messager.LogWarn("[REALTIMEDATA]", "Send Command was cancelled");
            }
            catch (OperationCanceledException ocs)
            {
                Messager.LogWarn("[REALTIMEDATA]", "Send Command was cancelled");
            }
            catch (Exception ex)
            {
                // Any other failure is shown with its message only.
                Messager.Error(ex.Message);
            }

        }

        public void Dispose()
        {
        }
    }
}
