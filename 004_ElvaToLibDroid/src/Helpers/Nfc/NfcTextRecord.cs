/*
 * Reads an NDEF well-known record into a language code and text: a status byte comes first, then
 * the language code, then the text. Parse throws NfcServiceException; TryParse turns a failure
 * into null and IsText turns it into false.
 */
using System;
using Android.Nfc;
using System.Text;

namespace ElvaTo.Lib.Droid.Helpers.Nfc
{
    public class NfcTextRecord
    {
        public string LanguageCode { get; private set; }
        public string Text { get; private set; }

        NfcTextRecord(string languageCode, string text)
        {
            LanguageCode = languageCode;
            Text = text;
        }

        public static NfcTextRecord TryParse(NdefRecord record)
        {
            try
            {
                return Parse(record);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        // for not ours NdefRecord at NdefMessage records if Tnf is not NdefRecord.TnfWellKnown
        public static NfcTextRecord Parse(NdefRecord record)
        {
            // Thrown before the try block, so a wrong TNF surfaces as UnknownNDEF and is not
            // rewrapped as MalformedTag.
            if (record.Tnf != global::Android.Nfc.NdefRecord.TnfWellKnown)
                throw new NfcServiceException(NfcErrorCodes.UnknownNDEF);

            try
            {
                // Bit 7 of the status byte picks UTF-16 when set and UTF-8 when clear. Masking the
                // status byte with 119 gives the code length. Example: a payload of 02 'e' 'n' 'H'
                // 'i' gives UTF-8, length 2, code "en" and text "Hi".
                byte[] payload = record.GetPayload();

                //Investigate the Nfc Tag text content.
                Encoding textEncoding = ((payload[0] & 128) == 0) ? Encoding.UTF8 : Encoding.Unicode;

                // Get the Language Code
                int languageCodeLength = payload[0] & 119;

                // Get the Text, Note that it is Incorrect to decode the stream into UTF-8.
                string languageCode = Encoding.ASCII.GetString(payload, 1, languageCodeLength);
                string text = textEncoding.GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);

                return new NfcTextRecord(languageCode, text);
            }
            catch (Exception ex)
            {
                // Any decoding or range error, such as a length past the end of the payload,
                // becomes MalformedTag, with the cause kept as the inner exception.
                throw new NfcServiceException(NfcErrorCodes.MalformedTag, ex);
            }
        }

        public static bool IsText(NdefRecord record)
        {
            try
            {
                // Parses fully and throws the result away, so a caller that parses afterwards
                // decodes twice.
                Parse(record);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
