/*
 * Parses a comma-separated beacon layout string into byte offsets for identifiers, data fields,
 * transmit power, a matching type code and a service UUID, then turns those offsets into
 * manufacturer-data or service-UUID scan filter descriptions. SetBeaconLayout must run first,
 * because it fills the offset lists and nullable offsets that CalculateLayoutSize,
 * IdentifierByteCount and CreateScanFilterData read afterwards. The static and private byte
 * helpers convert between longs, byte arrays, and hex or decimal text. AddExtraDataParser attaches
 * extra-frame parsers to a parser. ScanFilterData carries the filter bytes, mask, manufacturer id
 * and service UUID that callers turn into platform scan filters.
 */
using Android.Bluetooth.LE;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Java.IO;
using Newtonsoft.Json;

namespace ElvaTo.Lib.Droid.Helpers.BLE
{
    /// <summary>
    /// <see href="https://github.com/AltBeacon/android-beacon-library/blob/master/lib/src/main/java/org/altbeacon/beacon/BeaconParser.java"/>
    /// <see href="https://github.com/qindel/EstimoteBluetoothSDK.Net/blob/master/src/EstimoteBluetoothSDK/Helper/BeaconHelper.cs"/>
    /// </summary>
    public class BeaconParser {

        /// <summary>
        /// Layout terms, as the patterns below read them: m gives the type-code byte range and hex
        /// value, i an identifier range, d a data range, p the power range with an optional
        /// correction, s the service UUID range and hex value, and x marks an extra frame. Suffix l
        /// means little-endian and v means variable length. The first three layouts here are
        /// identical strings.
        /// </summary>
        public const string BEACON_LAYOUT = "m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25";
        public const string ESTIMOTE_LAYOUT = "m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25";
        public const string KONTAKTIO_LAYOUT = "m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25";
        public const string ALTBEACON_LAYOUT = "m:2-3=beac,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25";
        public const string EDDYSTONE_TLM_LAYOUT = "x,s:0-1=feaa,m:2-2=20,d:3-3,d:4-5,d:6-7,d:8-11,d:12-15";
        /// <summary>
        /// The p:3-3:-41 term sets both power offsets to 3 and PowerCorrection to -41; s:0-1=feaa
        /// is two bytes wide, so it is stored as ServiceUuid 0xfeaa.
        /// </summary>
        public const string EDDYSTONE_UID_LAYOUT = "s:0-1=feaa,m:2-2=00,p:3-3:-41,i:4-13,i:14-19";
        public const string EDDYSTONE_URL_LAYOUT = "s:0-1=feaa,m:2-2=10,p:3-3:-41,i:4-21v";
        public const string URI_BEACON_LAYOUT = "s:0-1=fed8,m:2-2=00,p:3-3:-41,i:4-21v";

        /// <summary>
        /// Each pattern is unanchored and is run against every term, so a term is accepted if any
        /// pattern matches anywhere in it; the suffix group takes any run of b, l or v, but only l
        /// and v are checked.
        /// </summary>
        private readonly Regex I_PATTERN = new Regex("i:(\\d+)-(\\d+)([blv]*)?");
        private readonly Regex M_PATTERN = new Regex("m:(\\d+)-(\\d+)=([0-9A-Fa-f]+)");
        private readonly Regex S_PATTERN = new Regex("s:(\\d+)-(\\d+)=([0-9A-Fa-f-]+)");
        private readonly Regex D_PATTERN = new Regex("d:(\\d+)-(\\d+)([bl]*)?");
        /// <summary>
        /// Both offsets and the correction are optional, so p:24-24 matches with group 3 empty.
        /// </summary>
        private readonly Regex P_PATTERN = new Regex("p:(\\d+)?-(\\d+)?:?([-\\d]+)?");
        private readonly Regex X_PATTERN = new Regex("x");
        private const string LITTLE_ENDIAN_SUFFIX = "l";
        private const string VARIABLE_LENGTH_SUFFIX = "v";
        private static readonly char[] HEX_ARRAY = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
        /// <summary>
        /// These are parallel lists: entry n of each identifier list describes identifier n, and
        /// likewise for the data lists, so each must be appended together with the others.
        /// </summary>
        protected readonly List<int> mIdentifierStartOffsets = new List<int>();
        protected readonly List<int> mIdentifierEndOffsets = new List<int>();
        protected readonly List<bool> mIdentifierLittleEndianFlags = new List<bool>();
        protected readonly List<int> mDataStartOffsets = new List<int>();
        protected readonly List<int> mDataEndOffsets = new List<int>();
        protected readonly List<bool> mDataLittleEndianFlags = new List<bool>();
        protected readonly List<bool> mIdentifierVariableLengthFlags = new List<bool>();

