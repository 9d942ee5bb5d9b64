using ElvaTo.Helpers;

namespace ElvaTo.Lib.Droid.Helpers.Nfc
{
    /// <summary>
    /// Each code maps through ResourceKey to a localized message, so a new member needs a matching
    /// resource entry.
    /// </summary>
    public enum NfcErrorCodes
    {
        [Description(ResourceKey = "ExceptionNfcUnknownTag")]
        UnknownTag,      // Tag couldn't be recognized.

        [Description(ResourceKey = "ExceptionNfcNotSupportedTag")]
        NotSupportedTag, // Tag technology is not supported by the phone.

        [Description(ResourceKey = "ExceptionNfcNotWritableTag")]
        NotWritableTag,  // Tag is not ndef and can't be written.

        [Description(ResourceKey = "ExceptionNfcReadOnlyTag")]
        ReadOnlyTag,     // Tag is read only and can't be written to.

        [Description(ResourceKey = "ExceptionNfcDisconnectedTag")]
        DisconnectedTag, // Tag connection was lost during read / write.

        [Description(ResourceKey = "ExceptionNfcUnknownNDEF")]
        UnknownNDEF,     // NDEF type is unknown.

        [Description(ResourceKey = "ExceptionNfcNotSupportedNDEF")]
        NotSupportedNDEF,// NDEF type is not supported.

        [Description(ResourceKey = "ExceptionNfcMalformedTag")]
        MalformedTag,    // Tag couldn't be parsed correctly.

        [Description(ResourceKey = "ExceptionNfcCapacityError")]
        CapacityError,   // Message can't fit on the tag.

        [Description(ResourceKey = "ExceptionNfcFormatError")]
        FormatError,     // Unable to format the tag to ndef.
    }
}
