// Stand-in for the maker's library (not in the repository): address ranges and their rules.
using System;
using System.Collections.Generic;
using System.Linq;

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
        /// <summary>
        /// The parts of the ranges that lie inside the include list. An empty include list means
        /// no -range was given, so everything is kept.
        /// </summary>
        public static IEnumerable<AddressRange> FilterAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> include)
        {
            // Merged first, so overlapping includes do not yield the same part twice.
            var includes = include.SortAndMerge().ToList();
            if (includes.Count == 0)
            {
                return ranges.ToList();
            }
            var result = new List<AddressRange>();
            foreach (var range in ranges)
            {
                foreach (var inc in includes)
                {
                    if (Intersect(range, inc, out var part))
                    {
                        result.Add(part);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The ranges without the excluded addresses; a range cut in the middle becomes two.
        /// </summary>
        public static IEnumerable<AddressRange> RemoveAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> exclude)
        {
            var excludes = exclude.SortAndMerge().ToList();
            var result = new List<AddressRange>();
            foreach (var range in ranges)
            {
                // Walk the sorted excludes, cutting off what lies before each one. Long keeps the
                // arithmetic clear of wrapping at 0 and 0xFFFFFFFF.
                long start = range.Start;
                long end = range.End;
                foreach (var ex in excludes)
                {
                    if (ex.End < start || end < ex.Start)
                    {
                        continue;
                    }
                    if (start < ex.Start)
                    {
                        result.Add(new AddressRange((uint)start, ex.Start - 1));
                    }
                    start = (long)ex.End + 1;
                    if (start > end)
                    {
                        break;
                    }
                }
                if (start <= end)
                {
                    result.Add(new AddressRange((uint)start, (uint)end));
                }
            }
            return result;
        }

        /// <summary>
        /// Sorted by start; overlapping or adjacent ranges become one.
        /// </summary>
        public static IEnumerable<AddressRange> SortAndMerge(this IEnumerable<AddressRange> ranges)
        {
            var result = new List<AddressRange>();
            foreach (var range in ranges.OrderBy(r => r.Start))
            {
                var last = result.Count - 1;
                // Adjacent counts as touching: 0x00-0x0F and 0x10-0x1F are one run.
                if (last >= 0 && range.Start <= (long)result[last].End + 1)
                {
                    result[last] = new AddressRange(result[last].Start, Math.Max(result[last].End, range.End));
                }
                else
                {
                    result.Add(range);
                }
            }
            return result;
        }

        /// <summary>
        /// The range as the two words a flash option stores: start, end.
        /// </summary>
        public static IEnumerable<uint> ToUIntList(this AddressRange range)
        {
            return new[] { range.Start, range.End };
        }

        /// <summary>
        /// Each range as start, end, one after the other.
        /// </summary>
        public static IEnumerable<uint> ToUIntList(this IEnumerable<AddressRange> ranges)
        {
            return ranges.SelectMany(r => r.ToUIntList()).ToList();
        }

        internal static bool Intersect(AddressRange a, AddressRange b, out AddressRange part)
        {
            var start = Math.Max(a.Start, b.Start);
            var end = Math.Min(a.End, b.End);
            part = new AddressRange(start, end);
            return start <= end;
        }
    }
}