        public long? ServiceUuid { get; protected set; }
        public byte[] ServiceUuid128Bit { get; protected set; } = new byte[0];
        /// <summary>
        /// Manufacturer ids for which CreateScanFilterData emits filters; there is one entry by
        /// default.
        /// </summary>
        public int[] HardwareAssistManufacturers { get; set; } = new[] { 0x004c };
        public int? ServiceUuidStartOffset { get; protected set; }
        public int? ServiceUuidEndOffset { get; protected set; }
        protected bool AllowPduOverflow { get; set; } = true;

        protected bool mExtraFrame;
        protected int? mPowerStartOffset;
        protected int? mPowerEndOffset;
        /// <summary>
        /// Number of bytes the layout spans, set by CalculateLayoutSize at the end of
        /// SetBeaconLayout.
        /// </summary>
        protected int? mLayoutSize;
        protected string mIdentifier;

        /// <summary>
        /// Filled by AddExtraDataParser; BeaconParser does not override Equals, so duplicates are
        /// detected by reference.
        /// </summary>
        protected HashSet<BeaconParser> extraParsers = new HashSet<BeaconParser>();

        private long? mMatchingBeaconTypeCode;
        protected int? mMatchingBeaconTypeCodeStartOffset;
        protected int? mMatchingBeaconTypeCodeEndOffset;

        /// <summary>
        /// Returns -1 until an m term has been parsed; LongToByteArray turns that -1 into 0xFF
        /// bytes.
        /// </summary>
        public long MatchingBeaconTypeCode {
            get => mMatchingBeaconTypeCode.GetValueOrDefault(-1L);
            set => mMatchingBeaconTypeCode = value;
        }

        /// <summary>
        /// Both offsets report -1 when no m term was parsed.
        /// </summary>
        public int MatchingBeaconTypeCodeStartOffset => mMatchingBeaconTypeCodeStartOffset.GetValueOrDefault(-1);
        public int MatchingBeaconTypeCodeEndOffset => mMatchingBeaconTypeCodeEndOffset.GetValueOrDefault(-1);

        public BeaconParser() {
        }

