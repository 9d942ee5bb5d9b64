/*
 * Event data for a received push message: a type, plus a key/value payload that is read through
 * the indexer.
 */
using System;
using System.Collections.Generic;

namespace ElvaTo.Core.EventArg
{
    public class PushMessageEventArgs : EventArgs
    {
        public string Type { get; }

        private IDictionary<string, string> _data;

        public string this[string key]
        {
            get
            {
                string value;
                // A missing key gives null instead of throwing, so callers test the result for
                // null.
                return _data.TryGetValue(key, out value) ? value : null;
            }
        }


        public PushMessageEventArgs(string  type, IDictionary<string, string> data)
        {
            this.Type = type;
            this._data = data;
        }

        public override string ToString()
        {
            return "PushMessage: Type=" + this.Type;
        }
    }
}
