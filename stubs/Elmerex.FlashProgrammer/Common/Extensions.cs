// Stand-in for the maker's library (not in the repository): small extensions used across the CLI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elmerex.FlashProgrammer.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's Description attribute, else the member's name.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            // Several enums give one value two names (COM/UART, FINE/Fine, the OptionDataType
            // pairs) and ToString() may return either, so the attribute is looked up by value
            // among all the fields: whichever name carries it, every alias prints the same.
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!value.Equals(field.GetValue(null)))
                {
                    continue;
                }

                var attribute = field.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }

            return value.ToString();
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// string.IsNullOrWhiteSpace with instance-call syntax; null is allowed.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The display form of a path or name: null stays null, and with trim set the surrounding
        /// blanks are removed.
        /// </summary>
        public static string DP(this string value, bool trim = false)
        {
            if (value == null)
            {
                return null;
            }

            return trim ? value.Trim() : value;
        }

        /// <summary>
        /// Splits at the first separator: "e2:1234" gives ("e2", "1234"). Without a separator the
        /// second part is "" rather than null, so callers can test it like any unset text.
        /// </summary>
        public static (string, string) ForceSplit(this string value, char separator)
        {
            int index = value.IndexOf(separator);
            if (index < 0)
            {
                return (value, "");
            }

            return (value.Substring(0, index), value.Substring(index + 1));
        }
    }

    public static class ValueExtensions
    {
        /// <summary>
        /// True when min &lt;= value &lt;= max (both ends inclusive).
        /// </summary>
        public static bool IsInRange(this int value, int min, int max)
        {
            return min <= value && value <= max;
        }

        public static string ToYesNoString(this bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// A size in the largest unit that divides it exactly, e.g. 0x8000 -> "32 KB", 64 -> "64
        /// bytes", so block sizes are never shown rounded.
        /// </summary>
        public static string ToByteSizeWithUnit(this uint size)
        {
            const uint KB = 1024;
            const uint MB = 1024 * 1024;

            if (size != 0 && size % MB == 0)
            {
                return $"{size / MB} MB";
            }

            if (size != 0 && size % KB == 0)
            {
                return $"{size / KB} KB";
            }

            return $"{size} bytes";
        }

        public static bool IsAny<T>(this T value, IEnumerable<T> candidates)
        {
            return candidates.Contains(value);
        }
    }

    public static class SequenceExtensions
    {
        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Sets the value, overwriting one that is already there (the last one given wins).
        /// </summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Pads on the left up to totalLength; data that is already as long or longer is returned
        /// unchanged, so the caller can still see that it was too long.
        /// </summary>
        public static byte[] PadLeft(this byte[] data, int totalLength, byte padValue)
        {
            if (data.Length >= totalLength)
            {
                return data;
            }

            var result = new byte[totalLength];
            int padLength = totalLength - data.Length;
            for (int i = 0; i < padLength; i++)
            {
                result[i] = padValue;
            }

            Array.Copy(data, 0, result, padLength, data.Length);
            return result;
        }
    }
}
