/*
 * Lets a user pick and send a command for one named alarm variable. GetCommands works out which
 * button labels fit the alarm's event code, maintenance flag, current bit value and whether
 * commands are allowed. Command shows those labels in an action sheet and hands the chosen label
 * to SendAlarmCommand_Execute, which SendAlarmCommand also reaches. That method matches the label
 * against the resource strings and then calls either the alarm web client (acknowledge, mask,
 * unmask, maintenance) or the data web client (bit write). It reports failures through Messager
 * and returns an empty string on success or an error text otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.RealtimeAlarm;
using ElvaTo.WebServices.RealTimeData;
using Xamarin.Forms;
using AlarmSupportedEventCode = ElvaTo.WebServices.RealtimeAlarm.Models.AlarmSupportedEventCode;
using Net.Shared.Helpers;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class AlarmCommander : IDisposable
    {
        /// <summary>
        /// Every command targets only this variable, which is wrapped in a one-element array for
        /// each web call.
        /// </summary>
        private readonly string _variableName;

        /// <summary>
        /// Carries the acknowledge, mask, unmask and maintenance set/reset calls, and the
        /// constructor rejects null for it.
        /// </summary>
        private readonly IRealTimeAlarmWebClient _rtaWebClient;

        private readonly INavigation _navigation;

        /// <summary>
        /// Only Write uses it, for the two bit commands; the two-argument constructor leaves it
        /// null.
        /// </summary>
        private readonly IRealTimeDataWebClient _rtdWebClient;

        /// <summary>
        /// Bindable entry point: its parameter is cast with as, so a non-string parameter arrives
        /// as null, and the returned text is discarded.
        /// </summary>
        public Command SendAlarmCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmCommander"/> class.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="navigation"> Navigation for service</param>
        public AlarmCommander(TaldaTec account, string variableName, INavigation navigation) : this(variableName, new RealTimeAlarmWebClient(account.Authenticator, account.RegistryService), new RealTimeDataWebClient(account.Authenticator, account.RegistryService))
        {
            // Assigned after the chained constructor has built both web clients from the account's
            // authenticator and registry service.
            _navigation = navigation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmCommander"/> class.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="rtaWebClient">The rta web client.</param>
        public AlarmCommander(string variableName, IRealTimeAlarmWebClient rtaWebClient) : this(variableName, rtaWebClient, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmCommander"/> class.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="rtaWebClient">The rta web client.</param>
        public AlarmCommander(string variableName, IRealTimeAlarmWebClient rtaWebClient, IRealTimeDataWebClient realTimeDataWebClient)
        {
            // Only the alarm client is checked; the variable name and the data client may be null.
            if (rtaWebClient == null) throw new ArgumentNullException("rtaWebClient");

            _rtaWebClient = rtaWebClient;
            _variableName = variableName;
            _rtdWebClient = realTimeDataWebClient;

            // The command runs with the default cancellation token, so calls started this way
            // cannot be cancelled.
            SendAlarmCommand = new Command(async x => await SendAlarmCommand_Execute(x as string));
        }

        /// <summary>
        /// Sends the alarm command execute.
        /// </summary>
        /// <param name="selectedCommand">The selected command.</param>
        private async Task<string> SendAlarmCommand_Execute(string selectedCommand, CancellationToken token = default(CancellationToken))
        {
            // Command passes this label as the action sheet's cancel button, so choosing it counts
            // as no action and yields an empty string rather than a failure message.
            if (selectedCommand == AppResources.ButtonCancel) return "";
            //filter self because of Action sheet

            try
            {
                // Stays false for any value that matches no button label, so an unrecognised
                // choice is reported as a failed state change.
                var result = false;
                
                if (selectedCommand == AppResources.ButtonAck)
                {
                    result = await Ack(token);
                }
                else if (selectedCommand == AppResources.ButtonUnmask)
                {
                    result = await UnMask(token);
                }
                else if (selectedCommand == AppResources.ButtonMask)
                {
                    result = await Mask(token);
                }
                else if (selectedCommand == AppResources.ButtonStartMaintenance)
                {
                    result = await SetTakenIntoAccount(token);
                }
                else if (selectedCommand == AppResources.ButtonStopMaintenance)
                {
                    result = await ResetTakenIntoAccount(token);
                }
                else if (selectedCommand == AppResources.ButtonBit1)
                {
                    // Bit writes return no success flag, so they count as success once Write
                    // completes; if Write throws, a catch block below reports it instead.
                    result = true;
                    await Write(true, token);
                }
                else if (selectedCommand == AppResources.ButtonBit0)
                {
                    result = true;
                    await Write(false, token);
                }

                if (!result)
                {
                    await Messager.ToastAsync(AppResources.LabelFailedToChangeState);
                }

                // Example: if Mask returns false, the toast is shown and LabelFailedToChangeState
                // is returned; if it returns true, an empty string is returned.
                return result ? "" : AppResources.LabelFailedToChangeState;

            }
            catch (AggregateBrareTec svAggregateException)
            {
                // Only the first error model is used; when there is none, the generic no-command
                // label is shown and null is returned.
                var error = svAggregateException.ErrorModels.FirstOrDefault();

                
                // A non-empty ErrorDescription from the server wins; otherwise the
                // unknown-variable and insufficient-rights codes get their own messages, and every
                // other code falls back to the no-command label.
                Messager.Error(
                    error == null
                        ? AppResources.LabelNoCommandAvailable
                        : !string.IsNullOrEmpty(error.ErrorDescription)
                            ? error.ErrorDescription
                            : error.Code == ResultCode.E_UnknownVariable
                                ? AppResources.ExceptionUnknownVariable
                                : error.Code == ResultCode.E_InsufficientRights
                                    ? AppResources.ExceptionInsufficientRights
                                    : error.Code == ResultCode.E_AccessDenied
                                        ? AppResources.LabelNoCommandAvailable
                                        : AppResources.LabelNoCommandAvailable);
                // Returns Description, which is a different field from the ErrorDescription shown
                // above.
                return error?.Description;
            }
            catch (BrareTec svE1)
            {
                await Messager.ToastAsync(svE1.Message);
                // The caller gets the exception's Result value as text.
                return svE1.Result.ToString();
            }
            catch (Exception eventArgsException)
            {
                // Any other failure, cancellation included, is toasted and its message returned.
                await Messager.ToastAsync(eventArgsException.Message);
                return eventArgsException.Message;
            }

        }

        /// <summary>
        /// Builds the command list first and skips the action sheet when it is empty, choosing the
        /// message by commandAllowed so the user can tell a state with no commands from a denied
        /// one.
        /// </summary>
        public async Task<string> Command(bool maintenance, AlarmSupportedEventCode value, bool? bitValue, bool commandAllowed, CancellationToken token)
        {
            var commands = GetCommands(value, maintenance, bitValue, commandAllowed);
            if (commands.Length == 0)
            {
                Messager.Toast(commandAllowed ? AppResources.LabelNoCommandAvailable : AppResources.LabelNoCommandAllowed);
                return "";
            }
            // The chosen label, or the cancel label, goes straight to SendAlarmCommand_Execute
            // with the caller's token.
            var cmd = await Messager.ActionSheet(AppResources.LabelSetValue, AppResources.ButtonCancel, null, commands);
            return await SendAlarmCommand_Execute(cmd, token);
        }

        /// <summary>
        /// Gets affordable commands.
        /// </summary>
        /// <param name="eventCode">The alarm code.</param>
        /// <param name="maintenance">if set to <c>true</c> [maintenance].</param>
        /// <returns></returns>
        public string[] GetCommands(AlarmSupportedEventCode eventCode, bool maintenance, bool? bitValue, bool commandAllowed)
        {
            // Example: AlarmOn, maintenance false, bitValue true, commandAllowed true yields
            // ButtonBit0, ButtonAck, ButtonMask, in that order.
            var result = new List<string>();

            // Unavailable or not-accessible alarms get no commands at all, not even bit writes.
            if (
                eventCode == AlarmSupportedEventCode.AlarmUnavailable ||
                eventCode == AlarmSupportedEventCode.AlarmNotAccessible)
            {
                return result.ToArray();
            }

            if (commandAllowed)
            {
                // With an unknown bit value both writes are offered; otherwise only the opposite
                // value is offered, so true offers Bit0.
                if (bitValue == null)
                {
                    result.Add(AppResources.ButtonBit0);
                    result.Add(AppResources.ButtonBit1);
                }
                else
                {
                    result.Add(bitValue.Value ? AppResources.ButtonBit0 : AppResources.ButtonBit1);
                }
            }

            ///ack, no ack
            if (eventCode == AlarmSupportedEventCode.AlarmOn ||
                eventCode == AlarmSupportedEventCode.AlarmOffNotAck)
            {
                result.Add(AppResources.ButtonAck);
            }

            ///mask only if not masked
            ///unmask only if masked
            if (eventCode == AlarmSupportedEventCode.AlarmUserMasked)
            {
                result.Add(AppResources.ButtonUnmask);
            }
            else
            {
                // Mask is offered for every state that passes the early return except
                // AlarmUserMasked.
                result.Add(AppResources.ButtonMask);
            }
            

            
            ///start maintenance only if not maintenance and AlarmOnAck
            if (!maintenance && eventCode == AlarmSupportedEventCode.AlarmOnAck)
            {
                result.Add(AppResources.ButtonStartMaintenance);
            }
            // Start and stop maintenance exclude each other; for example, maintenance true with
            // AlarmOn offers neither.
            if (maintenance)
            {
                ///stop only if maintenance and AlarmOff(NotAck/Ack)
                if (eventCode == AlarmSupportedEventCode.AlarmOffAck ||
                    eventCode == AlarmSupportedEventCode.AlarmOffNotAck)
                {
                    result.Add(AppResources.ButtonStopMaintenance);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Acknowledges this instance.
        /// </summary>
        public async Task<bool> Ack(CancellationToken token) => await _rtaWebClient.Ack(new[] { _variableName }, token);

        /// <summary>
        /// Masks this instance.
        /// </summary>
        public async Task<bool> Mask(CancellationToken token) => await _rtaWebClient.Mask(new[] { _variableName }, token);

        /// <summary>
        /// Uns the mask.
        /// </summary>
        public async Task<bool> UnMask(CancellationToken token) => await _rtaWebClient.Unmask(new[] { _variableName }, token);

        /// <summary>
        /// Sets the taken into account.
        /// </summary>
        public async Task<bool> SetTakenIntoAccount(CancellationToken token) => await _rtaWebClient.SetTakenIntoAccount(new[] { _variableName }, token);

        /// <summary>
        /// Resets the taken into account.
        /// </summary>
        public async Task<bool> ResetTakenIntoAccount(CancellationToken token) => await _rtaWebClient.ResetTakenIntoAccount(new[] { _variableName }, token);

        /// <summary>
        /// Writes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="token">The token.</param>
        public async Task Write(object value, CancellationToken token) => await _rtdWebClient.WriteVariables(new[] { _variableName }, new[] { value }, token);
        #region Dispose

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            
        }

        #endregion Dispose
    }
}
