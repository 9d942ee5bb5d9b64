/*
 * Declares an asynchronous client contract for a realtime alarm service, in which every call takes
 * a CancellationToken. Subscribe and UpdateSubscription return strings, and UpdateSubscription,
 * Unsubscribe and PollAlarms take a string subscription id.
 */
using System.Threading.Tasks;
using ElvaTo.WebServices.RealtimeAlarm.Models;

namespace ElvaTo.WebServices.RealtimeAlarm
{
    /// <summary>
    /// Describe the alarm web service
    /// </summary>
	public interface IRealTimeAlarmWebClient : IPingableService
    {
		Task<bool> IsSupported(System.Threading.CancellationToken token);
		Task<string> Subscribe(AlarmRequestParameters filter, System.Threading.CancellationToken token);
		Task<string> UpdateSubscription(string subscriptionId, AlarmRequestParameters filter, System.Threading.CancellationToken token);
		Task<bool> Unsubscribe(string subscriptionId, System.Threading.CancellationToken token);
		Task<AlarmPollSubscriptionResult> PollAlarms(string subscriptionId, System.Threading.CancellationToken token);
		/// <summary>
		/// Ack, Mask, Unmask, SetTakenIntoAccount and ResetTakenIntoAccount share one shape: they
		/// take an array of alarm identifiers as strings and return a bool.
		/// </summary>
		Task<bool> Ack(string[] alarms, System.Threading.CancellationToken token);
		Task<bool> Mask(string[] alarms, System.Threading.CancellationToken token);
		Task<bool> Unmask(string[] alarms, System.Threading.CancellationToken token);
		Task<bool> SetTakenIntoAccount(string[] alarms, System.Threading.CancellationToken token);
		Task<bool> ResetTakenIntoAccount(string[] alarms, System.Threading.CancellationToken token);
		/// <summary>
		/// Both configuration getters take only a token, so the caller passes nothing that selects
		/// the list.
		/// </summary>
		Task<AlarmListConfiguration> GetDefaultAlarmListConfiguration(System.Threading.CancellationToken token);
        Task<AlarmListConfiguration> GetNotificationAlarmListConfiguration(System.Threading.CancellationToken token);
	}
}
