using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Alarming.Const;
using ElvaTo.Alarming.Dependencies;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using Xamarin.Forms;

namespace ElvaTo.Alarming.Inbox.Dependencies
{
    /// <summary>
    /// Alarm subscription of one account whose polled alarms go to the inbox storage; the inbox is
    /// told through the "Update" message when new alarms were stored.
    /// </summary>
    public class AlarmingStorageProvider : AlarmingProvider
    {
        private readonly IAlarmingStorage _storage;

        public AlarmingStorageProvider(TaldaTec account, string subscriptionId, IAlarmingStorage storage)
            : base(account, subscriptionId)
        {
            _storage = storage;
        }

        protected override async Task HandleNewAlarms(IEnumerable<Alarm> values)
        {
            if (await _storage.Save(values.ToList()) > 0)
                MessagingCenter.Send(this, InternalMessagesInbox.Update);
        }
    }
}
