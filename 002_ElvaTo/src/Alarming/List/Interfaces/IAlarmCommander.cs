/*
 * Contract for commands on alarms given as strings: acknowledge, mask, unmask, and set or reset
 * taken-into-account, each answering with a bool.
 */
using System.Threading.Tasks;

namespace ElvaTo.Alarming.List.Interfaces
{
    public interface IAlarmCommander
    {
        Task<bool> Ack(params string[] alarms);
        Task<bool> Mask(params string[] alarms);
        Task<bool> UnMask(params string[] alarms);
        Task<bool> SetTakenIntoAccount(string[] alarms);
        Task<bool> ResetTakenIntoAccount(string[] alarms);
    }
}
