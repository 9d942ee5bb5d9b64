/*
 * Holds one geo action: its type and tile type are stored as strings and parsed into enums when
 * read, while its variables and two case-insensitive parameter dictionaries describe what the
 * action works on. Display and Sustain set a private expiry instant, and IsExpired checks it
 * against the current UTC time, so an action lapses Expiration milliseconds after the last of
 * those calls. Sustain also refreshes the definition from another action. There are two kinds of
 * equality: DeepEquals compares the raw stored fields, while Equals and GetHashCode use the parsed
 * types and the joined full name. The presentation properties pick an icon file name and a
 * localized verb from the parsed type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaTo.Models;
using Newtonsoft.Json;
using ElvaTo.Core.Const;
using Net.Shared.Property;

namespace ElvaTo.WebServices.GeoServices.Models
{
    public class GeoActionModel
    {
        private const double TileSizeUnit = 100;
        private const double TileSizeMargin = 10;

        #region Properties

        /// <summary>
        /// Excluded from JSON and set in code; DeepEquals compares it with ==, but Equals ignores
        /// it.
        /// </summary>
        [JsonIgnore]
        public TaldaTec Source { get; set; }

        /// <summary>
        /// Sustain rebuilds this list from clones, and Equals, DeepEquals and GetHashCode sort it
        /// by Name first, so list order never affects the result.
        /// </summary>
        public List<VarConf> Variables { get; set; }
        
        /// <summary>
        /// Name to identify the action which can be repeated in locations
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Type of action
        /// </summary>
        [JsonIgnore]
        public ActionTypes Type => Enum.TryParse(TypeString, true, out ActionTypes type) ? type : ActionTypes.Unknown;

        /// <summary>
        /// Type of action
        /// </summary>
        [JsonProperty("type")]
        public string TypeString { get; set; }
        
        public int BrowsingLevel { get; set; }

        /// <summary>
        /// Parsed case-insensitively from TileTypeString on every read, as Type is from TypeString;
        /// a null or unrecognized string yields Unknown, and a numeric string such as "2" parses to
        /// that underlying value even when no member has it.
        /// </summary>
        [JsonIgnore]
        public ActionTileTypes TileType => Enum.TryParse(TileTypeString, true, out ActionTileTypes type) ? type : ActionTileTypes.Unknown;

        /// <summary>
        /// Action tile representation
        /// </summary>
        [JsonProperty("tileType")]
        public string TileTypeString { get; set; }

        /// <summary>
        /// Not copied by Sustain and not part of any equality check or the hash.
        /// </summary>
        public string TileError { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Lookups ignore key case; GetHashCode hashes the keys ignoring culture case and the
        /// values case-sensitively.
        /// </summary>
        public CaseInsensitiveDictionary<string> ActionParameters { get; set; }

        public CaseInsensitiveDictionary<string> ActionTileParameters { get; set; }

        /// <summary>
        /// Full name of where action is defined: Should be same with Fullname of Location where the action belong
        /// </summary>
        public string ComputedBranch { get; set; }

        /// <summary>
        /// Joins LocationFullName and Name with a dot, so location "Plant.Hall" with name "Pump"
        /// gives "Plant.Hall.Pump"; with no location the result is Name alone, which may be null.
        /// Equals and the location model use this as the action's identity.
        /// </summary>
        public string ActionFullName 
        {
            get 
            {
                if (!string.IsNullOrEmpty(LocationFullName))
                    return LocationFullName + "." + Name;

                return Name;
            }
        }

        /// <summary>
        /// Full name of where action is defined: Should be same with Fullname of Location where the action belong
        /// </summary>
        public string LocationFullName { get; set; }
        
        /// <summary>
        /// In case action change geo location, this is target geolocation it might go to.
        /// It might be combination of ComputedBranch and some defined geo location where having BLE tags
        /// </summary>
        public string TargetLocationName { get; set; }

        /// <summary>
        /// This is for timer counting to know when should be close if user forget to close
        /// </summary>
        [JsonIgnore]
        public int Expiration { get; set; }

        /// <summary>
        /// Falls back to Name when Description is null or empty.
        /// </summary>
        [JsonIgnore]
        public string DisplayName => !string.IsNullOrEmpty(Description) ? Description : Name;

        /// <summary>
        /// Display sets both fields, while Sustain moves only expireTime forward; until either
        /// runs, expireTime keeps DateTime's minimum value, so IsExpired is true for a new
        /// instance.
        /// </summary>
        private DateTime showedTime;
        private DateTime expireTime;

        /// <summary>
        /// Expiration starts at 3 * 1000 = 3000 ms, and because it is JSON-ignored a deserialized
        /// action keeps that default. The collections start empty rather than null, because the
        /// code below enumerates ActionParameters and Variables without null checks.
        /// </summary>
        public GeoActionModel()
        {
            Expiration = 3 * 1000;
            Variables = new List<VarConf>();
            Order = 0;
            ActionParameters = new CaseInsensitiveDictionary<string>();
            ActionTileParameters = new CaseInsensitiveDictionary<string>();
        }

        /// <summary>
        /// Records now as the shown time and sets the expiry Expiration ms later; with the default
        /// 3000 ms, a call at 12:00:00.000 UTC expires after 12:00:03.000.
        /// </summary>
        public void Display()
        {
            showedTime = DateTime.UtcNow;
            expireTime = showedTime.AddMilliseconds(Expiration);
        }

        /// <summary>
        /// Overwrites this action's definition from a, then resets the expiry to now plus this
        /// instance's own Expiration without touching showedTime. TargetLocationName, TileError and
        /// Expiration keep their current values.
        /// </summary>
        public void Sustain(GeoActionModel a)
        {
            if (a != null)
            {
                Source = a.Source;
                // Builds a new list from each variable's Clone; a.Variables must be non-null here.
                Variables = a.Variables.Select(x => x.Clone()).ToList();
                Name = a.Name;
                Description = a.Description;
                TypeString = a.TypeString;
                     
                BrowsingLevel = a.BrowsingLevel;
                TileTypeString = a.TileTypeString;
                Order = a.Order;
                // New dictionary instances are built from a's, so this action never keeps a's
                // dictionary objects themselves.
                ActionParameters = new CaseInsensitiveDictionary<string>(a.ActionParameters);
                ActionTileParameters = new CaseInsensitiveDictionary<string>(a.ActionTileParameters);
                ComputedBranch = a.ComputedBranch;
                LocationFullName = a.LocationFullName;
            }
            // Runs even when a is null, so Sustain(null) only extends the expiry.
            expireTime = DateTime.UtcNow.AddMilliseconds(Expiration);
        }
        
        /// <summary>
        /// Check equality of all the fields of two actions
        /// </summary>
        /// <param name="otherA"></param>
        /// <returns></returns>
        public bool DeepEquals(GeoActionModel otherA)
        {
            // Compares the stored strings as they are, so "showmimic" and "ShowMimic" differ here
            // even though Equals treats them alike. Source, ComputedBranch, LocationFullName and
            // TargetLocationName are included, unlike in Equals. Variables are sorted by Name on
            // both sides before CollectionHelper compares them.
            if (otherA != null && Source == otherA.Source && Helpers.CollectionHelper.CollectionsEqual(
                Variables?.OrderBy(x => x.Name), otherA.Variables?.OrderBy(x => x.Name))
            && Name == otherA.Name
            && Description == otherA.Description
            && TypeString == otherA.TypeString
            && BrowsingLevel == otherA.BrowsingLevel
            && TileTypeString == otherA.TileTypeString
            && Order == otherA.Order
            && ComputedBranch == otherA.ComputedBranch
            && LocationFullName == otherA.LocationFullName
            && TargetLocationName == otherA.TargetLocationName
            && Helpers.CollectionHelper.DicsEqual(ActionParameters, otherA.ActionParameters)
            && Helpers.CollectionHelper.DicsEqual(ActionTileParameters, otherA.ActionTileParameters))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Identity here is the joined ActionFullName plus the parsed Type and TileType,
        /// description, order, browsing level, variables and both parameter dictionaries. Because
        /// only the joined name is compared, location "A.B" with name "C" equals location "A" with
        /// name "B.C".
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as GeoActionModel;

            if (o != null && Helpers.CollectionHelper.CollectionsEqual(
                Variables?.OrderBy(x => x.Name), o.Variables?.OrderBy(x => x.Name))
            && Description == o.Description
            && Type == o.Type
            && BrowsingLevel == o.BrowsingLevel
            && TileType == o.TileType
            && Order == o.Order
            && Helpers.CollectionHelper.DicsEqual(ActionParameters, o.ActionParameters)
            && Helpers.CollectionHelper.DicsEqual(ActionTileParameters, o.ActionTileParameters)
            && ActionFullName == o.ActionFullName)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Each field is folded in with the same seed-and-multiplier step, and the arithmetic
            // wraps on overflow in C#'s default unchecked context. The fields fed in are the same
            // set Equals compares, with variables sorted by Name as there.
            var hashCode = -1063984967;

            foreach(var o in Variables?.OrderBy(x => x.Name) ?? Enumerable.Empty<VarConf>())
            {
                hashCode = (hashCode * -1521134295) + (o != null ? o.GetHashCode() : 0);
            }

            hashCode = (hashCode * -1521134295) + (Description?.GetHashCode() ?? 0);
            hashCode = (hashCode * -1521134295) + Type.GetHashCode();
            hashCode = (hashCode * -1521134295) + BrowsingLevel.GetHashCode();
            hashCode = (hashCode * -1521134295) + TileType.GetHashCode();
            hashCode = (hashCode * -1521134295) + Order.GetHashCode();

            // Pairs are fed in the dictionary's enumeration order; keys that differ only in case
            // hash alike, values are case-sensitive, and a null value counts as an empty string.
            foreach (KeyValuePair<string, string> pair in ActionParameters)
            {
                hashCode = (hashCode * -1521134295) + StringComparer.CurrentCultureIgnoreCase.GetHashCode(pair.Key ?? string.Empty);
                hashCode = (hashCode * -1521134295) + StringComparer.CurrentCulture.GetHashCode(pair.Value ?? string.Empty);
            }

            foreach (KeyValuePair<string, string> pair in ActionTileParameters)
            {
                hashCode = (hashCode * -1521134295) + StringComparer.CurrentCultureIgnoreCase.GetHashCode(pair.Key ?? string.Empty);
                hashCode = (hashCode * -1521134295) + StringComparer.CurrentCulture.GetHashCode(pair.Value ?? string.Empty);
            }
            
            // The joined name comes last and uses the default case-sensitive string hash, which
            // matches the == comparison in Equals.
            hashCode = (hashCode * -1521134295) + (ActionFullName?.GetHashCode() ?? 0);
            return hashCode;
        }

        /// <summary>
        /// Display label for each tile type: Value reads "Register", and BitImage and RegisterImage
        /// read as image on bit and image on register. It is a public static mutable field shared
        /// by all instances.
        /// </summary>
        public static Dictionary<ActionTileTypes, string> ActionTileTypesDic = new Dictionary<ActionTileTypes, string>()
        {
            { ActionTileTypes.Unknown, "Unknown" },
            { ActionTileTypes.Image, "Image" },
            { ActionTileTypes.Symbol, "Symbol" },
            { ActionTileTypes.BitImage, "Image on bit" },
            { ActionTileTypes.Value, "Register" },
            { ActionTileTypes.RegisterImage, "Image on register" }
        };

        /// <summary>
        /// Compares the current UTC time with the expiry set by Display or Sustain.
        /// </summary>
        [JsonIgnore]
        public bool IsExpired => DateTime.UtcNow > expireTime;

        [JsonIgnore]
        public string ActionDefaultImage
        {
            get
            {
                // Picks an icon by the parsed Type. ShowSymbol reuses the mimic icon, the two
                // variable actions defer to the first variable's type, and Unknown or unlisted
                // types give null.
                switch (Type)
                {
                    case ActionTypes.ExecuteScada:  return "ActionExecuteScada.png";
                    case ActionTypes.ShowVariableDetails: return this.ImageByVariableType;
                    case ActionTypes.ShowVariables: return "ActionShowVariables.png"; 
                    case ActionTypes.SetVariableValue:  return this.ImageByVariableType;
                    case ActionTypes.ShowMimic: return "ActionShowMimic.png";
                    case ActionTypes.ShowSymbol: return "ActionShowMimic.png";
                    case ActionTypes.ShowTrend: return "ActionShowTrend.png";
                    case ActionTypes.ShowLog:   return "ActionShowLog.png";
                    case ActionTypes.ShowAlarm: return "ActionShowAlarms.png";
                    case ActionTypes.OpenUrl: return "ActionOpenDocument.png";
                    case ActionTypes.OpenChat: return "MenuMessages.png";
                    default: return null;
                }
            }
        }

        private string ImageByVariableType
        {
            get
            {
                // Only the first variable decides the icon; an empty list, or a type other than
                // Bit, Alarm, Register or Text, gives null.
                var v = Variables.FirstOrDefault();
                if (v == null)
                    return null;
                switch (v.Type)
                {
                    case VariableTypes.Bit:
                        return "ActionVariableDetailsBit.png";
                    case VariableTypes.Alarm:
                        return "ActionVariableDetailsAlarm.png";
                    case VariableTypes.Register:
                        return "ActionVariableDetailsRegister.png";
                    case VariableTypes.Text:
                        return "ActionVariableDetailsText.png";
                    default:
                        return null;
                }
            }
        }

        [JsonIgnore]
        public string ActionText
        {
            get
            {
                // Maps the types onto five localized verbs: Run, Show, View, Set and Open.
                // Anything else, including an unparseable TypeString, gets the Unknown label.
                switch (Type)
                {
                    case ActionTypes.ExecuteScada:
                        return Resources.AppResources.LabelRun;
                    case ActionTypes.ShowVariableDetails:
                    case ActionTypes.ShowMimic:
                    case ActionTypes.ShowSymbol:
                    case ActionTypes.ShowTrend:
                        return Resources.AppResources.LabelShow;
                    case ActionTypes.ShowVariables:
                    case ActionTypes.ShowLog:
                    case ActionTypes.ShowAlarm:
                        return Resources.AppResources.LabelView;
                    case ActionTypes.SetVariableValue:
                        return Resources.AppResources.LabelSet;
                    case ActionTypes.OpenUrl:
                    case ActionTypes.OpenChat:
                        return Resources.AppResources.LabelOpen;
                    default:
                        return Resources.AppResources.LabelUnknown;
                }
            }
        }

        #endregion Properties
    }
}
