// Stand-in for the maker's library (not in the repository): range rules that depend on the
// device's memory map.
using System;
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Common;

namespace Elmerex.FlashProgrammer.Api
{
    public static class DeviceRangeExtensions
    {
        /// <summary>
        /// Each area's whole address span.
        /// </summary>
        public static IEnumerable<AddressRange> ToAddressRange(this IEnumerable<MemoryAreaInfo> areas)
        {
            return areas.Select(a => new AddressRange(a.Address, a.EndAddress)).ToList();
        }

        /// <summary>
        /// The parts of each range inside each area, so no range crosses from one area into
        /// another. Parts outside every area are dropped: there is nothing there to work on.
        /// </summary>
        public static IEnumerable<AddressRange> SplitByArea(this IEnumerable<AddressRange> ranges, MemoryMap memory)
        {
            // By address, so the parts of one range come out in ascending order.
            var areas = memory.Areas.OrderBy(a => a.Address).ToList();
            var result = new List<AddressRange>();
            foreach (var range in ranges)
            {
                foreach (var area in areas)
                {
                    if (AddressRangeExtensions.Intersect(range, new AddressRange(area.Address, area.EndAddress), out var part))
                    {
                        result.Add(part);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Widens the ranges to erase blocks, e.g. with a 0x100 erase unit a 4-byte write at
        /// 0x1234 becomes 0x1200-0x12FF.
        /// </summary>
        public static IEnumerable<AddressRange> AlignEraseUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, a => a.BlockSize);
        }

        public static IEnumerable<AddressRange> AlignWriteUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, a => a.WriteUnit);
        }

        /// <summary>
        /// The device sums whole write units, so the checksum unit is the write unit.
        /// </summary>
        public static IEnumerable<AddressRange> AlignCheckSumUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, a => a.WriteUnit);
        }

        /// <summary>
        /// Moves each end of each range out to the unit boundary of the area holding that end,
        /// then merges, since widened neighbours can overlap. Units count from the area's start,
        /// and the widened end stays inside the area. An end outside every area is left as it
        /// is, so the device can report the address.
        /// </summary>
        private static IEnumerable<AddressRange> Align(IEnumerable<AddressRange> ranges, DeviceInfo device, Func<MemoryAreaInfo, uint> unitOf)
        {
            var result = new List<AddressRange>();
            foreach (var range in ranges)
            {
                var start = range.Start;
                var end = range.End;
                var startArea = device.Memory.AreaAt(start);
                if (startArea != null)
                {
                    // An area without a unit is treated as byte by byte.
                    var unit = Math.Max(1u, unitOf(startArea));
                    start = startArea.Address + (start - startArea.Address) / unit * unit;
                }
                var endArea = device.Memory.AreaAt(end);
                if (endArea != null)
                {
                    var unit = Math.Max(1u, unitOf(endArea));
                    var widened = (ulong)endArea.Address + ((end - endArea.Address) / unit + 1) * (ulong)unit - 1;
                    end = (uint)Math.Min(widened, endArea.EndAddress);
                }
                result.Add(new AddressRange(start, end));
            }
            return result.SortAndMerge();
        }
    }
}
