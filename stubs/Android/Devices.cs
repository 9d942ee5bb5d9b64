// Stand-in for Mono.Android's Android.Net / Wifi / Nfc / Bluetooth / Media / Accounts (not served by NuGet): called members only.
// This machine has no Wi-Fi radio, NFC, Bluetooth, microphone or speaker: those report absent, as on a phone without them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util.Concurrent;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string s;
        Uri(string s) { this.s = s; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// A string that is not an absolute URI gives null here, while Android's Uri still parses
        /// relative strings and returns their last segment.
        /// </summary>
        public string LastPathSegment => System.Uri.TryCreate(s, UriKind.Absolute, out var u) ? u.Segments.LastOrDefault()?.TrimEnd('/') : null;
        public override string ToString() => s;
    }
    public class SSLSessionCache : Java.Lang.Object { }
    public class SSLCertificateSocketFactory : Javax.Net.Ssl.SSLSocketFactory
    {
        // A factory that checks no certificate.
        public static Javax.Net.Ssl.SSLSocketFactory GetInsecure(int handshakeTimeoutMillis, SSLSessionCache cache) => new SSLCertificateSocketFactory { Insecure = true };
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType { NotYetValid = 0, Expired = 1, IdMismatch = 2, Untrusted = 3 }
    public class SslCertificate : Java.Lang.Object
    {
        public Java.Lang.Object IssuedBy { get; }
        public DateTime ValidNotAfterDate { get; }
    }
    public class SslError : Java.Lang.Object
    {
        public string Url { get; }
        public SslCertificate Certificate { get; }
        public SslErrorType PrimaryError { get; }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode { Full = 1 }
    public class WifiInfo : Java.Lang.Object
    {
        public string SSID => "<unknown ssid>";
        public string BSSID => null;
    }
    public class ScanResult : Java.Lang.Object
    {
        public string Bssid { get; }
        public string Ssid { get; }
        public string OperatorFriendlyName { get; }
        public int ChannelWidth { get; }
        public int Frequency { get; }
        public int Level { get; }
    }
    // No Wi-Fi radio: off, no connection, no scan results.
    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public bool IsWifiEnabled => false;
        public bool IsScanAlwaysAvailable => false;
        public WifiInfo ConnectionInfo => new WifiInfo();
        public IList<ScanResult> ScanResults => new List<ScanResult>();
        public bool StartScan() => false;
        public bool SetWifiEnabled(bool enabled) => false;
        public WifiLock CreateWifiLock(WifiMode mode, string tag) => new WifiLock();
        public class WifiLock : Java.Lang.Object
        {
            int count;
            bool referenceCounted = true;
            public void SetReferenceCounted(bool value) => referenceCounted = value;
            public void Acquire() => count++;
            /// <summary>
            /// Releasing a lock that is not held is silently ignored in this stub, while Android's
            /// reference-counted WifiLock throws a RuntimeException when under-locked.
            /// </summary>
            public void Release() { if (count > 0) count = referenceCounted ? count - 1 : 0; }
        }
    }
}

namespace Android.Nfc
{
    // No NFC hardware: there is no adapter.
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED", ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED",
            ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED", ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES", ExtraTag = "android.nfc.extra.TAG";
        NfcAdapter() { }
        public static NfcAdapter GetDefaultAdapter(Context context) => null;
        public bool IsEnabled => false;
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists) { }
        public void DisableForegroundDispatch(Activity activity) { }
    }
    public class Tag : Java.Lang.Object, IParcelable
    {
        public string[] GetTechList() => new string[0];
    }
    public class NdefRecord : Java.Lang.Object
    {
        public const short TnfWellKnown = 1, TnfExternalType = 4;
        public static readonly byte[] RtdText = { (byte)'T' };
        readonly byte[] type, id, payload;
        /// <summary>
        /// The TNF, type, id and payload combination is not validated here; Android's constructor
        /// throws IllegalArgumentException for invalid combinations.
        /// </summary>
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload) { Tnf = tnf; this.type = type ?? new byte[0]; this.id = id ?? new byte[0]; this.payload = payload ?? new byte[0]; }
        public short Tnf { get; }
        public byte[] GetPayload() => payload;
        public static NdefRecord CreateApplicationRecord(string packageName) =>
            new NdefRecord(TnfExternalType, System.Text.Encoding.ASCII.GetBytes("android.com:pkg"), null, System.Text.Encoding.UTF8.GetBytes(packageName));
        // One NDEF record: header (MB, ME, SR, IL, TNF), lengths, type, id, payload.
        internal IEnumerable<byte> Encode(bool first, bool last)
        {
            bool sr = payload.Length < 256;
            yield return (byte)((first ? 0x80 : 0) | (last ? 0x40 : 0) | (sr ? 0x10 : 0) | (id.Length > 0 ? 0x08 : 0) | (byte)Tnf);
            yield return (byte)type.Length;
            foreach (var b in sr ? new[] { (byte)payload.Length } : BitConverter.GetBytes(payload.Length).Reverse()) yield return b;
            if (id.Length > 0) yield return (byte)id.Length;
            foreach (var b in type.Concat(id).Concat(payload)) yield return b;
        }
    }
    public class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly NdefRecord[] records;
        /// <summary>
        /// A null or empty record array is accepted here. Android throws IllegalArgumentException
        /// because a message needs at least one record.
        /// </summary>
        public NdefMessage(NdefRecord[] records) { this.records = records; }
        public NdefRecord[] GetRecords() => records;
        public byte[] ToByteArray() => records.SelectMany((r, i) => r.Encode(i == 0, i == records.Length - 1)).ToArray();
    }
}

