using System;

namespace Net.Shared.Exceptions
{
    /// <summary>
    /// A failure that was already handled: it is logged but not shown to the user.
    /// </summary>
    public class IgnoreException : Exception
    {
        public IgnoreException(string message = null, Exception inner = null) : base(message, inner)
        {
        }
    }
}
