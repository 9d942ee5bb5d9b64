/*
 * Contract that loads two sets of alarm request parameters: the default filter and the
 * notification configuration.
 */
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Interfaces
{
    public interface IAlarmConfigurationLoader
    {
        Task<AlarmRequestParameters> GetDefaultFilter();
        Task<AlarmRequestParameters> GetNotificationConfiguration();
    }
}