        /// <summary>
        /// Stores the layout text, then runs every pattern over each comma-separated term. Offsets
        /// and flags are appended to the lists, and the power, type-code and service UUID fields
        /// are overwritten if several terms set them. The lists are not cleared, so a second call
        /// adds to the entries from the first. A term that no pattern matches throws. For
        /// BEACON_LAYOUT, the result is type code 0x0215 at bytes 2-3, identifiers of 16, 2 and 2
        /// bytes, power at byte 24, one data byte at 25, and a layout size of 26. Returns this for
        /// chaining.
        /// </summary>
        public BeaconParser SetBeaconLayout(string beaconLayout) {
            BeaconLayout = beaconLayout;

            string[] terms = beaconLayout.Split(',');
            // Only this flag is reset per call; an x term anywhere in the layout sets it again.
            mExtraFrame = false;
            foreach (string term in terms) {
                bool found = false;
                var m = I_PATTERN.Match(term);
                // NextMatch sits in the finally block, so the loop advances on every path out of
                // the try.
                while (m.Success) {
                    found = true;
                    try {
                        int startOffset = Int32.Parse(m.Groups[1].Value); //-- no validation done in source
                        int endOffset = Int32.Parse(m.Groups[2].Value);
                        // Group 3 holds any suffix letters: i:4-21v gives a variable-length flag
                        // and no little-endian flag, and no suffix gives both false.
                        bool littleEndian = m.Groups[3].Value.Contains(LITTLE_ENDIAN_SUFFIX);
                        bool parseVariableLength = m.Groups[3].Value.Contains(VARIABLE_LENGTH_SUFFIX);
                        mIdentifierLittleEndianFlags.Add(littleEndian);
                        mIdentifierVariableLengthFlags.Add(parseVariableLength);
                        mIdentifierStartOffsets.Add(startOffset);
                        mIdentifierEndOffsets.Add(endOffset);
                    } catch (FormatException e) {
                        // Wraps the FormatException in a plain Exception that names the whole
                        // term.
                        throw new Exception("Cannot parse integer byte offset in term: " + term);
                    } finally
                    {
                        m = m.NextMatch();
                    }
                }
                m = D_PATTERN.Match(term);
                while (m.Success) {
                    found = true;

                    try {
                        int startOffset = Int32.Parse(m.Groups[1].Value);
                        int endOffset = Int32.Parse(m.Groups[2].Value);
                        bool littleEndian = m.Groups[3].Value.Contains(LITTLE_ENDIAN_SUFFIX);
                        mDataLittleEndianFlags.Add(littleEndian);
                        mDataStartOffsets.Add(startOffset);
                        mDataEndOffsets.Add(endOffset);
                    } catch (FormatException e) {
                        throw new Exception("Cannot parse integer byte offset in term: " + term);
                    } finally
                    {
                        m = m.NextMatch();
                    }
                }
                m = P_PATTERN.Match(term);
                while (m.Success) {
                    found = true;

                    string failType = "none";
                    try {
                        var powerStart = m.Groups[1].Value;
                        var powerEnd = m.Groups[2].Value;

                        // Power offsets are set only when both numbers are present; a term without
                        // them leaves earlier offsets as they were.
                        if (!string.IsNullOrEmpty(powerStart) && !string.IsNullOrEmpty(powerEnd)) {
                            mPowerStartOffset = Int32.Parse(powerStart);
                            mPowerEndOffset = Int32.Parse(powerEnd);
                        }

                        var correc = m.Groups[3].Value;
                        // A missing or non-numeric correction becomes 0, so p:24-24 gives
                        // PowerCorrection 0 and p:3-3:-41 gives -41.
                        PowerCorrection = Int32.TryParse(correc, out int pwr) ? pwr : 0;

                    } catch (FormatException e) {
                        throw new Exception("Cannot parse integer power byte offset (" + failType + ") in term: " + term);
                    } finally
                    {
                        m = m.NextMatch();
                    }
                }
                m = M_PATTERN.Match(term);
                while (m.Success)
                {
                    found = true;

                    try
                    {
                        mMatchingBeaconTypeCodeStartOffset = Int32.Parse(m.Groups[1].Value);
                        mMatchingBeaconTypeCodeEndOffset = Int32.Parse(m.Groups[2].Value);
                    }
                    catch (FormatException e)
                    {
                        throw new Exception("Cannot parse integer byte offset in term: " + term);
                    }

                    string matchingBeaconTypeCodeString = m.Groups[3].Value;
                    try
                    {
                        // The code is read as hex, so 0215 becomes 0x0215 (533) and beac becomes
                        // 0xbeac.
                        mMatchingBeaconTypeCode = Convert.ToInt64(matchingBeaconTypeCodeString, 16);
                    }
                    catch (FormatException e)
                    {
                        throw new Exception("Cannot parse beacon type code: " + matchingBeaconTypeCodeString + " in term: " + term);
                    }

                    m = m.NextMatch();
                }
                m = S_PATTERN.Match(term);
                while (m.Success)
                {
                    found = true;

                    try
                    {
                        ServiceUuidStartOffset = Int32.Parse(m.Groups[1].Value);
                        ServiceUuidEndOffset = Int32.Parse(m.Groups[2].Value);
                    }
                    catch (FormatException e)
                    {
                        throw new Exception("Cannot parse integer byte offset in term: " + term);
                    }

                    string serviceUuidString = m.Groups[3].Value;
                    // The width of the range decides the UUID form: two bytes are read as one hex
                    // number into ServiceUuid, sixteen bytes go into ServiceUuid128Bit, and any
                    // other width throws.
                    if (ServiceUuidEndOffset - ServiceUuidStartOffset + 1 == 2) {
                        try {
                            ServiceUuid = Convert.ToInt64(serviceUuidString, 16);
                        }
                        catch (FormatException e) {
                            throw new Exception("Cannot parse serviceUuid: " + serviceUuidString + " in term: " + term);
                        }
                    }
                    else if (ServiceUuidEndOffset - ServiceUuidStartOffset + 1 == 16) {
                        // Dashes are dropped first, so the value may be written in dashed UUID
                        // form or as 32 plain hex digits.
                        var uuidString = serviceUuidString.Replace("-","");
                        if (uuidString.Length != 32) {
                            throw new Exception("128-bit ServiceUuid must be 16 bytes long: " + serviceUuidString + " in term: " + term);
                        }
                        ServiceUuid128Bit = new byte[16];
                        for (var i = 0; i < 16; i++) {
                            var byteString = uuidString.Substring(i * 2, 2);
                            try {
                                // Bytes are stored in reverse order: the first hex pair of the
                                // text lands in index 15 and the last in index 0.
                                ServiceUuid128Bit[15 - i] = byte.Parse(byteString, NumberStyles.HexNumber);
                            }
                            catch (FormatException e) {
                                throw new Exception("Cannot parse serviceUuid byte " + byteString + " in term: " + term);
                            }
                        }


                    }
                    else {
                        throw new Exception("Cannot parse serviceUuid -- it must be 2 bytes or 16 bytes long: " + serviceUuidString + " in term: " + term);
                    }

                    m = m.NextMatch();
                }
                m = X_PATTERN.Match(term);
                while (m.Success) {
                    found = true;
                    // An x term only flags the parser as an extra-frame parser, which
                    // AddExtraDataParser requires.
                    mExtraFrame = true;
                    m = m.NextMatch();
                }


                if (!found) {
                    throw new Exception("Cannot parse beacon layout term: " + term);
                }
            }
            // Computed after all terms are read, because it needs the final end offsets.
            mLayoutSize = CalculateLayoutSize();


            return this;
        }

