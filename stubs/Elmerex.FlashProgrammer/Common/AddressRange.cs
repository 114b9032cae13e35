// Stand-in for the maker's library (not in the repository): address ranges and their rules.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common
{
    /// <summary>
    /// An address range whose end is inclusive.
    /// </summary>
    public readonly struct AddressRange
    {
        public AddressRange(uint start, uint end)
        {
            Start = start;
            End = end;
        }

        public uint Start { get; }
        public uint End { get; }
        public long Size => (long)End - Start + 1;
    }

    public static class AddressRangeExtensions
    {
        public static IEnumerable<AddressRange> FilterAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> include) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> RemoveAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> exclude) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> SortAndMerge(this IEnumerable<AddressRange> ranges) => throw new NotImplementedException();
        public static IEnumerable<uint> ToUIntList(this AddressRange range) => throw new NotImplementedException();
        public static IEnumerable<uint> ToUIntList(this IEnumerable<AddressRange> ranges) => throw new NotImplementedException();
    }
}