namespace Android.Nfc.Tech
{
    public class Ndef : Java.Lang.Object
    {
        public static Ndef Get(Tag tag) => tag?.GetTechList().Contains("android.nfc.tech.Ndef") == true ? new Ndef() : null;
        public void Connect() => throw new Java.IO.IOException("No NFC hardware");
        public void Close() { }
        public bool IsWritable => false;
        public int MaxSize => 0;
        public void WriteNdefMessage(NdefMessage msg) => throw new Java.IO.IOException("No NFC hardware");
        public bool MakeReadOnly() => false;
    }
    public class NdefFormatable : Java.Lang.Object
    {
        public static NdefFormatable Get(Tag tag) => tag?.GetTechList().Contains("android.nfc.tech.NdefFormatable") == true ? new NdefFormatable() : null;
        public void Connect() => throw new Java.IO.IOException("No NFC hardware");
        public void Format(NdefMessage firstMessage) => throw new Java.IO.IOException("No NFC hardware");
    }
}

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        ParcelUuid() { }
        /// <summary>
        /// The UUID is parsed only to check it and is then discarded. A malformed string throws
        /// FormatException here, where Android throws IllegalArgumentException.
        /// </summary>
        public static ParcelUuid FromString(string uuid) { Guid.Parse(uuid); return new ParcelUuid(); }
    }
}

namespace Android.Bluetooth
{
    // No Bluetooth radio: the manager has no adapter.
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter => null;
        public bool IsEnabled => false;
        public LE.BluetoothLeScanner BluetoothLeScanner => null;
    }
    public class BluetoothDevice : Java.Lang.Object
    {
        public string Address { get; }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType { AllMatches = 1 }
    public enum ScanFailure { InternalError = 3 }
    public enum ScanMode { LowPower = 0, Balanced = 1 }
    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
    }
    public class ScanRecord : Java.Lang.Object
    {
        public Android.Util.SparseArray ManufacturerSpecificData { get; } = new Android.Util.SparseArray();
        public byte[] GetManufacturerSpecificData(int manufacturerId) => null;
    }
    public class ScanResult : Java.Lang.Object
    {
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
        public ScanRecord ScanRecord { get; }
    }
    // There is no scanner to hand settings and filters to.
    public class ScanSettings : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetScanMode(ScanMode mode) => this;
            public ScanSettings Build() => new ScanSettings();
        }
    }
    public class ScanFilter : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetServiceUuid(ParcelUuid uuid) => this;
            public Builder SetServiceUuid(ParcelUuid uuid, ParcelUuid mask) => this;
            public Builder SetManufacturerData(int id, byte[] data, byte[] mask) => this;
            public ScanFilter Build() => new ScanFilter();
        }
    }
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        BluetoothLeScanner() { }
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) { }
        public void StopScan(ScanCallback callback) { }
    }
}

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }
    public enum OutputFormat { ThreeGpp = 1 }
    public enum AudioEncoder { Aac = 3 }
    // No microphone here: a recorder cannot be prepared.
    public class MediaRecorder : Java.Lang.Object
    {
        public MediaRecorder() { }
        public MediaRecorder(Context context) { }
        public void SetAudioSource(AudioSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetOutputFile(string path) { }
        public void Prepare() => throw new Java.IO.IOException("No microphone on this device");
        public void Start() => throw new Java.Lang.IllegalStateException("Recorder not prepared");
        public void Stop() => throw new Java.Lang.IllegalStateException("Recorder not started");
        public void Reset() { }
        public void Release() { }
    }
    // No audio output here: a player cannot be prepared.
    public class MediaPlayer : Java.Lang.Object
    {
        public event EventHandler Completion;
        public void SetDataSource(string path) { if (!File.Exists(path)) throw new Java.IO.IOException("File not found: " + path); }
        public void Prepare() => throw new Java.IO.IOException("No audio output on this device");
        public void Start() => throw new Java.Lang.IllegalStateException("Player not prepared");
        public void Reset() { }
        public void Release() { }
    }
}

