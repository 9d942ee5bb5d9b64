/*
 * Defines an exception that carries an NfcErrorCodes value, with its message taken from the
 * description attached to that code. Constructors taking a code set the message through the string
 * constructors first, then set ErrorCode; the string-only constructors leave ErrorCode at its
 * default.
 */
using Net.Shared.Helpers;
using ElvaTo.Helpers;
using System;
using System.Runtime.Serialization;

namespace ElvaTo.Lib.Droid.Helpers.Nfc
{
    [Serializable]
    public class NfcServiceException : Exception
    {
        public NfcErrorCodes ErrorCode { get; set; }

        /// <summary>
        /// The code's description serves as a format template, and messageArgs go through
        /// Misc.TryFormat to build the message.
        /// </summary>
        public NfcServiceException(NfcErrorCodes code, params object[] messageArgs):this(global::Net.Shared.Helpers.Misc.TryFormat(DescriptionAttribute.GetEnumDescription(code),messageArgs))
        {
            ErrorCode = code;
        }
        /// <summary>
        /// A call with only a code resolves here rather than to the params overload.
        /// </summary>
        public NfcServiceException(NfcErrorCodes code) : this(DescriptionAttribute.GetEnumDescription(code))
        {
            ErrorCode = code;
        }
        public NfcServiceException(NfcErrorCodes code, Exception inner) : this(DescriptionAttribute.GetEnumDescription(code),inner)
        {
            ErrorCode = code;
        }

        public NfcServiceException(string message) : base(message) { }
        public NfcServiceException(string message, Exception inner) : base(message, inner) { }
        protected NfcServiceException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
