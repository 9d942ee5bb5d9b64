/*
 * Event data for a push subscription request, with an optional type and a flag that forces the
 * subscription.
 */
using System;

namespace ElvaTo.Core.EventArg
{
    public class PushSubscribeEventArgs : EventArgs
    {
        public string Type { get; }

        public bool ForceSubscription { get; }


        public PushSubscribeEventArgs(string  type, bool forceSubscription)
        {
            this.Type = type;
            this.ForceSubscription = forceSubscription;
        }

        /// <summary>
        /// Leaves Type null, which ToString prints as an empty value.
        /// </summary>
        public PushSubscribeEventArgs(bool forceSubscription)
        {
            this.ForceSubscription = forceSubscription;
        }

        public override string ToString()
        {
            return $"PushSubscribeEventArgs: Type={this.Type} ForceSubscription={this.ForceSubscription}";
        }
    }
}
