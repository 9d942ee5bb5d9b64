/*
 * One chat message, stored in SQLite and exchanged as JSON. Its UID key is rebuilt from the
 * server, chat and message ids whenever any of them is set. Optional XML in Extra is parsed on
 * read and handed to the Extras helpers for buttons, headers, variables and other UI data.
 * Transfer progress arrives through IProgress, is throttled into Progress, and surfaces as
 * TransferInfo. Previous is held weakly and drives the grouping flags, while Error doubles as the
 * marker for a pending download or send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLite;
using System.Xml.Linq;
using ElvaTo.WebServices.GeoServices.Models;
using Messaging.Shared.Helpers;
using Plugin.Media.Abstractions;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using Net.Shared.Helpers;
using Newtonsoft.Json;

namespace Messaging.Shared.Models
{
    public class Message : NotifyProperty, IProgress<double>, IDestroyable
    {
        public Message()
        {
            // Setting MessageID first gives a UID of the form "::guid" until ServerID and ChatID
            // are assigned.
            MessageID = Guid.NewGuid();
            IsDownloaded = false;
            IsSent = false;
            IsPlaying = new ValueProperty<bool>( false );
            IsDownloading = new ValueProperty<bool>( false );
            Progress = new ValueProperty<double>();
            // Any Progress change re-announces TransferInfo, whose text is built from Progress.
            Progress.PropertyChanged += (sender, args ) =>
            {
                PostPropertyChanged( "TransferInfo" );
            };
        }
        private String error;

        [PrimaryKey]
        public String UID { get; set; }

        private void UpdateUID()
        {
            // The key is lower-cased, so ids differing only in case share a key: ServerID "S1" and
            // ChatID "Room" give "s1:room:" followed by the guid.
            this.UID = string.Format( "{0}:{1}:{2}", this.ServerID, this.ChatID, this.MessageID ).ToLowerInvariant();
        }

        private Guid _messageID;
        public Guid MessageID
        {
            get { return _messageID; }
            set
            {
                _messageID = value;
                UpdateUID();
            }
        }

        private string _chatID;
        public string ChatID
        {
            get { return _chatID; }
            set
            {
                _chatID = value;
                UpdateUID();
            }
        }

        private string _serverID;
        public string ServerID
        {
            get { return _serverID; }
            set
            {
                _serverID = value;
                UpdateUID();
            }
        }

        public string Sender { get; set; }
        public string LocationID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceDisplayName { get; set; }

        [Ignore]
        public string CultureName { get; set; }

        [JsonIgnore]
        [Ignore]
        public string DisplaySender
        {
            get
            {
                if ( !string.IsNullOrWhiteSpace( DeviceDisplayName ) )
                {
                    return this.Sender + " (" + DeviceDisplayName + ")";
                }
                return Sender;
            }
        }

        [JsonIgnore]
        [Ignore]
        public string SenderFirstLetter
        {
            get
            {
                if ( this.Sender == null )
                    return string.Empty;

                // Get up to three upper letters or digits
                StringBuilder result = new StringBuilder();
                bool first = true;
                foreach ( var c in this.Sender )
                {
                    if ( !char.IsLetterOrDigit( c ) )
                    {
                        first = true;
                        continue;
                    }

                    // Every digit counts, not only the first of a run, so "r2d2" yields "R22".
                    if ( first || char.IsDigit( c ) )
                    {
                        result.Append( Char.ToUpper( c ) );

                        if ( result.Length == 3 )
                            return result.ToString();

                        first = false;
                    }
                }
                return result.ToString();
            }
        }

        [JsonIgnore]
        [Ignore]
        public MediaTypes MediaType { get { return Extensions.ToMediaType(this.Type); } }

        [JsonIgnore]
        [Ignore]
        public List<String> Buttons { get { return Extras.GetButtons( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public Dictionary<String, String> Headers { get { return Extras.GetHeaders( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public String ExtraImage { get { return Extras.GetImage( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public String ExtraTitle { get { return Extras.GetTitle( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public String ExtraValue { get { return Extras.GetValue( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public String ExtraBackValue { get { return Extras.GetBackValue( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public Boolean ExtraOverwritePush { get { return Extras.GetOverwritePush( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public List<VarConf> Variables { get { return Extras.GetVariables( this.CompiledExtra ); } }

        [JsonIgnore]
        [Ignore]
        public bool IsUIMessage
        {
            get
            {
                return MessagingUIHelper.IsUIMessage( this );
            }
        }

        [JsonIgnore]
        [Ignore]
        public List<String> ShowUIToUsers
        {
            get { return Extras.GetUIUsers( this.CompiledExtra ); }
        }

        [JsonIgnore]
        [Ignore]
        public Boolean HideInput
        {
            get
            {
                return Extras.NoInput( CompiledExtra );
            }
        }

        [JsonIgnore]
        [Ignore]
        public bool ExtraOverwrite { get { return Extras.GetBool( this.CompiledExtra, "overwrite", false ); } }

        private String extra;

        private XElement compiledExtra;

        [JsonIgnore]
        [Ignore]
        public XElement CompiledExtra
        {
            get
            {
                try
                {
                    // Yields null for a blank or unparsable Extra, so every Extras-based property
                    // receives null in those cases.
                    return !string.IsNullOrWhiteSpace( this.Extra ) ? ( compiledExtra ?? XElement.Parse( this.Extra ) ) : null;
                }
                catch ( Exception )
                {
                    return null;
                }
            }
        }

        [JsonIgnore]
        [Ignore]
        public object State { get; set; }

        [JsonIgnore]
        [Ignore]
        public Boolean AllowMultipleAnswers { get { return true; } }

        /// <summary>
        /// Extra can carry a bare GUID instead of XML, and any other content reads as null. Setting
        /// null writes an empty string, which then also reads back as null.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public Guid? ReferenceID
        {
            get
            {
                Guid tmp;
                if (!Guid.TryParse(this.Extra, out tmp))
                    return null;

                return tmp;
            }
            set
            {
                this.Extra = value.ToString();
            }
        }

        public string Extra
        {
            get
            {
                return extra;
            }
            set
            {
                extra = value;
                // Drops any parsed form of the previous Extra.
                this.compiledExtra = null;
            }
        }

        public String Type { get; set; }
        public String Text { get; set; }
        public Int64 TotalBytes { get; set; }
        /// <summary>
        /// SQLite skips DateOffset and stores Date, while JSON skips Date and carries DateOffset.
        /// The database therefore sees a UTC DateTime and JSON sees the offset value.
        /// </summary>
        [Ignore]
        public DateTimeOffset DateOffset { get; set; }

        [JsonIgnore]
        public DateTime Date
        {
            get
            {
                return this.DateOffset.UtcDateTime;
            }

            set
            {
                // The incoming value is taken as UTC with a zero offset.
                this.DateOffset = new DateTimeOffset( value, TimeSpan.Zero );
            }
        }

        [SQLite.Ignore]
        [JsonIgnore]
        public DateTime LocalDateTime
        {
            get { return DateOffset.LocalDateTime; }
        }

        [SQLite.Ignore]
        [JsonIgnore]
        public string LocalTime
        {
            get
            {
                // Formats the local time of day as 24-hour hours and minutes, such as 14:05.
                return DateOffset.LocalDateTime.TimeOfDay.ToString( @"hh\:mm" );
            }
        }

        [JsonIgnore]
        public Boolean IsDownloaded { get; set; }

        [JsonIgnore]
        public Boolean IsSent { get; set; }

        [JsonIgnore]
        public Boolean RemoveDataFile { get; set; }

        private String dataFile;

        [JsonIgnore]
        public String DataFile {
            get { return this.dataFile; }
            set
            {
                this.dataFile = value;
                PostPropertyChanged( "DataFile" );
                var fs = Net.Shared.Kernel.Get<IFileService>(true);
                // Records the file's creation time in UTC, or null when the path is empty, no file
                // service is available or the file does not exist.
                this.DataFileCreationTime = string.IsNullOrEmpty(value) || fs == null || !fs.Exists(value) ? default(DateTime?) : fs.GetCreationTime(value).ToUniversalTime();
            }
        }

        [JsonIgnore]
        public DateTime? DataFileCreationTime { get; private set; }

        [JsonIgnore]
        [Ignore]
        public ValueProperty<bool> IsPlaying { get; private set; }

        [JsonIgnore]
        [Ignore]
        public ValueProperty<bool> IsDownloading { get; private set; }

        [JsonIgnore]
        [Ignore]
        public ValueProperty<double> Progress { get; private set; }

        [JsonIgnore]
        [Ignore]
        public string TransferInfo
        {
            get
            {
                // Progress is a fraction from 0 to 1, and 1 << 20 is 1048576 bytes. TotalBytes
                // 5242880 at 0.5 gives a 50.0 percent figure, with "(2.5 / 5.0 MB)" on a second
                // line.
                return string.Format("{0:P1}\r\n({1:#0.0} / {2:#0.0} MB)", Progress.Value, TotalBytes * Progress.Value / (1 << 20), TotalBytes / (double)(1 << 20));
            }
        }
        

        [JsonIgnore]
        public String Error
        {
            get { return error; }
            set
            {
                error = value;
                PostPropertyChanged( "Error" );
            }
        }

        [JsonIgnore]
        [Ignore]
        public bool DifferentTimeWithPrevious
        {
            get
            {
                // A new time block starts when there is no previous message, the date is unset, or
                // more than five minutes have passed since the previous message. A negative gap
                // does not count.
                return (Previous == null || Date == default(DateTime) || (Date - Previous.Date).TotalMinutes > 5);
            }
        }

        [JsonIgnore]
        [Ignore]
        public bool DifferentSenderWithPrevious
        {
            get
            {
                // Any time gap also counts as a sender change, and sender and device ids are
                // compared ignoring case.
                return this.Previous == null 
                    || this.DifferentTimeWithPrevious
                    || !string.Equals( this.Sender, this.Previous.Sender, StringComparison.CurrentCultureIgnoreCase )
                    || !string.Equals( this.DeviceID, this.Previous.DeviceID, StringComparison.CurrentCultureIgnoreCase ); 
            }
        }

        /// <summary>
        /// Held weakly so that a message does not keep its predecessor alive. Once the predecessor
        /// is collected, Previous reads null and both grouping flags return true.
        /// </summary>
        private WeakReference<Message> previousRef;

        [JsonIgnore]
        [Ignore]
        public Message Previous
        {
            get
            {
                Message result;
                return this.previousRef != null && this.previousRef.TryGetTarget( out result ) ? result : null;
            }
            set
            {
                this.previousRef = new WeakReference<Message>( value );
            }
        }

        [JsonIgnore]
        [Ignore]
        public Boolean DownloadRequested
        {
            // The download-requested state is stored as Error equal to the localized downloading
            // label, so it shares Error with IsOutgoing and any real error text. Setting either
            // flag overwrites the other, and setting false clears Error whatever it held.
            get { return Error == Resources.GetString( "LabelMessageDownloading" ); }
            set
            {
                Error = value ? Resources.GetString( "LabelMessageDownloading" ) : null;
                IsDownloaded = !value;
            }
        }

        [JsonIgnore]
        [Ignore]
        public Boolean IsHidden { get { return this.Type == "hidden"; } }

        [JsonIgnore]
        [Ignore]
        public Boolean IsOutgoing
        {
            // Uses the same scheme with the sending label, and IsSent is kept as its inverse.
            get { return Error == Resources.GetString( "LabelMessageSending" ); }
            set
            {
                Error = value ? Resources.GetString( "LabelMessageSending" ) : null;
                IsSent = !value;
            }
        }

        protected Boolean Equals( Message other )
        {
            // Messages are equal when their UIDs are equal, which matches GetHashCode; two
            // messages with a null UID compare equal.
            return Object.Equals( this.UID, other?.UID );
        }

        public override int GetHashCode()
        {
            return UID?.GetHashCode() ?? 0;
        }



        public void Destroy()
        {
            // Deletes the data file only when RemoveDataFile is set, and leaves the DataFile path
            // as it is.
            if ( RemoveDataFile )
            {
                Net.Shared.Kernel.Get<IFileService>( true ).RemoveFile( this.DataFile );
            }
        }

        public void CleanData()
        {
            IFileService fS = Net.Shared.Kernel.Get<IFileService>( true );
            // Removes the file only when no download is running, the message has media, removal is
            // allowed and the file exists. It then clears Error and DataFile, which also resets
            // DataFileCreationTime through the DataFile setter.
            if ( !this.IsDownloading.Value && MediaType != MediaTypes.None && RemoveDataFile && !string.IsNullOrEmpty( this.DataFile ) && fS.Exists( this.DataFile ) )
            {
                fS.RemoveFile( this.DataFile );
                Error = null;
                this.DataFile = null;
            }
        }

        private DateTime? lastProgressUpdate;

        public void Report( double value )
        {
            // Values strictly between 0.001 and 0.999 are dropped if less than 300 ms have passed
            // since the last applied one. The first report and values near 0 or 1 always apply.
            // For example, 0.5 arriving 100 ms after 0.4 is skipped, while 1.0 never is.
            if ( value > 0.001 && value < 0.999
                && this.lastProgressUpdate.HasValue
                && ( DateTime.Now - this.lastProgressUpdate.Value ).TotalMilliseconds < 300 )
                return;

            Progress.Value = value;
            this.lastProgressUpdate = DateTime.Now;
        }

        public override bool Equals( object obj )
        {
            if ( ReferenceEquals( null, obj ) ) return false;
            if ( ReferenceEquals( this, obj ) ) return true;
            // The exact-type check means an instance of a subclass never equals a plain Message.
            if ( obj.GetType() != GetType() ) return false;
            return Equals( (Message)obj );
        }

        public void RefreshMessage( string propertyChanged )
        {
            this.OnPropertyChanged( propertyChanged );
        }
    }
}
