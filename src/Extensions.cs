using System;
using System.Net;
using System.Net.Sockets;

namespace RalveLin
{
    /// <summary>
    /// Parsing helpers shared by the state classes; each returns a fallback instead of throwing on
    /// bad device text, except the uint ParseEnum.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Truncates a string to max length unless it is shorter than max length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        internal static string Truncate(this string value, int maxLength)
        {
            // Null and empty input come back unchanged, so a null input stays null instead of
            // becoming an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The length test applies to the trimmed text, so padding never counts toward
            // maxLength; "  abc  " with maxLength 3 returns "abc".
            if (value.Trim().Length > maxLength)
            {
                return value.Trim().Substring(0, maxLength);
            }
            else
            {
                return value.Trim();
            }
        }

        /// <summary>
        /// Converts from a string to an enum of the appropriate type, doing case-insensitive matching.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="noMatch">An enum value to return if the value string is not parsable. Defaults to default(T).</param>
        /// <returns></returns>
        internal static T ParseEnum<T>(this string value, T noMatch = default) where T : struct
        {
            // The TryParse result is ignored on purpose; when parsing fails, result is default(T),
            // and the IsDefined check below decides the outcome.
            Enum.TryParse(value, true, out T result);

            // Rejects numbers that parse but name no member; "99" parses into T, yet is not
            // defined, so noMatch is returned.
            if (Enum.IsDefined(typeof(T), result) == false)
            {
                return noMatch;
            }

            return result;
        }

        /// <summary>
        /// Converts from a uint of indeterminant base to an enum of the appropriate type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="noMatch">An enum value to return if the value is not a defined member. Defaults to default(T).</param>
        /// <returns></returns>
        internal static T ParseEnum<T>(this uint value, T noMatch = default) where T : struct
        {
            // Enum.Parse throws on text it cannot read, unlike the string overload, but the
            // decimal text of a uint always reads as a number.
            var result = (T)Enum.Parse(typeof(T), value.ToString(), true);

            if (Enum.IsDefined(typeof(T), result) == false)
            {
                return noMatch;
            }

            return result;
        }

        /// <summary>
        /// Converts from string to uint. Returns 0 if value string is not parsable.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static uint ParseUInt(this string value)
        {
            // Negative, overflowing, empty and null input all give 0, so a device reading of 0 and
            // a bad reading look the same.
            if(uint.TryParse(value, out uint result))
            {
                return result;
            }

            return 0;
        }
        
        /// <summary>
        /// Converts from hexadecimal string representation to uint. Returns 0 if value string is not parsable.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static uint ParseHexUInt(this string value)
        {
            // HexNumber allows no "0x" prefix, so "0x1F" gives 0 while "1F" gives 31.
            if(uint.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out uint result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Converts from string to ushort. Returns 0 if value string is not parsable.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static ushort ParseUShort(this string value)
        {
            // Values above 65535 fail and give 0 rather than being clamped.
            if(ushort.TryParse(value, out ushort result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Parse 1, ON or TRUE into true, any other will result in false.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool ParseBool(this string value)
        {
            // "1" is compared exactly, while "on" and "true" match in any case; a null value
            // throws at the ToUpper call.
            return (value == "1" || value.ToUpper() == "ON" || value.ToUpper() == "TRUE");
        }

        /// <summary>
        /// Parses an ip address string and returns its normalized string form. Returns the string form of IPAddress.None if not parsable.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        internal static string ParseIpAddress(this string address)
        {
            if(!IPAddress.TryParse(address, out IPAddress ipAddress))
            {
                // Because that text equals the broadcast address, IsNotValidIpAddress also reports
                // it as not valid.
                return IPAddress.None.ToString();
            }

            // Returns the normalized form, so property comparisons see the same text for equal
            // addresses.
            return ipAddress.ToString();
        }

        internal static bool IsNotValidIpAddress(this string address)
        {
            if (!IPAddress.TryParse(address, out IPAddress ipAddress))
            {
                return true;
            }

            var notIPv4 = !ipAddress.AddressFamily.Equals(AddressFamily.InterNetwork);
            var anyAddress = ipAddress.Equals(IPAddress.Any);
            var broadcastAddress = ipAddress.Equals(IPAddress.Broadcast);
            return (notIPv4 || anyAddress || broadcastAddress);
        }
    }
}
