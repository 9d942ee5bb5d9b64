/*
 * Contract for the inbox's notification subscription: subscribe, optionally forced, poll one
 * server's subscription, drop an account, and dispose.
 */
using ElvaTo.Models;
using System;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Inbox.Interfaces
{
    public interface IAlarmingInboxProvider : IDisposable
    {
        Task<bool> SubscribeToNotifications(bool forceSbuscription);
        Task<bool> Poll(string serverId, string subscriptionId);
        Task<bool> RemoveFromSubscriptions(TaldaTec account);
    }
}
