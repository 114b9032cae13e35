// Stand-in for the maker's library (not in the repository): conversion of command-line words.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    public static class ParameterConverter
    {
        public static byte[] ToBytes(this string value) => throw new NotImplementedException();
        public static string ToFilePath(this string value) => throw new NotImplementedException();
        public static T ToEnum<T>(this string value, IReadOnlyDictionary<string, T> names) => throw new NotImplementedException();
        public static int ToInteger(this string value) => throw new NotImplementedException();
        public static int ToIntegerWithUnit(this string value) => throw new NotImplementedException();
        public static int ToIntegerWithFloatingPoint(this string value, int multiplier) => throw new NotImplementedException();
        public static double ToDouble(this string value) => throw new NotImplementedException();
        public static uint ToAddress(this string value) => throw new NotImplementedException();
        public static AddressRange ToAddressRange(this string value) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> ToAddressRangeList(this string value) => throw new NotImplementedException();
        public static uint[] ToUIntArray(this string value) => throw new NotImplementedException();
        public static int[] ToIntegerArray(this string value) => throw new NotImplementedException();
    }
}