namespace Android.Accounts
{
    public class NetworkErrorException : Java.Lang.Exception { public NetworkErrorException(string m = null) : base(m) { } }
    public class AuthenticatorException : Java.Lang.Exception { public AuthenticatorException(string m = null) : base(m) { } }
    public class OperationCanceledException : Java.Lang.Exception { public OperationCanceledException(string m = null) : base(m) { } }

    public class Account : Java.Lang.Object, IParcelable
    {
        public Account(string name, string type) { Name = name; Type = type; }
        public string Name { get; }
        public string Type { get; }
        public override bool Equals(object o) => o is Account a && a.Name == Name && a.Type == Type;
        public override int GetHashCode() => (Name + "\n" + Type).GetHashCode();
        public override string ToString() => $"Account {{name={Name}, type={Type}}}";
    }
    public class AccountAuthenticatorResponse : Java.Lang.Object, IParcelable { }
    public interface IAccountManagerFuture : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Result { get; }
        Task<Java.Lang.Object> GetResultAsync(long timeout, TimeUnit unit);
    }
    public interface IAccountManagerCallback : Android.Runtime.IJavaObject { void Run(IAccountManagerFuture future); }
    public class AccountsUpdateEventArgs : EventArgs
    {
        public AccountsUpdateEventArgs(Account[] accounts) { Accounts = accounts; }
        public Account[] Accounts { get; }
    }

    // The authenticator an app made last answers token and credential requests.
    public abstract class AbstractAccountAuthenticator : Java.Lang.Object
    {
        internal static AbstractAccountAuthenticator Current;
        protected AbstractAccountAuthenticator(Context context) { Current = this; }
        public abstract Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options);
        public abstract Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Account account, Bundle options);
        public abstract Bundle EditProperties(AccountAuthenticatorResponse response, string accountType);
        public abstract Bundle GetAuthToken(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
        public abstract string GetAuthTokenLabel(string authTokenType);
        public abstract Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features);
        public abstract Bundle UpdateCredentials(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
    }

    // Accounts are kept in memory for the life of the process.
    public class AccountManager : Java.Lang.Object
    {
        public const string KeyAccountName = "authAccount", KeyAccountType = "accountType", KeyAuthtoken = "authtoken", KeyIntent = "intent",
            KeyErrorMessage = "errorMessage", KeyBooleanResult = "booleanResult";
        sealed class Entry { public readonly Dictionary<string, string> Data = new Dictionary<string, string>(), Tokens = new Dictionary<string, string>(); }
        static readonly Dictionary<Account, Entry> accounts = new Dictionary<Account, Entry>();

        public static AccountManager Get(Context context) => (AccountManager)context.GetSystemService(Context.AccountService);
        public static AccountManager FromContext(Context context) => Get(context);
        public event EventHandler<AccountsUpdateEventArgs> AccountsUpdated;

        Entry E(Account a) { lock (accounts) return a != null && accounts.TryGetValue(a, out var e) ? e : null; }
        void Changed() => AccountsUpdated?.Invoke(this, new AccountsUpdateEventArgs(GetAccountsByType(null)));

        public Account[] GetAccountsByType(string type) { lock (accounts) return accounts.Keys.Where(a => type == null || a.Type == type).ToArray(); }
        /// <summary>
        /// The password is ignored and never stored, while Android keeps it with the account.
        /// </summary>
        public bool AddAccountExplicitly(Account account, string password, Bundle userdata)
        {
            lock (accounts)
            {
                if (account == null || accounts.ContainsKey(account)) return false;
                var e = accounts[account] = new Entry();
                if (userdata != null) foreach (var p in userdata.Map) e.Data[p.Key] = p.Value?.ToString();
            }
            Changed();
            return true;
        }
        public string GetUserData(Account account, string key) { var e = E(account); lock (accounts) return e != null && e.Data.TryGetValue(key, out var v) ? v : null; }
        public void SetUserData(Account account, string key, string value) { var e = E(account); if (e != null) lock (accounts) e.Data[key] = value; }
        public string PeekAuthToken(Account account, string authTokenType) { var e = E(account); lock (accounts) return e != null && e.Tokens.TryGetValue(authTokenType, out var v) ? v : null; }
        public void SetAuthToken(Account account, string authTokenType, string authToken)
        {
            var e = E(account);
            if (e != null) lock (accounts) if (authToken == null) e.Tokens.Remove(authTokenType); else e.Tokens[authTokenType] = authToken;
        }
        public void InvalidateAuthToken(string accountType, string authToken)
        {
            lock (accounts)
                foreach (var p in accounts.Where(p => p.Key.Type == accountType))
                    foreach (var k in p.Value.Tokens.Where(t => t.Value == authToken).Select(t => t.Key).ToList()) p.Value.Tokens.Remove(k);
        }
        public IAccountManagerFuture RemoveAccount(Account account, Activity activity, IAccountManagerCallback callback, Handler handler) => Run(() =>
        {
            bool removed;
            lock (accounts) removed = account != null && accounts.Remove(account);
            if (removed) Changed();
            var b = new Bundle();
            b.PutBoolean(KeyBooleanResult, removed);
            return b;
        }, callback);
        /// <summary>
        /// The notifyAuthFailure and handler arguments are ignored. Because Run always posts the
        /// callback to the main loop, it never runs on the handler's thread as it would on Android.
        /// </summary>
        public IAccountManagerFuture GetAuthToken(Account account, string authTokenType, Bundle options, bool notifyAuthFailure, IAccountManagerCallback callback, Handler handler) => Run(() =>
        {
            var token = PeekAuthToken(account, authTokenType);
            var b = token == null ? Authenticator().GetAuthToken(new AccountAuthenticatorResponse(), account, authTokenType, options ?? new Bundle()) : new Bundle();
            if (token != null) { b.PutString(KeyAccountName, account.Name); b.PutString(KeyAccountType, account.Type); b.PutString(KeyAuthtoken, token); }
            else if (b?.GetString(KeyAuthtoken) is string t) SetAuthToken(account, authTokenType, t);
            return b;
        }, callback);
        public IAccountManagerFuture ConfirmCredentials(Account account, Bundle options, Activity activity, IAccountManagerCallback callback, Handler handler) =>
            Run(() => Authenticator().ConfirmCredentials(new AccountAuthenticatorResponse(), account, options ?? new Bundle()), callback);

        static AbstractAccountAuthenticator Authenticator() => AbstractAccountAuthenticator.Current ?? throw new AuthenticatorException("bind failure: no authenticator");

        // Runs the request off the main thread; the callback runs on the main thread.
        static IAccountManagerFuture Run(Func<Bundle> work, IAccountManagerCallback callback)
        {
            var f = new Future(Task.Run(work));
            if (callback != null) f.Task.ContinueWith(_ => Xamarin.Forms.Forms.Loop.Post(__ => callback.Run(f), null));
            return f;
        }
        sealed class Future : Java.Lang.Object, IAccountManagerFuture
        {
            public readonly Task<Bundle> Task;
            public Future(Task<Bundle> t) { Task = t; }
            /// <summary>
            /// This blocks on whichever thread calls it. Android's getResult throws
            /// IllegalStateException when called on the main thread.
            /// </summary>
            public Java.Lang.Object Result => Task.GetAwaiter().GetResult();
            public async Task<Java.Lang.Object> GetResultAsync(long timeout, TimeUnit unit)
            {
                // Only Seconds and Minutes are converted, so every other TimeUnit is read as
                // milliseconds. For example, a timeout of 2 in Hours waits only 2 ms, while
                // Android honours the unit.
                var ms = unit == TimeUnit.Seconds ? timeout * 1000 : unit == TimeUnit.Minutes ? timeout * 60000 : timeout;
                if (await System.Threading.Tasks.Task.WhenAny(Task, System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(ms))) != Task)
                    throw new OperationCanceledException("timed out");
                return await Task;
            }
        }
    }
}
