// Stand-in for the maker's library (not in the repository): conversion of command-line words.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    /// <summary>
    /// Turns command-line words into values. A word that does not convert throws an
    /// ArgumentException with Messages.Cli.InvalidValue of the whole word. Numbers are read the
    /// same on every machine (invariant culture).
    /// </summary>
    public static class ParameterConverter
    {
        /// <summary>
        /// Hex data with or without "0x": "0x11223344" and "11223344" give 11 22 33 44. Two digits
        /// make a byte, so an odd count is refused rather than guessing where the lone digit goes.
        /// </summary>
        public static byte[] ToBytes(this string value)
        {
            string digits = StripHexPrefix(value);
            if (digits.Length == 0 || digits.Length % 2 != 0 || !digits.All(Uri.IsHexDigit))
            {
                throw Invalid(value);
            }

            return Convert.FromHexString(digits);
        }

        /// <summary>
        /// The full path; a blank word stays as it is, since callers use "" for "not given".
        /// </summary>
        public static string ToFilePath(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? value : Path.GetFullPath(value);
        }

        /// <summary>
        /// Looks a word up in a name table; case does not matter.
        /// </summary>
        public static T ToEnum<T>(this string value, IReadOnlyDictionary<string, T> names)
        {
            if (value != null)
            {
                if (names.TryGetValue(value, out var exact))
                {
                    return exact;
                }

                foreach (var pair in names)
                {
                    if (string.Equals(pair.Key, value, StringComparison.OrdinalIgnoreCase))
                    {
                        return pair.Value;
                    }
                }
            }

            throw Invalid(value);
        }

        /// <summary>
        /// A decimal number, or hex with "0x".
        /// </summary>
        public static int ToInteger(this string value)
        {
            return TryParseInteger(value, out int result) ? result : throw Invalid(value);
        }

        /// <summary>
        /// A whole number with an optional K (x1000) or M (x1000000): "500K", "1M", "115200";
        /// blank gives 0 (not given).
        /// </summary>
        public static int ToIntegerWithUnit(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            long multiplier = 1;
            string number = value;
            char unit = char.ToUpperInvariant(value[value.Length - 1]);
            if (unit == 'K' || unit == 'M')
            {
                multiplier = unit == 'K' ? 1000 : 1000000;
                number = value.Substring(0, value.Length - 1);
            }

            if (!long.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out long result)
                || result > int.MaxValue / multiplier)
            {
                throw Invalid(value);
            }

            return (int)(result * multiplier);
        }

        /// <summary>
        /// A decimal fraction times multiplier: ("12.5", 1000000) gives 12500000; blank gives 0.
        /// </summary>
        public static int ToIntegerWithFloatingPoint(this string value, int multiplier)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            // decimal keeps "12.5" exact, where a double could turn it into 12499999.
            if (!decimal.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal number))
            {
                throw Invalid(value);
            }

            // Checked before multiplying as well, so a huge word cannot overflow the decimal.
            decimal result = number > int.MaxValue ? decimal.MaxValue : Math.Round(number * multiplier);
            if (result > int.MaxValue)
            {
                throw Invalid(value);
            }

            return (int)result;
        }

        /// <summary>
        /// A decimal number such as "3.3"; blank gives 0.
        /// </summary>
        public static double ToDouble(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) || !double.IsFinite(result))
            {
                throw Invalid(value);
            }

            return result;
        }

        /// <summary>
        /// A 32-bit address in hex, with or without "0x".
        /// </summary>
        public static uint ToAddress(this string value)
        {
            return TryParseHex(value, out uint result) ? result : throw Invalid(value);
        }

        /// <summary>
        /// "start,end", both hex and the end inclusive; the end may not lie below the start.
        /// </summary>
        public static AddressRange ToAddressRange(this string value)
        {
            var ranges = ParseRanges(value);
            if (ranges.Count != 1)
            {
                throw Invalid(value);
            }

            return ranges[0];
        }

        /// <summary>
        /// "s1,e1,s2,e2,...": pairs as in ToAddressRange.
        /// </summary>
        public static IEnumerable<AddressRange> ToAddressRangeList(this string value)
        {
            return ParseRanges(value);
        }

        /// <summary>
        /// Comma-separated hex words: "0x11223344,55667788".
        /// </summary>
        public static uint[] ToUIntArray(this string value)
        {
            return ParseList<uint>(value, TryParseHex);
        }

        /// <summary>
        /// Comma-separated integers, each as ToInteger reads it.
        /// </summary>
        public static int[] ToIntegerArray(this string value)
        {
            return ParseList<int>(value, TryParseInteger);
        }

        private delegate bool TryParse<T>(string word, out T result);

        /// <summary>
        /// Each comma-separated word read with the parser; one bad word rejects the whole list.
        /// </summary>
        private static T[] ParseList<T>(string value, TryParse<T> parse)
        {
            var words = SplitList(value);
            var result = new T[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                if (!parse(words[i], out result[i]))
                {
                    throw Invalid(value);
                }
            }

            return result;
        }

        private static List<AddressRange> ParseRanges(string value)
        {
            var words = SplitList(value);
            if (words.Length == 0 || words.Length % 2 != 0)
            {
                throw Invalid(value);
            }

            var ranges = new List<AddressRange>();
            for (int i = 0; i < words.Length; i += 2)
            {
                if (!TryParseHex(words[i], out uint start) || !TryParseHex(words[i + 1], out uint end) || end < start)
                {
                    throw Invalid(value);
                }

                ranges.Add(new AddressRange(start, end));
            }

            return ranges;
        }

        private static string[] SplitList(string value)
        {
            return value == null ? Array.Empty<string>() : value.Split(',');
        }

        private static string StripHexPrefix(string value)
        {
            value ??= "";
            return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value;
        }

        private static bool TryParseHex(string value, out uint result)
        {
            // AllowHexSpecifier alone takes digits only: no sign, no blanks, no second prefix.
            return uint.TryParse(StripHexPrefix(value), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result);
        }

        private static bool TryParseInteger(string value, out int result)
        {
            result = 0;
            if (value != null && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // Read as unsigned first: as int, "0xFFFFFFFF" would quietly become -1.
                if (!TryParseHex(value, out uint hex) || hex > int.MaxValue)
                {
                    return false;
                }

                result = (int)hex;
                return true;
            }

            return int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result);
        }

        private static ArgumentException Invalid(string value)
        {
            return new ArgumentException(Messages.Cli.InvalidValue(value));
        }
    }
}
