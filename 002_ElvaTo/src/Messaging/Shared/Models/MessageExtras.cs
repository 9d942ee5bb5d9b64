/*
 * Reads and writes settings kept as attributes and child elements of an XML "extra" element
 * attached to a message. The readers return null, an empty list or a caller-chosen default when
 * the element or attribute is absent, rather than throwing. GetOrAddAttribute and SetAttribute
 * write values back into the element. Extensions sorts file extensions and two text markers into
 * media categories. MediaFile and MenuItem are plain data holders, and MenuItem is filled from one
 * element's attributes.
 */
using SQLite;
using System;
using Net.Shared.Helpers;
using Newtonsoft.Json;
using Net.Shared.Property;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Messaging.Shared.Models
{
    /// <summary>
    /// The constants are lower case, so ToMediaType lower-cases its input before matching; Text and
    /// Hidden are markers without a dot.
    /// </summary>
    public struct Extensions
    {
        public const string Hidden = "hidden";
        public const string Text  = "text";
        public const string ThreeGpp = ".3gp";
        public const string Aac = ".aac";
        public const string Wav = ".wav";
        public const string Mp3 = ".mp3";
        public const string Aiff = ".aiff";
        public const string Mp4 = ".mp4";
        public const string Mov = ".mov";
        public const string Png = ".png";
        public const string Jpg = ".jpg";
        public const string Jpeg = ".jpeg";
        public const string Gif = ".gif";
        public const string Bmp = ".bmp";
        public const string Pdf = ".pdf";
        /// <summary>
        /// Example: ".Mp3" becomes ".mp3" and returns Audio. Pdf has no case of its own, so ".pdf"
        /// reaches the default branch.
        /// </summary>
        public static MediaTypes ToMediaType(string ext)
        {
            // Matching ignores case, so ".JPG" counts as a photo. Any unknown value, including
            // null or an extension without its dot, is treated as a document.
            switch (ext?.ToLowerInvariant())
            {
                case Text:
                case Hidden:
                    return MediaTypes.Text;

                case ThreeGpp:
                case Aac:
                case Wav:
                case Mp3:
                    return MediaTypes.Audio;

                case Png:
                case Jpg:
                case Gif:
                case Jpeg:
                case Bmp:
                    return MediaTypes.Photo;

                case Mp4:
                case Mov:
                    return MediaTypes.Video;

                default:
                    return MediaTypes.Document;
            }
        }
    }

    public static class Extras
    {
        /// <summary>
        /// Stores the value's ToString text, adding the attribute when absent. A null value gives a
        /// null string, which XAttribute rejects with an exception.
        /// </summary>
        public static void SetAttribute(this XElement extra, string name, object value)
        {
            var prop = extra?.Attribute(name);
            // A null element throws from Add here, because only the lookup above is null-guarded.
            if (prop == null)
                extra.Add(new XAttribute(name, value?.ToString()));
            else
                prop.Value = value?.ToString();
        }

        /// <summary>
        /// Reads an attribute and writes the default back when it is absent, so later reads of the
        /// element see it. For example, with no "mode" attribute and default "1", the call adds
        /// mode="1" and returns "1". As in SetAttribute, a null element throws from Add.
        /// </summary>
        public static string GetOrAddAttribute(this XElement extra, string name, string defaultValue)
        {
            var prop = extra?.Attribute(name);
            if (prop == null)
            {
                extra.Add(new XAttribute(name, defaultValue));
                return defaultValue;
            }

            // An empty attribute is overwritten with the default, just like a missing one.
            if (string.IsNullOrEmpty(prop.Value))
            {
                prop.Value = defaultValue;
                return defaultValue;
            }

            return prop.Value;
        }

        /// <summary>
        /// Lower-cases the result, so callers compare against lower-case names; null when the
        /// element or attribute is absent.
        /// </summary>
        public static string GetType(XElement extra)
        {
            return extra?.Attribute("type")?.Value?.ToLowerInvariant();
        }

        /// <summary>
        /// Text of each direct Button child, in document order: null for a null element, an empty
        /// list when there are no buttons.
        /// </summary>
        public static List<string> GetButtons(XElement extra)
        {
            return extra?.Elements("Button").Select(x => x.Value).ToList();
        }
        
        /// <summary>
        /// Each Header child maps its key attribute to its value attribute, and the value is null
        /// when that attribute is absent.
        /// </summary>
        public static Dictionary<string, string> GetHeaders(XElement extra)
        {
            // A duplicate or missing key among Header elements throws from ToDictionary.
            return extra?.Elements("Header").ToDictionary(x => x.Attribute("key")?.Value, x => x.Attribute("value")?.Value);
        }

        /// <summary>
        /// Builds one VarConf per direct VarConf child. An unparsable type falls back to 0 and
        /// access to 1: type="x" with no access attribute gives type 0 and access 1.
        /// </summary>
        public static List<ElvaTo.WebServices.GeoServices.Models.VarConf> GetVariables(XElement extra)
        {
            return extra?.Elements("VarConf").Select(x =>
                new ElvaTo.WebServices.GeoServices.Models.VarConf(x.Attribute("name")?.Value,
                    (ElvaTo.Core.Const.VariableTypes)(!int.TryParse(x.Attribute("type")?.Value, out var t) ? 0 : t),
                    (ElvaTo.Core.Const.VariableAccessRights)(!int.TryParse(x.Attribute("access")?.Value, out var a) ? 1 : a))
                {
                    // Every child element, whatever its name, adds a key/value pair, so a
                    // duplicate or missing key throws from ToDictionary.
                    Parameters = new Net.Shared.Property.CaseInsensitiveDictionary<string>(x.Elements().ToDictionary(e => e.Attribute("key")?.Value, e => e.Attribute("value")?.Value))
                }).ToList();
        }

        public static string GetImage(XElement extra)
        {
            return extra?.Attribute("img")?.Value;
        }

        public static string GetValue(XElement extra)
        {
            return extra?.Attribute("v")?.Value;
        }
        public static string GetBackValue(XElement extra)
        {
            return extra?.Attribute("backvalue")?.Value;
        }

        public static string GetTitle(XElement extra)
        {
            return extra?.Attribute("title")?.Value;
        }

        /// <summary>
        /// Returns the Value of the first direct child with that name, which joins the text of all
        /// its descendants.
        /// </summary>
        public static string GetElement(XElement extra, string elementName)
        {
            return extra?.Element(elementName)?.Value;
        }
        
        /// <summary>
        /// NaN as the default lets callers tell an absent or unparsable value from a real zero. No
        /// format provider is passed, so the current culture decides the decimal separator.
        /// </summary>
        public static double GetDouble(this XElement extra, string attributeName, double defaultValue = double.NaN)
        {
            var prop = extra?.Attribute(attributeName)?.Value;
            if (prop == null || !double.TryParse(prop, out var value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// Text such as "3.0" or "" fails int.TryParse and returns the default.
        /// </summary>
        public static int GetInt(this XElement extra, string attributeName, int defaultValue = default(int))
        {
            var prop = extra?.Attribute(attributeName)?.Value;
            if (prop == null || !int.TryParse(prop, out var value))
                return defaultValue;

            return value;
        }

        public static string GetString(XElement extra, string attributeName)
        {
            return extra?.Attribute(attributeName)?.Value;
        }

        /// <summary>
        /// bool.TryParse takes "true" or "false" in any case; "1" or "yes" return the default.
        /// </summary>
        public static bool GetBool(XElement extra, string attributeName, bool defaultValue = default(bool))
        {
            var prop = extra?.Attribute(attributeName)?.Value;
            if (prop == null || !bool.TryParse(prop, out var value))
                return defaultValue;

            return value;
        }

        public static bool NoInput(XElement extra)
        {
            var prop = extra?.Attribute("noinput")?.Value;
            // True only for an attribute that parses as true, such as "true" or "True"; any other
            // value counts as false.
            return prop != null && bool.TryParse(prop, out var value) && value;
        }

        /// <summary>
        /// Same rule as NoInput, read from the "push" attribute.
        /// </summary>
        public static bool GetOverwritePush(XElement extra)
        {
            var prop = extra?.Attribute("push")?.Value;
            return prop != null && bool.TryParse(prop, out var value) && value;
        }

        /// <summary>
        /// Example: "a, b;;c" splits into ["a", "b", "c"].
        /// </summary>
        public static List<string> GetUIUsers(XElement extra)
        {
            var prop = extra?.Attribute("ui")?.Value;
            if (string.IsNullOrEmpty(prop))
                return new List<string>();

            // User lists may be separated by tabs, spaces, commas or semicolons, and empty entries
            // are dropped.
            return prop.Split(new[] { '\t', ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static bool HasUIUsers(XElement extra)
        {
            // True even when the attribute is empty, whereas GetUIUsers then returns an empty
            // list.
            return extra?.Attribute("ui") != null;
        }

        /// <summary>
        /// m must not be null. A null CompiledExtra gives a null type and so returns false; GetType
        /// has already lower-cased the value.
        /// </summary>
        public static bool DoesAllowMultipleAnswers(Message m)
        {
            var type = GetType(m.CompiledExtra);
            return string.Equals(type, "addtiles", StringComparison.OrdinalIgnoreCase) || string.Equals(type, "page", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class MediaFile
    {
        public MediaTypes Type { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string Extension { get; set; }

        public bool Temporary { get; set; }
    }

    public class MenuItem
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Falls back to Name when no value is given.
        /// </summary>
        public string Page => string.IsNullOrEmpty(Value) ? Name : Value;
        
        /// <summary>
        /// A null element gives an item whose fields are all null, so Page is null as well.
        /// </summary>
        public static MenuItem FromXml(XElement xml)
        {
            var i = new MenuItem();
            i.Name = xml?.Attribute("id")?.Value;
            i.Description = xml?.Attribute("d")?.Value;
            i.Value = xml?.Attribute("v")?.Value;
            i.Image = xml?.Attribute("image")?.Value;
            return i;
        }
    }
}
