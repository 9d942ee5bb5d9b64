/*
 * Immutable event data pairing an optional type string with a TaldaTec account, plus a readable
 * ToString.
 */
using System;
using ElvaTo.Models;

namespace ElvaTo.Core.EventArg
{
    public class PushUnsubscribeEventArgs : EventArgs
    {
        public string Type { get; }
        public TaldaTec Account { get; }
        /// <summary>
        /// Chains to the two-argument constructor, so Type stays null.
        /// </summary>
        public PushUnsubscribeEventArgs(TaldaTec account) : this(null, account)
        {
        }
        public PushUnsubscribeEventArgs(string type, TaldaTec account)
        {
            Type = type;
            Account = account;

        }
        public override string ToString()
        {
            // A null Account or Type prints as empty text instead of throwing.
            return "PushUnsubscribeEventArgs: Type=" + Type + " Account=" + Account?.Hostname;
        }
    }
}
