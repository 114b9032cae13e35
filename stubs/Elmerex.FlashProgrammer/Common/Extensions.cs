// Stand-in for the maker's library (not in the repository): small extensions used across the CLI.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common
{
    public static class EnumExtensions
    {
        public static string DisplayName(this Enum value) => throw new NotImplementedException();
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => throw new NotImplementedException();
        public static string DP(this string value, bool flag = false) => throw new NotImplementedException();
        public static (string, string) ForceSplit(this string value, char separator) => throw new NotImplementedException();
    }

    public static class ValueExtensions
    {
        public static bool IsInRange(this int value, int min, int max) => throw new NotImplementedException();
        public static string ToYesNoString(this bool value) => throw new NotImplementedException();
        public static string ToByteSizeWithUnit(this uint size) => throw new NotImplementedException();
        public static bool IsAny<T>(this T value, IEnumerable<T> candidates) => throw new NotImplementedException();
    }

    public static class SequenceExtensions
    {
        public static bool Empty<T>(this IEnumerable<T> source) => throw new NotImplementedException();
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => throw new NotImplementedException();
        public static byte[] PadLeft(this byte[] data, int totalLength, byte padValue) => throw new NotImplementedException();
    }
}
