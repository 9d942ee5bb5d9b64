/*
 * Routes push notification events to handler classes registered per message type string. For each
 * call, a new handler instance is created with Activator, invoked, and disposed if it is
 * IDisposable. A message goes only to the handler for its type. Subscribe and unsubscribe first
 * notify the platform IPushNotificationManager and then every registered handler.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Interfaces;
using Xamarin.Forms;

namespace ElvaTo.Helpers
{
    public class PushManager : Singleton<PushManager>
    {
        /// <summary>
        /// Keys compare case-insensitively under the current culture, so "Alarm" and "alarm" share
        /// one entry.
        /// </summary>
        private ConcurrentDictionary<string, Type> _handlers =
            new ConcurrentDictionary<string, Type>(StringComparer.CurrentCultureIgnoreCase);

        public static class Types
        {
            public const string Alarming = "alarm";
            public const string Messaging = "messaging";
            public const string Geolocation = "geolocation";
            public const string System = "system";
        }

        /// <summary>
        /// Registering the same type string again replaces the earlier handler class.
        /// </summary>
        public void Register<T>(string type) where T : IPushHandler
        {
            _handlers[type] = typeof(T);
        }

        /// <summary>
        /// The handler class needs a public parameterless constructor. A type that does not
        /// implement IPushHandler raises NotSupportedException. Disposal runs even when the call
        /// throws.
        /// </summary>
        private async Task Using<TParam>(Type handlerType, TParam p, Func<IPushHandler, TParam, Task> fn)
        {
            IPushHandler handler = null;
            try
            {
                handler = Activator.CreateInstance(handlerType) as IPushHandler;
                if (handler == null)
                    throw new NotSupportedException(handlerType.ToString());
                await fn(handler, p);
            }
            finally
            {
                (handler as IDisposable)?.Dispose();
            }
        }

        private void Using<TParam>(Type handlerType, TParam p, Action<IPushHandler, TParam> fn)
        {
            IPushHandler handler = null;
            try
            {
                handler = Activator.CreateInstance(handlerType) as IPushHandler;
                if (handler == null)
                    throw new NotSupportedException(handlerType.ToString());
                fn(handler, p);
            }
            finally
            {
                (handler as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Types with no registered handler are ignored without error.
        /// </summary>
        public async Task OnMessage(string type, PushMessageEventArgs e)
        {
            if (_handlers.TryGetValue(type, out var handlerType))
                await Using(handlerType, e, (x, p) => x.HandleMessage(p));
        }

        /// <summary>
        /// Handlers run concurrently; the returned task finishes after all of them and faults if
        /// any one fails.
        /// </summary>
        public async Task OnSubscribe(PushSubscribeEventArgs e)
        {
            DependencyService.Get<IPushNotificationManager>()
                ?.Subscribe();
            await Task.WhenAll(_handlers.Values.Select(type => Using(type, e, (x, p) => x.Subscribe(p))));
        }

        public async Task OnUnsubscribe(PushUnsubscribeEventArgs e)
        {
            DependencyService.Get<IPushNotificationManager>()
                ?.Unsubscribe();
            await Task.WhenAll(_handlers.Values.Select(type => Using(type, e, (x, p) => x.Unsubscribe(p))));
        }

        /// <summary>
        /// Synchronous variant. It first overwrites the stored alarm notifications with null for
        /// the account id, which is null when e or its account is null. It then starts each
        /// handler's Unsubscribe without awaiting it and passes the returned task to SilentRun.
        /// </summary>
        public void OnUnsubscribeSilent(PushUnsubscribeEventArgs e)
        {
            AppConfiguration.Config.OverwriteAlarmNotifications(null, e?.Account?.Id);
            DependencyService.Get<IPushNotificationManager>()
                ?.Unsubscribe();
            foreach (var type in _handlers.Values)
                Using(type, e, (x, p) => x.Unsubscribe(p).SilentRun());
        }
    }
}
