using Android.Bluetooth;
using Java.Util;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElvaTo.Lib.Droid.Helpers.BLE
{


    /// <summary>
    /// Stores and formats beacon identifiers. Primarily used by AltBeacon library to 
    /// store Eddystone namespace and instance and iBeacon UUID, major and minor.
    /// </summary>
    public class Identifier : IComparable<Identifier>
    {

        private const int MAX_INTEGER = 0xffff;

        private static readonly Regex HEX_PATTERN = new Regex("^0x[0-9A-Fa-f]*$");
        private static readonly Regex HEX_PATTERN_NO_PREFIX = new Regex("^[0-9A-Fa-f]*$");
        private static readonly Regex DECIMAL_PATTERN = new Regex("^(0|[1-9][0-9]*)$"); // no leading zeros allowed
        private static readonly Regex UUID_PATTERN = new Regex("^[0-9A-Fa-f]{8}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{4}-?[0-9A-Fa-f]{12}$");
        private static readonly char[] HEX_DIGITS = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

        private readonly byte[] mValue;

        /// <summary>
        /// Constructs an <c>Identifier</c> from a string value.  Tries to infer the type of the 
        /// <c>Identifier</c>(e.g. if it is a UUID, or integer) and then calls the appropriate 
        /// factory method to build it.
        /// 
        /// If the string conforms to a valid UUID format, <code>parseGuid()</code> will be called;
        /// if the hexidecimal format with the "0x" prefix, <code>parseHex(0) will be called;
        /// if an integer value without leading zeros, <code>fromInt()</code> will be called.  Otherwise
        /// an exception will be thrown.
        /// 
        /// If the stringValue represents an integer and a desiredByteLength is 0 (both unspecified or explicit), the stringValue  will always
        /// be represented by 2 bytes which can represent 0xffff (65,535) possible values. If you need
        /// to create a 4-byte integer identifier, use <code>fromLong</code> or <code>fromBytes</code>
        /// instead.
        /// </summary>
        /// <param name="stringValue">the string to be used to construct the <c>Identifier</c></param>
        /// <returns>constructed <c>Identifier</c> from the string value</returns>
        /// <exception cref="ArgumentNullException">if the <c>stringValue</c> is <c>null</c></exception>
        /// <exception cref="FormatException">if the stringValue is in an unrecognized format like a badly
        /// formatted UUID or hexidecimal string with a 0x prefix</exception>
        public static Identifier Parse(String stringValue, int desiredByteLength = -1)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException("Identifiers cannot be constructed from null pointers but \"stringValue\" is null.");
            }

            // Guid.TryParse runs first, so any string the platform accepts as a GUID becomes a
            // 16-byte identifier and never reaches the hex or decimal branches.
            if (Guid.TryParse(stringValue, out var result))
            {
                return ParseGuid(result);
            }
            else if (HEX_PATTERN.IsMatch(stringValue))
            {
                // Only the digits after "0x" are passed on; "0x" alone yields an empty,
                // zero-length identifier unless desiredByteLength pads it.
                return ParseHex(stringValue.Substring(2), desiredByteLength);
            }
            else if (UUID_PATTERN.IsMatch(stringValue))
            {
                // Dashes are stripped so the dashless and dashed forms give the same bytes.
                return ParseHex(stringValue.Replace("-", ""), desiredByteLength);
            }
            else if (DECIMAL_PATTERN.IsMatch(stringValue))
            {
                // A decimal too large for long becomes -1, which FromInt rejects with
                // ArgumentException; FromLong turns it into all 0xFF bytes instead.
                var zz = long.TryParse(stringValue, out var mytest);
                var myint = zz ? mytest : -1;

                // The default of -1, 0 and 2 all give a 2-byte value, so "70000" fails here even
                // though it matched the decimal pattern.
                if (desiredByteLength <= 0 || desiredByteLength == 2)
                {
                    return Identifier.FromInt((int)Math.Min(myint, int.MaxValue));
                }
                else
                {
                    return Identifier.FromLong(myint, desiredByteLength);
                }

            }
            else if (HEX_PATTERN_NO_PREFIX.IsMatch(stringValue))
            {
                return ParseHex(stringValue, desiredByteLength);
            }

            // Also reached for the empty string? No: the empty string matches the unprefixed hex
            // pattern, so only non-hex text lands here.
            throw new FormatException("Unable to parse Identifier.");
        }

        /// <summary>
        /// Constructs an <c>Identifier</c> from a UUID type basted on the hexidecimal
        /// string value in the UUID, eliminating any dashes that may be present.
        /// </summary>
        /// <param name="identifier">the UUID as an <c>Identifier</c></param>
        /// <returns>constructed <c>Identifier</c> from the string value</returns>
        /// <exception cref="ArgumentNullException">if the <c>stringValue</c> is <c>null</c></exception>
        public static Identifier ParseGuid(Guid identifier)
        {
            return ParseHex(identifier.ToString("N"));
        }

        /// <summary>
        /// Constructs an <c>Identifier</c> based on a string that is in hexidecimal format with
        /// an optional "0x" prefix.
        /// </summary>
        /// <param name="identifierString">hexidecimal string with an optional "0x" prefix</param>
        /// <returns>the constructed <c>Identifier</c></returns>
        /// <exception cref="ArgumentNullException">if the <c>identifierString</c> is <c>null</c></exception>
        private static Identifier ParseHex(string identifierString, int desiredByteLength = -1)
        {
            // An odd digit count gets a leading "0" so every byte has two digits, e.g. "abc"
            // becomes "0ABC", giving 0x0A 0xBC.
            var prefix = identifierString.Length % 2 == 0 ? "" : "0";
            identifierString = prefix + identifierString.ToUpper();

            // A longer value keeps its rightmost (least significant) bytes: "123456" with length 2
            // becomes "3456".
            if (desiredByteLength > 0 && desiredByteLength < identifierString.Length / 2)
            {
                identifierString = identifierString.Substring(identifierString.Length - desiredByteLength * 2);
            }

            // A shorter value is padded on the left, so the number is kept and only its width
            // grows: "AB" with length 3 gives 00 00 AB.
            if (desiredByteLength > 0 && desiredByteLength > identifierString.Length / 2)
            {
                //padding with zeroes to the left if required
                identifierString = identifierString.PadLeft(desiredByteLength * 2, '0');
            }

            byte[] bytes = new byte[identifierString.Length / 2];

            for (int x = 0; x < identifierString.Length; x += 2)
            {
                bytes[x / 2] = (byte)(
                        ((Convert.ToInt32(identifierString[x].ToString(), 16)) << 4) +
                        (Convert.ToInt32(identifierString[x + 1].ToString(), 16))
                    );
            }

            return new Identifier(bytes);
        }

        public static byte[] HexStringToByteArray(String s)
        {
            var len = s.Length;
            var data = new byte[len / 2];
            return data;
        }

        /// <summary>
        /// Construct an <c>Identifier</c> from a long value with a given desired byte length.
        /// Be aware this is treated at most as a 8 byte integer.
        /// </summary>
        /// <param name="longValue">the long value (or integer) of the identifier</param>
        /// <param name="desiredByteLength">the desired byte length of the identifier</param>
        /// <returns>the constructed <c>Identifier</c></returns>
        public static Identifier FromLong(long longValue, int desiredByteLength)
        {
            if (desiredByteLength < 0)
            {
                throw new ArgumentException("Identifier length must be > 0.");
            }

            // A desiredByteLength of 0 passes the check and gives an empty identifier.
            var bytes = new byte[desiredByteLength];

            // Bytes are filled from the end, so the result is big-endian; higher bytes beyond the
            // length are dropped, e.g. 0x12345 in 2 bytes gives 23 45.
            for (int i = desiredByteLength - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(longValue & (byte)0xFF);
                longValue >>= 8;
            }

            return new Identifier(bytes);
        }

        /// <summary>
        /// Constructs an <c>Identifier</c> from an integer value between 0 and {@link #MAX_INTEGER}
        /// (inclusive).  The <c>Identifier</c> is backed by a byte array of length 2, and thus always
        /// have a length of 2.
        /// </summary>
        /// <param name="intValue">the integer value which must be greater than or equal to 0 and less
        /// than or equal to {@link #MAX_INTEGER}</param>
        /// <returns>the constructed Identifier</returns>
        /// <exception cref="ArgumentException">if the <c>intValue</c> is not within required
        /// range</exception>
        public static Identifier FromInt(int intValue)
        {
            // The range 0..0xFFFF is exactly what two unsigned bytes hold, so the array is always
            // 2 bytes long.
            if (intValue < 0 || intValue > MAX_INTEGER)
            {

                throw new ArgumentException(string.Format("Identifiers can only be constructed from integers between 0 and {0} (inclusive).", MAX_INTEGER));
            }

            var bytes = new byte[]
            {
                (byte)(intValue >> 8),
                (byte)(intValue >> 0)
            };

            return new Identifier(bytes);
        }

        /// <summary>
        /// Constructs an <c>Identifier</c> from a sequence of <c>byte</c>s in this
        /// <c>Identifier</c>'s byte array.  If the <c>littleEndian</c> flag is set the
        /// <c>byte</c> sequence declared by the <c>start</c> and <c>end</c> indices will be
        /// reversed when constructing the <c>Identifier</c>.  Thus byte sequences from the
        /// BluetoothBeacon air interface as such as <code>{00, 01, 02, 03}</code> and
        /// </code>{03, 02, 01, 00}</code> would result in two identical <c>Identifier</c>s with
        /// the value of <code>{00, 01, 02, 03}</code>
        /// </summary>
        /// <param name="bytes">the inital array of <c>byte</c>s</param>
        /// <param name="start">the index with the original byte array at which the initial value
        /// begins (inclusive)</param>
        /// <param name="end">the index with the original byte array at which the initial value
        /// ends (exclusive)</param>
        /// <param name="littleEndian">a flag indicating if the <c>Identifier</c> should be
        /// constructed per the BluetoothBeacon spec (big endian) or reversed (treated as a little
        /// endian value).  Pass true if the sequence between the start and end are to be treated as
        /// "little endian."</param>
        /// <returns>the new <c>Identifier</c></returns>
        /// <exception cref="ArgumentNullException">if the<c>value</c> is <c>null</c></exception>
        /// <exception cref="ArgumentOutOfRangeException">if the indices were outside the bounds of the byte array.</exception>
        /// <exception cref="ArgumentException">if the <c>start</c> is greater than the <c>end</c></exception>
        public static Identifier FromBytes(byte[] bytes, int start, int end, bool littleEndian)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("Identifiers cannot be constructed from null pointers but \"bytes\" is null.");
            }

            if (start < 0 || start > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("start < 0 || start > bytes.length");
            }

            // No lower check is needed for end, since start > end is rejected below and start is
            // already at least 0.
            if (end > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("end > bytes.length");
            }

            if (start > end)
            {
                throw new ArgumentException("start > end");
            }

            // start == end is allowed and yields an empty identifier.
            var newBytes = bytes.Skip(start).Take(end - start);
            if (littleEndian)
            {
                newBytes = newBytes.Reverse();
            }


            return new Identifier(newBytes.ToArray());
        }

        protected Identifier(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("Identifiers cannot be constructed from null pointers but \"value\" is null.");
            }

            // The array is kept as given, not copied, so a caller that still holds it can change
            // this identifier.
            mValue = value;
        }

        /// <summary>
        /// Returns a string representation of the backing byte array.  Integers will be converted
        /// to a string (base 10), but other values will be encoded as a hexidecimal string with a
        /// "0x" prefix.
        /// 
        /// </summary>
        /// <returns>the string representation of the backing byte array</returns>
        public override String ToString()
        {
            // Any 2-byte identifier prints as a decimal number, so 0x00FF prints as "255", not as
            // hex.
            if (mValue.Length == 2)
            {
                return ToInt().ToString();
            }

            // 16-byte values print in UUID form through ToUuid; every other length, including 0,
            // prints as "0x" hex.
            if (mValue.Length == 16)
            {
                return ToUuid().ToString();
            }

            return ToHexString();
        }

        /// <summary>
        /// Provides an integer value for the Identifier
        /// </summary>
        /// <returns>an interger value for the Identifier</returns>
        /// <exception cref="NotSupportedException">if the backing byte array has a byte length
        /// greater than 2</exception>
        public int ToInt()
        {
            if (mValue.Length > 2)
            {
                throw new NotSupportedException("Only supported for Identifiers with max byte length of 2");
            }

            int value = 0;
            for (int i = 0; i < mValue.Length; i++)
            {
                // Bytes are read big-endian: {0x01, 0x02} gives 258, and a single byte gives its
                // own value.
                value |= ((mValue[i] & 0xff) << (((mValue.Length - i) - 1) * 8));
            }

            return value;
        }

        /// <summary>
        /// The number of bytes that back this Identifier
        /// </summary>
        public int ByteCount => mValue.Length;

        /// <summary>
        /// Provides a string representation of this Identifier with a hexidecimal string and a "0x"
        /// prefix.
        /// 
        /// </summary>
        /// <returns>a string representation of this Identifier with a hexidecimal string and a "0x"
        ///         prefix</returns>
        public String ToHexString()
        {
            var length = mValue.Length;
            // Two characters per byte plus two for the "0x" prefix.
            var chars = new char[length * 2 + 2];

            chars[0] = '0';
            chars[1] = 'x';
            int q = 0;
            int i = 2;

            for (; q < length; q++)
            {
                chars[i++] = (char)(HEX_DIGITS[(0xF0 & mValue[q]) >> 4]);
                chars[i++] = (char)(HEX_DIGITS[0x0F & mValue[q]]);
            }

            return new String(chars);
        }

        /// <summary>
        /// If the backing byte array has byte length of 16, this will return a UUID class
        /// constructed from those bytes
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">if the <c>ByteCount</c> is not 16</exception>
        public UUID ToUuid()
        {
            if (mValue.Length != 16)
            {
                throw new NotSupportedException(
                        "Only Identifiers backed by a byte array with length of exactly 16 can be UUIDs.");
            }

            long[] longs = new long[2];
            // Each 8-byte half is read big-endian, matching the byte order used elsewhere in
            // this class.
            for (int i = 0; i < 16; i++)
            {
                longs[i / 8] = (longs[i / 8] << 8) | mValue[i];
            }

            return new UUID(longs[0], longs[1]);
        }

        /// <summary>
        /// Provides a copy of the backing byte array
        /// </summary>
        /// <returns>the backing byte array</returns>
        public byte[] ToByteArray()
        {
            return mValue.Clone() as byte[];
        }

        /// <summary>
        /// Compares this Identifier to another Identifier based on their backing byte arrays.  If their
        /// length is different, the longer byte array is "greater than" the shorter one.  If the
        /// length of the two byte arrays are the same, the values in the array are compared byte by
        /// byte with increasing index until a difference is found or the array is exhausted.
        /// </summary>
        ///
        /// <returns>negative value if this Identifier is less than the other Identifier, zero if they are equal, or a positive value if this Identifier is greater than the other Identifier</returns>
        /// <exception cref="NullReferenceException">  if the <c>that<c/c> value is null</c></exception>
        public int CompareTo(Identifier that)
        {
            // Length is compared before content, so any 3-byte identifier sorts after every 2-byte
            // one regardless of value.
            if (mValue.Length != that.mValue.Length)
            {
                return mValue.Length < that.mValue.Length ? -1 : 1;
            }

            for (int i = 0; i < mValue.Length; i++)
            {
                if (mValue[i] != that.mValue[i])
                {
                    // byte is unsigned in C#, so 0x80 compares greater than 0x7F.
                    return ((mValue[i]) < (that.mValue[i])) ? -1 : 1;
                }
            }

            return 0;
        }
    }

}
