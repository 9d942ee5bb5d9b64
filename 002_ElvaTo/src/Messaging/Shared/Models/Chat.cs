/*
 * A persisted, serialized chat record that raises change events for its display fields and derives
 * view text from them. ZoneId holds zone patterns that MatchZone tests, and an empty list matches
 * every zone. ChatAccess holds per-user permission entries that HasAccess queries and MembersCount
 * turns into a localized member label. DisplayName prefers Description over ChatName, and
 * FirstLetter builds a badge of up to three characters from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Net.Shared.Helpers;
using Net.Shared.Property;

namespace Messaging.Shared.Models
{
    public class Chat : NotifyProperty
    {
        private string _name;
        private string _description;
        private string _colorString;

        [PrimaryKey]
        public string ChatId { get; set; }
        public string ServerId { get; set; }

        /// <summary>
        /// Retention presets for StorageTimeOfMessages, scaled so that OneHour is 60 and OneDay is
        /// 60*24. OneMonth is OneYear/12 (525600/12 = 43800), and ThreeMonths and SixMonths are 3
        /// and 6 times that. None is also the default of StorageTimeOfMessages.
        /// </summary>
        public static readonly int None = 3;
        public static readonly int OneHour = 60;
        public static readonly int OneDay = 60 * 24;
        public static readonly int FiveDays = 60 * 24 * 5;
        public static readonly int TwoWeeks = 60 * 24 * 14;
        public static readonly int OneMonth = 43800;
        public static readonly int ThreeMonths = 131400;
        public static readonly int SixMonths = 262800;
        public static readonly int OneYear = 60 * 24 * 365;

        public string ZoneId { get; set; }
        
        /// <summary>
        /// True whenever ZoneId has non-whitespace content, because Zones then yields at least one
        /// entry. This holds even for a value such as "," whose entries are all blank, and
        /// MatchZone then matches nothing.
        /// </summary>
        [JsonIgnore, Ignore] public bool IsLocal 
        {
            get
            {
                return Zones.Any();
            }
        }
        [JsonIgnore, Ignore]
        public IEnumerable<string> Zones 
        {
            get
            {
                // Split keeps the empty entries between adjacent separators, so "a, b" gives "a",
                // "" and "b". Callers must skip blank items, as MatchZone does.
                if (!string.IsNullOrWhiteSpace(ZoneId))
                    return ZoneId.Split(new[] {' ', ',', ';'}).Select(x => x.Trim());
                else
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// A chat with no zones matches any zone id, and a zoned chat never matches a blank id.
        /// Entries without * or ? are compared case-insensitively in the current culture, and the
        /// rest become anchored regexes.
        /// </summary>
        public bool MatchZone(string zoneId)
        {
            if (!IsLocal)
                return true;

            if (string.IsNullOrWhiteSpace(zoneId))
                return false;

            foreach (var z in Zones)
            {
                if (string.IsNullOrWhiteSpace(z))
                    continue;
                else if (!z.Contains("*") && !z.Contains("?"))
                {
                    if (string.Equals(zoneId, z, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
                else // If can have wildcards
                {
                    // Regex.Escape turns * into \* and ? into \?, which are then swapped for .*
                    // and . respectively. So "eu-*" becomes ^eu-.*$, which matches "EU-West" but
                    // not "xeu-1".
                    var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(z)
                            .Replace("\\*", ".*")
                            .Replace("\\?", ".")
                            + "$";

                    if (System.Text.RegularExpressions.Regex.IsMatch(zoneId, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        return true;
                    else
                        continue;
                }

            }

            return false;
        }

        public string ColorString
        {
            get{
                return _colorString;
            }
            set 
            { 
                _colorString = value;

                OnPropertyChanged(nameof(ColorString));
            } 
        }

        public string ChatName 
        { 
            get
            {
                return _name;
            }
            set
            {
                _name = value;

                OnPropertyChanged(nameof(ChatName));
            } 
        }

        public string Description 
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;

                OnPropertyChanged(nameof(Description), nameof(DisplayName));
            }
        }

        private Message _lastMessage;
        [Ignore]
        public Message LastMessage
        {
            get { return _lastMessage; }
            set 
            { 
                _lastMessage = value;

                OnPropertyChanged(nameof(LastMessage), nameof(LastMessageText));
            } 
        }

        [JsonIgnore, Ignore]
        public string LastMessageText 
        { 
            get
            {
                // Shows "Sender: body", with the body replaced by a localized label for audio,
                // photo, video and document media, and the message text otherwise. It returns null
                // when there is no last message.
                if (LastMessage != null)
                    return string.Format("{0}: {1}", LastMessage.Sender,
                        LastMessage.MediaType == MediaTypes.Audio ? Resources.GetString("MessageAudioMessageReceived") :
                        LastMessage.MediaType == MediaTypes.Photo ? Resources.GetString("MessagePhotoMessageReceived") :
                        LastMessage.MediaType == MediaTypes.Video ? Resources.GetString("MessageVideoMessageReceived") :
                        LastMessage.MediaType == MediaTypes.Document ? Resources.GetString("MessageFileMessageReceived") :
                        LastMessage.Text);

                return null;
            }
        }

        [JsonIgnore, Ignore]
        public Cached<string> MembersCount { get; private set; }

        [JsonIgnore, Ignore]
        public string DisplayName 
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Description))
                    return ChatName;
                else
                    return Description;
            }
        }

        [JsonIgnore, Ignore]
        public string FirstLetter
        {
            get
            {
                if (DisplayName == null)
                    return string.Empty;

                // Takes the first letter or digit of each run between other characters, plus every
                // further digit, upper-cased and capped at three characters. For example, "team
                // alpha 42" gives "TA4".
                var sb = new System.Text.StringBuilder();
                bool next = true;
                foreach (var rc in DisplayName)
                {
                    if (!char.IsLetterOrDigit(rc))
                    {
                        next = true;
                        continue;
                    }
                    if (next || char.IsDigit(rc))
                    {
                        sb.Append(char.ToUpper(rc));
                        next = false;
                        if (sb.Length == 3)
                            return sb.ToString();
                    }
                }

                return sb.ToString();
            }
        }

        [JsonIgnore, Ignore]
        public bool Deleted { get; set; }

        public int? StorageTimeOfMessages { get; set; } = None;

        public List<ChatAccess> ChatAccess { get; set; }

        public int UserAccessLevel { get; set; }

        /// <summary>
        /// Uses the first entry whose UserId equals userId ignoring case. A null list, no entry or
        /// missing bits all give false.
        /// </summary>
        public bool HasAccess(string userId, PermissionLevels level)
        {
            return ChatAccess?.FirstOrDefault(q => string.Equals(q.UserId, userId, StringComparison.CurrentCultureIgnoreCase))?.HasAccess(level) == true;
        }

        public Chat()
        {
            ChatAccess = new List<ChatAccess>();
            MembersCount = new Cached<string>(() => Resources.GetNumResource(ChatAccess == null ? 0 : ChatAccess.Count, Resources.GetString("LabelChatNoMembers"), Resources.GetString("LabelChatOneMember"), Resources.GetString("LabelChatFewMembers"), Resources.GetString("LabelChatManyMembers")));
        }

        public Chat(string creatorUsername, IEnumerable<ChatAccess> usersAccess)
            :this()
        {
            // The list is new but holds the caller's ChatAccess objects, so setting the creator's
            // Access below also changes those objects. A null usersAccess throws from ToList.
            ChatAccess = usersAccess.ToList();

            foreach (var user in ChatAccess)
            {
                // The creator's Access is overwritten with Full rather than combined with its
                // existing bits. If the creator has no entry, none is added.
                if (string.Equals(user.UserId, creatorUsername, StringComparison.CurrentCultureIgnoreCase))
                    user.Access = (int)PermissionLevels.Full;
            }
        }

        /// <summary>
        /// Builds the copy from the chat argument, not from this instance. The access list is a new
        /// List holding the same ChatAccess objects, and LastMessage is the same Message.
        /// ColorString and Description are written through their fields, so no change events fire
        /// for them.
        /// </summary>
        public Chat DeepCopy(Chat chat)
        {
            return new Chat
            {
                ChatAccess = new List<ChatAccess>(chat.ChatAccess),
                ChatId = chat.ChatId,
                ZoneId = chat.ZoneId,
                ChatName = chat.ChatName,
                _colorString = chat.ColorString,
                Deleted = chat.Deleted,
                _description = chat.Description,
                _lastMessage = chat.LastMessage,
                ServerId = chat.ServerId,
                StorageTimeOfMessages = chat.StorageTimeOfMessages,
                UserAccessLevel = chat.UserAccessLevel
            };
        }
    }
}
