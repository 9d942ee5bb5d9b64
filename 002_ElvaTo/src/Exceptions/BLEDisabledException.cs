/*
 * Exception whose parameterless constructor takes its message from the localized
 * AppResources.ExceptionBLEDisabled string, while the other constructors pass their arguments to
 * Exception.
 */
using ElvaTo.Resources;
using System;

namespace ElvaTo.Exceptions
{
    public class BLEDisabledException : Exception
    {
        public BLEDisabledException() :
            this(AppResources.ExceptionBLEDisabled)
        {
        }
        public BLEDisabledException(string message) : base(message)
        {
        }
        public BLEDisabledException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
