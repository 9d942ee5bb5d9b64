/*
 * Drives NFC tag reading and writing for an Android activity. The owning activity creates one
 * instance, calls OnResume and OnPause from its own lifecycle to switch foreground dispatch on and
 * off, and passes each incoming intent to ProcessIntent. ProcessIntent pulls text records out of
 * the NDEF messages. When location services are configured, it hands them to ProcessTag, which
 * first offers them to the zone environment and then to account registration. The writing path
 * builds a text record with GetTagAsNdef and stores it through RawWriteTag, after checking the
 * tag's technologies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Net.Shared.Helpers;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Lib.Droid.Helpers.Nfc;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;


namespace ElvaTo.Lib.Droid.Dependencies
{
    public class NfcService : Java.Lang.Object
    {
        public const string TAG = "NfcService";

        /// <summary>
        /// Holds the exception caught during construction, and stays null when setup succeeded.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Tracks whether foreground dispatch is on, so OnResume enables it only once; construction
        /// failures also force it to false.
        /// </summary>
        public bool Enabled { get; set; }

        public static bool IsWorking
        {
            get
            {
                // True only when a default adapter exists, is switched on, and the app holds the
                // NFC permission.
                return (NfcAdapter.GetDefaultAdapter(Application.Context)?.IsEnabled ?? false)
                       && Application.Context.CheckSelfPermission(Android.Manifest.Permission.Nfc) == Android.Content.PM.Permission.Granted;
            }
        }

        readonly Activity mActivity;
        readonly NfcAdapter mNfcAdapter;
        readonly PendingIntent mPendingIntent;

        readonly GarlatiaEnvironment mEnvironment;
        readonly IAccountManagement mAccountManagement;

        #region Deprecated Constants

        [Obsolete]
        const char PermanentServer = '@';
        [Obsolete]
        const char TemporaryServer = '%';

        #endregion

        /// <summary>
        /// Initialize NFC Service
        /// </summary>
        /// <param name="act">Activity for foreground</param>
        public NfcService(Activity act)
        {
            try
            {
                mActivity = act;
                mNfcAdapter = NfcAdapter.GetDefaultAdapter(act);
                mEnvironment = Net.Shared.Kernel.Get<GarlatiaEnvironment>(true);
                mAccountManagement = Net.Shared.Kernel.Get<IAccountManagement>(true);
                // Without an adapter the pending intent stays null, which turns OnResume into a
                // no-op.
                if (mNfcAdapter == null)
                {
                    Android.Util.Log.Debug(TAG, "NFC is not available on this device");
                    return;
                }
                // The intent targets this same activity type with SingleTop, so a tag arriving
                // while the activity is on top goes to the existing instance instead of a new one;
                // Mutable lets the system add the tag extras.
                mPendingIntent = PendingIntent.GetActivity(act, 0,
                    new Intent(act, act.GetType()).AddFlags(ActivityFlags.SingleTop),
                    PendingIntentFlags.Mutable);
            }
            catch (Exception ex)
            {
                // A setup failure is recorded rather than thrown, which leaves the service inert.
                Enabled = false;
                Error = ex;
                Android.Util.Log.Debug(TAG, ex.Message);
            }
        }

        public void OnResume()
        {
            if (mNfcAdapter == null || mPendingIntent == null)
                return;
            // The flag keeps dispatch from being enabled twice across repeated resumes; null
            // filters and tech lists route every tag type to this activity.
            if (!Enabled)
            {
                Enabled = true;
                mNfcAdapter.EnableForegroundDispatch(mActivity, mPendingIntent, null, null);
            }
        }

        public void OnPause()
        {
            if (mNfcAdapter == null)
                return;
            // Android requires foreground dispatch to be disabled before the activity pauses, so
            // this must be called from the activity's pause handler.
            Enabled = false;
            mNfcAdapter.DisableForegroundDispatch(mActivity);
        }

        /// <summary>
        /// Solo permite leer de a un servidor a la vez
        /// </summary>
        /// <param name="data">tags datas serialized</param>
        /// <returns>Task asynchronous</returns>
        public async Task ProcessTag(IEnumerable<string> data)
        {
            try
            {
                // Zone matching comes first; only data the environment rejects falls through to
                // account registration. That step receives just the first string, or null when the
                // list is empty.
                var tagsDetected = mEnvironment.TagsDetected(data.Select(id => new NfcModel(id)));
                //1. check if valid for zones of zonas
                if (!tagsDetected)
                {
                    //2. check if correct for accountManagement
                    var registered = await mAccountManagement.TryRegisterAccount(data.FirstOrDefault());
                    if (!registered)
                        Messager.Toast(ElvaTo.Resources.AppResources.ExceptionWrongZoneNFC);
                }
            }
            catch (Exception ex) { Messager.Error(ex); }
        }

        public bool ProcessIntent(Intent intent)
        {
            // Returns false when the environment could not be resolved and for any action other
            // than the three NFC discovery actions.
            if (intent == null || mEnvironment == null)
                return false;
            if (intent.Action != NfcAdapter.ActionNdefDiscovered
                && intent.Action != NfcAdapter.ActionTagDiscovered
                && intent.Action != NfcAdapter.ActionTechDiscovered)
                return false;
            try
            {
                Messager.LogInfo("[NFC]", $"ProcessIntent: Action={intent.Action}");

                // Android 13 and later use the typed overload; both branches filter to
                // NdefMessage, and both give null when the intent carries no NDEF messages extra.
                var rawMessages = Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu ?
                    intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages,
                    Java.Lang.Class.FromType(typeof(NdefMessage)))?.OfType<NdefMessage>()
                    : intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)?.OfType<NdefMessage>();

                if (rawMessages != null)
                {
                    // Flattens the records of all messages and keeps those that parse as text
                    // records with non-empty text, trimming each one.
                    var data = rawMessages.SelectMany(msg => msg.GetRecords())
                        .Select(record => new { record, textRec = NfcTextRecord.TryParse(record) })
                        .Where(b => !string.IsNullOrEmpty(b.textRec?.Text))
                        .Select(b => b.textRec.Text.Trim()).ToList();

                    // Tags are evaluated only when location services are configured, yet the
                    // intent counts as handled either way, even when no text record was found.
                    if (AppConfiguration.Config.UsesLocationsServices)
                        ProcessTag(data.OfType<string>()).SilentRun();
                    return true;
                }
                else
                    throw new NfcServiceException(NfcErrorCodes.UnknownTag);
            }
            catch (Exception ex) { Messager.Error(ex); return false; }
        }

        #region Deprecated Methods
        [Obsolete]
        public bool TryWriteTag(Intent intent, string alias, string hostname)
        {
            // The text is always written as a permanent entry: alias "a" and hostname "b" give
            // "@a::b".
            var data = AsConfiguration(false, alias, hostname);
            if (intent.Action != NfcAdapter.ActionNdefDiscovered
                && intent.Action != NfcAdapter.ActionTagDiscovered
                && intent.Action != NfcAdapter.ActionTechDiscovered)
                return false;
            try
            {
                var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;

                if (tag == null)
                    throw new NfcServiceException(NfcErrorCodes.UnknownTag);

                // The tag must report NfcA plus either Ndef or NdefFormatable.
                if (!AreTechsSupported(tag.GetTechList()))
                {
                    throw new NfcServiceException(NfcErrorCodes.NotSupportedTag);
                }

                // Written with language "en" and no application record.
                RawWriteTag(GetTagAsNdef(data, "en", false), tag);
                Messager.Toast(ElvaTo.Resources.AppResources.LabelSharedSuccess);
                return true;
            }
            catch (Exception ex)
            {
                Messager.Error(ex);
                return false;
            }
        }

        [Obsolete]
        static bool IsConfiguration(string text)
        {
            // Needs at least two characters, a leading '@' or '%', and a "::" somewhere in the
            // text.
            if (text.Length > 1)
            {
                if (text[0] == PermanentServer || text[0] == TemporaryServer)
                    return text.Contains("::");
            }
            return false;
        }

        [Obsolete]
        static string AsConfiguration(bool temporary, string alias, string hostname)
        {
            return string.Format("{0}{1}::{2}", temporary ? TemporaryServer : PermanentServer, alias, hostname);
        }

        [Obsolete]
        static bool TryParseConfiguration(string text, out TaldaTec sm)
        {
            sm = null;
            try
            {
                if (!IsConfiguration(text))
                    return false;

                // For "%a::b" this gives temporary, alias "a" and host "b"; any parts after the
                // second are ignored.
                var isTemporary = text[0] == TemporaryServer;
                var splited = text.Substring(1).Split(new[] { "::" }, StringSplitOptions.None);
                if (splited.Length < 2)
                    return false;

                sm = new TaldaTec()
                {
                    IsTemporary = isTemporary,
                    Alias = splited[0],
                    Host = splited[1]
                };
                return true;
            }
            catch (Exception ex) { Console.WriteLine("TryParseConfiguration: " + ex.Message); return false; }
        }
        #endregion

        static bool AreTechsSupported(IEnumerable<string> techs)
        {
            bool hasNfcA = false,
                 hasNDEF = false;

            foreach (var tech in techs)
            {
                // Comparison ignores case, and both flags must be set, so a tag that offers only
                // one of the two is rejected.
                if (string.Equals(tech, "android.nfc.tech.NfcA", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasNfcA = true;
                }
                if (string.Equals(tech, "android.nfc.tech.Ndef", StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(tech, "android.nfc.tech.NdefFormatable", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasNDEF = true;
                }
            }
            return(hasNfcA && hasNDEF);
        }

        /// <summary>
        /// Opens the Ndef connection only long enough to read IsWritable; a tag without Ndef counts
        /// as not writable, and connection failures become DisconnectedTag.
        /// </summary>
        static bool IsTagWritable(Tag tag)
        {
            try
            {
                using (var ndef = Ndef.Get(tag))
                {
                    if (ndef != null)
                    {
                        ndef.Connect();
                        if (!ndef.IsWritable)
                        {
                            ndef.Close();
                            return false;
                        }
                        ndef.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new NfcServiceException(NfcErrorCodes.DisconnectedTag, ex);
            }
            return false;
        }

        public static NdefMessage GetTagAsNdef(string text, string lang, bool runapp, string packageToRun = "com.renrolin.garlatia")
        {
            ///Message structure
            //[0] command
            //[1..2] lang structure
            var payload = Encoding.UTF8.GetBytes(text);
            var ndefData = new byte[payload.Length + 3];
            // Under the NFC Text record layout this status byte means UTF-8 text with a two-byte
            // language code, which is why exactly two language bytes follow.
            ndefData[0] = 0x02; //command 2 = plaintext 
            int langlenght = lang.Length;
            // Shorter codes fall back to "en", longer ones keep only their first two characters,
            // and Convert.ToByte throws for characters above 255. For text "hi" and lang "es" the
            // payload is 0x02, 'e', 's', 'h', 'i'.
            if (langlenght < 2)
                lang = "en";
            ndefData[1] = Convert.ToByte(lang[0]);
            ndefData[2] = Convert.ToByte(lang[1]);
            Array.Copy(payload, 0, ndefData, 3, payload.Length);

            // Well-known Text type with an empty record id.
            var textNdef = new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdText.ToArray(), new byte[0], ndefData);
            // The extra Android Application Record makes Android open the given package when the
            // tag is read.
            if (runapp)
                return new NdefMessage(new[] { textNdef, NdefRecord.CreateApplicationRecord(packageToRun) });
            return new NdefMessage(new[] { textNdef });
        }

        static void RawWriteTag(NdefMessage message, Tag tag, bool writeProtect = false)
        {
            try
            {
                // Size of the whole serialized message, which is checked against the tag's
                // capacity.
                int size = message.ToByteArray().Length;
                using (var ndef = Ndef.Get(tag))
                {
                    // A tag already formatted for NDEF is written in place; read-only tags and
                    // messages larger than MaxSize are rejected before anything is written.
                    if (ndef != null)
                    {
                        ndef.Connect();
                        if (!ndef.IsWritable)
                            throw new NfcServiceException(NfcErrorCodes.ReadOnlyTag);
                        if (ndef.MaxSize < size)
                        {
                            throw new NfcServiceException(NfcErrorCodes.CapacityError, ndef.MaxSize, size);
                        }
                        ndef.WriteNdefMessage(message);
                        // Making the tag read-only cannot be undone on the tag.
                        if (writeProtect)
                            ndef.MakeReadOnly();
                        return;
                    }
                }

                // An unformatted tag is formatted and receives the message in one step; an IO
                // failure here reports FormatError instead of DisconnectedTag.
                using (var format = NdefFormatable.Get(tag))
                {
                    if (format != null)
                    {
                        try
                        {
                            format.Connect();
                            format.Format(message);
                            return;
                        }
                        catch (Java.IO.IOException ex)
                        {
                            throw new NfcServiceException(NfcErrorCodes.FormatError, ex);
                        }
                    }
                }
            }
            catch (Java.IO.IOException ex)
            {
                throw new NfcServiceException(NfcErrorCodes.DisconnectedTag, ex);
            }
            // Reached only when the tag offers neither Ndef nor NdefFormatable.
            throw new NfcServiceException(NfcErrorCodes.NotSupportedNDEF);
        }
    }
}
