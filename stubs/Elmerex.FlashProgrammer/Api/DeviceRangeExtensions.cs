// Stand-in for the maker's library (not in the repository): range rules that depend on the
// device's memory map.
using System;
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Common;

namespace Elmerex.FlashProgrammer.Api
{
    public static class DeviceRangeExtensions
    {
        public static IEnumerable<AddressRange> ToAddressRange(this IEnumerable<MemoryAreaInfo> areas) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> SplitByArea(this IEnumerable<AddressRange> ranges, MemoryMap memory) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> AlignEraseUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> AlignWriteUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device) => throw new NotImplementedException();
        public static IEnumerable<AddressRange> AlignCheckSumUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device) => throw new NotImplementedException();
    }
}