        /// <summary>
        /// Sets the flag and returns this for chaining.
        /// </summary>
        public BeaconParser SetAllowPduOverflow(bool allowPduOverflow) {
            AllowPduOverflow = allowPduOverflow;
            return this;
        }

        public string BeaconLayout { get; private set; }
        public int? PowerCorrection { get; private set; }


        /// <summary>
        /// Returns the highest end offset among identifiers, data fields, power and service UUID,
        /// plus one, because end offsets are inclusive; empty lists count as 0 and the type-code
        /// range is not considered. With EDDYSTONE_URL_LAYOUT, the highest end is 21 from i:4-21v,
        /// so the size is 22.
        /// </summary>
        private int CalculateLayoutSize() {
            //-- Compute the size of this packet.
            int lastEndOffset = 0;

            if (mIdentifierEndOffsets != null)
                lastEndOffset = Math.Max(lastEndOffset, mIdentifierEndOffsets.DefaultIfEmpty(0).Max());

            if (mDataEndOffsets != null)
                lastEndOffset = Math.Max(lastEndOffset, mDataEndOffsets.DefaultIfEmpty(0).Max());

            if (mPowerEndOffset != null && mPowerEndOffset > lastEndOffset)
                lastEndOffset = mPowerEndOffset.Value;

            if (ServiceUuidEndOffset != null && ServiceUuidEndOffset > lastEndOffset)
                lastEndOffset = ServiceUuidEndOffset.Value;

            return (int)(lastEndOffset + 1);
        }

