/*
 * Connects IPushNotificationManager to the Firebase manager's register and unregister calls.
 */
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Push
{
    public class PushNotificationManager : IPushNotificationManager
    {
        /// <summary>
        /// Exceptions thrown synchronously by the call are caught and dropped. Errors after its
        /// await are logged inside RegisterForPushNotifications.
        /// </summary>
        public void Subscribe()
        {
            try
            {

                FirebasePushNotificationManager.RegisterForPushNotifications();
            }
            catch (System.Exception ex)
            {

            }
        }

        /// <summary>
        /// Exceptions from queuing the work are dropped here; CleanUp failures are logged by the
        /// queued work itself.
        /// </summary>
        public void Unsubscribe()
        {
            try
            {
                FirebasePushNotificationManager.UnregisterForPushNotifications();
            }
            catch (System.Exception ex)
            {

            }
        }
    }
}
