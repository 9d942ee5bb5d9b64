/*
 * Sends alarm commands (acknowledge, mask, unmask, and set or reset taken-into-account) for a
 * batch of alarm identifiers. It uses a real-time alarm web client built from the account's
 * authenticator and registry service, and passes the account's LifeToken with every call. Each
 * method turns an exception into a false result. Ack, Mask and UnMask first show the exception
 * message through Messager.ErrorAsync; the two taken-into-account methods fail silently.
 */
using System;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Alarming.List.Interfaces;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm;

namespace ElvaTo.Alarming.List.Dependencies
{
    public class AlarmCommander : IAlarmCommander
    {
        private readonly IRealTimeAlarmWebClient _rtaWebClient;
        private readonly TaldaTec _account;

        /// <summary>
        /// The account is dereferenced right away, so a null account throws here rather than on the
        /// first command.
        /// </summary>
        public AlarmCommander(TaldaTec account)
        {
            _rtaWebClient = new RealTimeAlarmWebClient(account.Authenticator, account.RegistryService);
            _account = account;
        }

        public async Task<bool> Ack(string[] alarms)
        {
            try
            {
                // LifeToken is read on each call, so a token later replaced on the account is
                // picked up without rebuilding this object.
                return await _rtaWebClient.Ack(alarms, _account.LifeToken);
            }
            catch (Exception ex)
            {
                await Messager.ErrorAsync(ex.Message);
                return false;
            }
        }

        public async Task<bool> Mask(string[] alarms)
        {
            try
            {
                return await _rtaWebClient.Mask(alarms, _account.LifeToken);
            }
            catch (Exception ex)
            {
                await Messager.ErrorAsync(ex.Message);
                return false;
            }
        }

        public async Task<bool> UnMask(string[] alarms)
        {
            try
            {
                return await _rtaWebClient.Unmask(alarms, _account.LifeToken);
            }
            catch (Exception ex)
            { 
                await Messager.ErrorAsync(ex.Message);
                return false;
            }
        }

        public async Task<bool> SetTakenIntoAccount(string[] alarms)
        {
            try
            {
                return await _rtaWebClient.SetTakenIntoAccount(alarms, _account.LifeToken);
            }
            catch
            {
                // No message is shown here; callers only see false and cannot tell a thrown error
                // from a server refusal.
                return false;
            }
        }

        public async Task<bool> ResetTakenIntoAccount(string[] alarms)
        {
            try
            {
                return await _rtaWebClient.ResetTakenIntoAccount(alarms, _account.LifeToken);
            }
            catch
            {
                return false;
            }
        }
    }
}