        /// <summary>
        /// Accepts only non-null parsers whose layout had an x term; returns false otherwise, or
        /// when the same instance was already added.
        /// </summary>
        public bool AddExtraDataParser(BeaconParser extraDataParser) {
            if (extraDataParser != null && extraDataParser.mExtraFrame) {
                return this.extraParsers.Add(extraDataParser);
            }

            return false;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, high nibble first, so {0x02, 0x15} becomes
        /// "0215".
        /// </summary>
        protected static string BytesToHex(byte[] bytes) {
            char[] hexChars = new char[bytes.Length * 2];
            for (int j = 0; j < bytes.Length; j++) {
                var v = bytes[j] & 0xFF;
                hexChars[j * 2] = HEX_ARRAY[v >> 4];
                hexChars[j * 2 + 1] = HEX_ARRAY[v & 0x0F];
            }
            return new string(hexChars);
        }

        /**
         *  Convert a long value into a byte array
         * 
         * @param longValue The value to convert
         * @param length length of generated byte array
         * @param bigEndian whether to produce output in big endian (or little endian)
         * @return
         */
        public static byte[] LongToByteArray(long longValue, int length, bool bigEndian = true) {
            var array = new byte[length];
            for (int i = 0; i < length; i++) {
                int index = bigEndian ? i : (length - i - 1);
                // For output byte i, index picks which byte of the value goes there; big-endian
                // puts the most significant of the low length bytes first. Example: 0x0215 with
                // length 2 gives {0x02, 0x15}, and {0x15, 0x02} when little-endian. Higher bytes
                // of the value are dropped.
                long bitmask = 0xffL << ((length - index - 1) * 8);
                int bitshift = (length - index - 1) * 8;
                // The cast to byte keeps only the low eight bits, so a negative value such as -1
                // still yields 0xFF in every position despite the arithmetic shift.
                long partial = (longValue & bitmask) >> bitshift;

                array[i] = (byte)partial;
            }

            return array;
        }

        /// <summary>
        /// Compares expected against source from offset onward; returns false when fewer than
        /// expected.Length bytes remain, and true for an empty expected array.
        /// </summary>
        private bool ByteArraysMatch(byte[] source, int offset, byte[] expected) {
            //-- Follows pattern of the source, where check is made so that the
            //-- source array is the property being checked.
            var length = expected.Length;
            if ((source.Length - offset) < length)
                return false;

            for (int i = 0; i < length; i++) {
                if (source[offset + i] != expected[i])
                    return false;
            }

            return true;
        }

        private string ByteArrayToString(byte[] bytes) {
            // Null input yields an empty string; otherwise each byte is a lowercase hex pair,
            // separated by spaces, as in "02 15".
            var hexa = bytes?.Select(v => v.ToString("x2")) ?? Enumerable.Empty<string>();

            return string.Join(" ", hexa).Trim();
        }

        /// <summary>
        /// Formats value into a numeric output. If value greater than 4 bytes, output hex.
        /// </summary>
        /// <param name="byteBuffer"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="littleEndian"></param>
        /// <returns></returns>
        private string ByteArrayToFormattedString(byte[] byteBuffer, int startIndex, int endIndex, bool littleEndian) {
            var bytes = new byte[endIndex - startIndex + 1];

            // Copies the inclusive slice from startIndex to endIndex, reversing it for
            // little-endian fields so that bytes always holds the most significant byte first.
            if (littleEndian) {
                for (int i = 0; i <= (endIndex - startIndex); i++) {
                    bytes[i] = byteBuffer[startIndex + bytes.Length - 1 - i];
                }
            } else {
                for (int i = 0; i <= (endIndex - startIndex); i++) {
                    bytes[i] = byteBuffer[startIndex + i];
                }
            }

            var size = (endIndex - startIndex + 1);
            // Up to four bytes are summed as an unsigned big-endian number: {0x01, 0x02} gives
            // 1*256 + 2 = 258. Powers of 256 up to 256^3 are exact in a double.
            if (size < 5) {
                long sum = 0;
                for (var i = 0; i < bytes.Length; i++) {
                    long value = bytes[bytes.Length - i - 1] & 0xFF;
                    long f = (long)(Math.Pow(256, i * 1.0));
                    var add = value * f;
                    sum += add;
                }
                return sum.ToString();
            }
            var bytesHex = BytesToHex(bytes);
            // Sixteen bytes are shown in dashed 8-4-4-4-12 UUID form; other widths above four
            // bytes get a 0x prefix.
            if (bytes.Length == 16) {
                //-- Return UUID.
                var builder = new StringBuilder();
                builder.Append(bytesHex.Substring(0, 8));
                builder.Append("-");
                builder.Append(bytesHex.Substring(8, 4));
                builder.Append("-");
                builder.Append(bytesHex.Substring(12, 4));
                builder.Append("-");
                builder.Append(bytesHex.Substring(16, 4));
                builder.Append("-");
                builder.Append(bytesHex.Substring(20, 12));
                return builder.ToString();
            }

            return $"0x{bytesHex}";
        }

        /// <summary>
        /// Width in bytes of identifier n from its inclusive offsets, e.g. 16 for i:4-19; an index
        /// of IdentifierCount or more throws.
        /// </summary>
        public int IdentifierByteCount(int identifierNum) {
            return (mIdentifierEndOffsets[identifierNum] - mIdentifierStartOffsets[identifierNum]) + 1;
        }

        public int IdentifierCount => mIdentifierStartOffsets.Count;
        public int DataFieldCount => mDataStartOffsets.Count;

        /// <summary>
        /// Creates ScanFilter list from the matching beacon type code and code offset has been declared.
        /// </summary>
        public List<ScanFilterData> CreateScanFilterData(params Identifier[] identifiers) {
            var result = new List<ScanFilterData>();
            var parserIdentifier = MatchingBeaconTypeCode;
            var parserStartOffset = MatchingBeaconTypeCodeStartOffset;
            var parserEndOffset = MatchingBeaconTypeCodeEndOffset;
            // The type code becomes a big-endian array as wide as its m range, so 0x0215 over
            // bytes 2-3 becomes {0x02, 0x15}; with no m term, the width is 1 and the byte is 0xFF.
            var parserIdentifierBytes = LongToByteArray(parserIdentifier, (parserEndOffset - parserStartOffset) + 1);

            // Identifiers are taken by position (proximity, major, minor), and missing ones stay
            // null.
            var proximityId = identifiers.Length > 0 ? identifiers[0] : null;
            var major = identifiers.Length > 1 ? identifiers[1] : null;
            var minor = identifiers.Length > 2 ? identifiers[2] : null;

            // iBeacon
            if (proximityId != null && MatchingBeaconTypeCode == 0x0215) {
                foreach (var manufacturer in HardwareAssistManufacturers) {
                    var filterData = new ScanFilterData() { manufacturer =  manufacturer };

                    // Filter layout: bytes 0-1 hold the type code, 2-17 the proximity identifier,
                    // 18-19 the major and 20-21 the minor, so the length grows from 18 to 20 with
                    // a major and to 22 with a minor.
                    var bytesLength = 18;
                    if (major != null) {
                        bytesLength = 20;
                    }
                    if (minor != null) {
                        // 2 + 16 + 2 major + 2 minor = 22 bytes
                        bytesLength = 22;
                    }
                    // Allocate byte array filter with the proper number of bytes
                    filterData.filter = new byte[bytesLength];

                    // Add the perfect matching beacon code into the scan filter
                    filterData.filter[0] = parserIdentifierBytes[0];
                    filterData.filter[1] = parserIdentifierBytes[1];

                    // Add UUID in the filter
                    byte[] bytes;
                    if (proximityId != null) {
                        // Identifier bytes are copied in the order ToByteArray returns them,
                        // starting at filter index 2.
                        bytes = proximityId.ToByteArray();
                        for (var i = 0; i < bytes.Length; i++) {
                            filterData.filter[i + 2] = bytes[i];
                        }
                    }

                    if (major != null) {
                        bytes = major.ToByteArray();
                        for (var i = 0; i < bytes.Length; i++) {
                            filterData.filter[i + 18] = bytes[i];
                        }
                    }

                    if (minor != null) {
                        bytes = minor.ToByteArray();
                        for (var i = 0; i < bytes.Length; i++) {
                            filterData.filter[i + 20] = bytes[i];
                        }
                    }

                    // Every filter byte is masked 0xFF, so each supplied field must match exactly.
                    filterData.mask = new byte[bytesLength];
                    // Enforce manufacturer byte, iBeacon type prefix and enforce identifiers to be matching perfectly
                    for (var i = 0; i < bytesLength; i++) {
                        filterData.mask[i] = byte.MaxValue;
                    }

                    filterData.serviceUuid = null;
                    filterData.serviceUuid128Bit = new byte[0];

                    result.Add(filterData);
                    // Returns inside the loop, so this branch yields a filter only for the first
                    // manufacturer in HardwareAssistManufacturers.
                    return result;
                }
            }

            // Generic path: builds one filter per manufacturer that checks only the type code.
            // Layout offset i maps to filter index i - 2, and bytes from offset 2 up to the code
            // start are masked 0. For ALTBEACON_LAYOUT (m:2-3=beac), this gives filter {0xbe,
            // 0xac} and mask {0xFF, 0xFF}. An end offset below 2 leaves the filter and mask empty.
            foreach (var manufacturer in HardwareAssistManufacturers) {
                var filterData = new ScanFilterData();
                var length = parserEndOffset + 1 - 2;
                var filter = new byte[0];
                var mask = new byte[0];
                if (length > 0) {
                    filter = new byte[length];
                    mask = new byte[length];
                    for (var i = 2; i <= parserEndOffset; i++) {
                        var arrayOffset = i - 2;
                        if (i < parserStartOffset) {
                            filter[arrayOffset] = 0x00;
                            mask[arrayOffset] = 0x00;
                        } else {
                            filter[arrayOffset] = parserIdentifierBytes[i - parserStartOffset];
                            mask[arrayOffset] = 0xFF;
                        }
                    }
                }
                filterData.manufacturer = manufacturer;
                filterData.filter = filter;
                filterData.mask = mask;
                // Service UUID fields are copied from the layout, so a caller can build a
                // service-UUID filter instead of a manufacturer-data one.
                filterData.serviceUuid = ServiceUuid;
                filterData.serviceUuid128Bit = ServiceUuid128Bit;
                result.Add(filterData);
            }

            return result;
        }


        /// <summary>
        /// Holds one filter description; the defaults are a null 16-bit UUID and empty arrays, so
        /// callers can test lengths without null checks.
        /// </summary>
        public class ScanFilterData {
            public long? serviceUuid { get; set; } = null;
            public int manufacturer { get; set; }
            public byte[] serviceUuid128Bit { get; set; } = new byte[0];
            public byte[] filter { get; set; } = new byte[0];
            public byte[] mask { get; set; } = new byte[0];
        }
    }
}
