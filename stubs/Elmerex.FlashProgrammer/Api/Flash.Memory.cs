// Stand-in for the maker's library (not in the repository): the memory operations of the
// simulated target device. Flash memory behaves like the real thing: an erase sets whole blocks
// to 0xFF and programming can only clear bits.
using System;
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.ComponentModel;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public partial class Flash
    {
        private const byte CmdErase = 0x20, CmdClearOptions = 0x21, CmdProgram = 0x22, CmdVerify = 0x23, CmdRead = 0x24, CmdBlankCheck = 0x25, CmdChecksum = 0x26;

        /// <summary>
        /// Bytes moved by one program, verify or read command.
        /// </summary>
        private const int ChunkSize = 0x100;

        /// <summary>
        /// A step that never splits a range: blank check and checksum take one command per range.
        /// </summary>
        private const long Whole = 1L << 32;

        /// <summary>
        /// One area's share of an operation: the part of the asked range inside the area, and the
        /// runs within it that the operation really touches.
        /// </summary>
        private sealed record Part(MemoryAreaInfo Area, AddressRange Range, List<AddressRange> Runs);

        public void CheckAreaOver(HexBuffer data)
        {
            var gap = Cover(data.GetDataRanges(), new List<Part>());
            if (gap >= 0)
            {
                throw new RfpException(ResultCodes.FileSizeOver, $"Data at {gap:X8} is outside the flash memory of the device");
            }
        }

        public bool HasAreaData(HexBuffer data, AreaType area)
        {
            switch (area)
            {
                case AreaType.UserKey:
                    return data.UserKeys.Count > 0;
                case AreaType.FlashOption:
                    return data.Options.Count > 0;
                default:
                    var parts = new List<Part>();
                    Cover(data.GetDataRanges(), parts);
                    return parts.Count > 0;
            }
        }

        public void BlankCheck(AddressRange range, out bool isBlank)
        {
            RequireConnected();
            Require(_device.SupportsRangeBlankCheck, "Blank check of a range");
            isBlank = CheckBlank(Locate(new[] { range })) < 0;
        }

        public void BlankCheck(AreaType area, out bool isBlank, out uint unknown)
        {
            RequireConnected();
            Require(_device.SupportsBlankCheck, "Blank check");
            var first = CheckBlank(Locate(new[] { WholeArea(_device.Memory.Find(area)) }));
            isBlank = first < 0;
            // The third value tells where the first programmed byte is (0 when blank).
            unknown = isBlank ? 0 : (uint)first;
        }

        public void Erase(IEnumerable<AddressRange> ranges)
        {
            RequireConnected();
            CheckMemoryAccess();
            Operate(EventProcessType.Erasing, Aligned(Locate(ranges), DeviceRangeExtensions.AlignEraseUnit), a => a.BlockSize, EraseBlock);
        }

        public void Erase(AreaType area)
        {
            RequireConnected();
            CheckMemoryAccess();
            var areas = area == AreaType.Full ? _device.Memory.Areas : new[] { _device.Memory.Find(area) };
            Operate(EventProcessType.Erasing, Locate(areas.Select(WholeArea)), a => a.BlockSize, EraseBlock);
            if (area == AreaType.Full)
            {
                // A chip erase takes the flash options with it.
                SendCommand(CmdClearOptions, 0, 0, null);
                State.Options.Clear();
            }
        }

        public void Write(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            RequireConnected();
            CheckMemoryAccess();
            var parts = DataParts(data, ranges, flags);
            var blocks = Aligned(parts, DeviceRangeExtensions.AlignEraseUnit);
            // Blocks that are blank already (e.g. after -erase in the same run) need no second
            // erase, so the erase step is left out when all of them are.
            if (!flags.HasFlag(FlashFlags.SkipErase) && blocks.SelectMany(p => p.Runs).Any(r => State.Read(r.Start, (int)r.Size).Any(b => b != 0xFF)))
            {
                Operate(EventProcessType.Erasing, blocks, a => a.BlockSize, EraseBlock);
            }
            // Flash is programmed in whole write units; the bytes the file leaves out, or that lie
            // outside the ranges, are sent as 0xFF, which leaves the cell as it is.
            using var inRanges = new HexBuffer();
            WriteToHexBuffer(data, inRanges, ranges, flags);
            Operate(EventProcessType.Programming, Aligned(parts, DeviceRangeExtensions.AlignWriteUnit), _ => ChunkSize,
                (address, size) => ProgramMemory(address, inRanges.Read(address, size, GetDataFlags.Read)));
            if (flags.HasFlag(FlashFlags.VerifyAfterWrite))
            {
                VerifyParts(data, parts);
            }
        }

        public void Verify(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            RequireConnected();
            CheckMemoryAccess();
            VerifyParts(data, DataParts(data, ranges, flags));
        }

        public void WriteToHexBuffer(HexBuffer source, HexBuffer target, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            if (!ReferenceEquals(source, target))
            {
                foreach (var run in source.GetDataRanges())
                {
                    target.Write(run.Start, source.Read(run.Start, (int)run.Size, GetDataFlags.Read));
                }
                foreach (var option in source.Options)
                {
                    target.SetOption(option.Key, option.Value);
                }
                foreach (var key in source.UserKeys)
                {
                    target.UserKeys[key.Key] = key.Value;
                }
            }
            var list = ranges.ToList();
            target.Keep(list);
            // Reading the whole range back with unwritten bytes as 0xFF and writing it again makes
            // the range full, as a filled write would program it.
            foreach (var part in Locate(list).Where(p => IsFilled(p.Area, flags)))
            {
                target.Write(part.Range.Start, target.Read(part.Range.Start, (int)part.Range.Size, GetDataFlags.Read));
            }
        }

        public void Read(HexBuffer data, IEnumerable<AddressRange> ranges, ReadFlags flags = ReadFlags.None)
        {
            RequireConnected();
            Require(_device.SupportsReadCommand, "Read memory");
            CheckMemoryAccess();
            Operate(EventProcessType.Reading, Locate(ranges), _ => ChunkSize, (address, size) =>
            {
                var bytes = State.Read(address, size);
                SendCommand(CmdRead, address, size, null, bytes);
                if (!flags.HasFlag(ReadFlags.SkipBlankRead) || bytes.Any(b => b != 0xFF))
                {
                    data.Write(address, bytes);
                }
            });
        }

        public void Read(HexBuffer data, AddressRange range)
        {
            Read(data, new[] { range });
        }

        public void Checksum(SumTypes sumType, AddressRange range, out uint checksum)
        {
            RequireConnected();
            Require(sumType.SupportsRangeCheckSum(), $"{sumType.DisplayName()} of a range");
            checksum = DeviceSum(sumType, Locate(new[] { range }));
        }

        public void Checksum(SumTypes sumType, AreaType area, out uint checksum)
        {
            RequireConnected();
            checksum = DeviceSum(sumType, Locate(new[] { WholeArea(_device.Memory.Find(area)) }));
        }

        public void HexChecksum(HexBuffer data, SumTypes sumType, AreaType area, out uint checksum)
        {
            // The same sum as the device's over the same area, with unwritten bytes as 0xFF, so a
            // programmed area and its file agree.
            Require(_device.SupportsChecksumTypes.Contains(sumType), sumType.DisplayName());
            var range = WholeArea(_device.Memory.Find(area));
            checksum = Checksums.Compute(sumType, data.Read(range.Start, (int)range.Size, GetDataFlags.Read));
        }

        /// <summary>
        /// Programs bytes: flash can only clear bits, so the result is old AND data. Sends one
        /// program command per chunk.
        /// </summary>
        internal void ProgramMemory(uint address, byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }
            foreach (var (start, size) in Chunks(new AddressRange(address, (uint)(address + data.Length - 1)), ChunkSize))
            {
                var bytes = data.AsSpan((int)(start - address), size).ToArray();
                SendCommand(CmdProgram, start, size, bytes);
                State.Store(start, bytes, true);
            }
        }

        private void EraseBlock(uint address, int size)
        {
            SendCommand(CmdErase, address, size, null);
            State.Store(address, Filled(size, 0xFF), false);
        }

        /// <summary>
        /// Compares the runs with the device; the first differing byte stops the verify.
        /// </summary>
        private void VerifyParts(HexBuffer data, List<Part> parts)
        {
            Operate(EventProcessType.Verifying, parts, _ => ChunkSize, (address, size) =>
            {
                var expected = data.Read(address, size, GetDataFlags.Read);
                SendCommand(CmdVerify, address, size, expected);
                CompareBytes(address, State.Read(address, size), expected);
            });
        }

        /// <summary>
        /// Throws at the first byte where the device holds other than what was written.
        /// </summary>
        private static void CompareBytes(uint address, byte[] stored, byte[] expected)
        {
            var i = Enumerable.Range(0, expected.Length).FirstOrDefault(k => stored[k] != expected[k], -1);
            if (i >= 0)
            {
                throw new RfpException(ResultCodes.VerifyError,
                    $"Verify error at address {address + (uint)i:X8} (device {stored[i]:X2}, data {expected[i]:X2})");
            }
        }

        /// <summary>
        /// Blank check of the parts; the first programmed address, or -1 when all are blank.
        /// </summary>
        private long CheckBlank(List<Part> parts)
        {
            long first = -1;
            Operate(EventProcessType.BlankCheck, parts, _ => Whole, (address, size) =>
            {
                var i = Array.FindIndex(State.Read(address, size), b => b != 0xFF);
                SendCommand(CmdBlankCheck, address, size, null, new[] { (byte)(i < 0 ? 0 : 1) });
                if (i >= 0 && first < 0)
                {
                    first = address + (long)i;
                }
            });
            return first;
        }

        private uint DeviceSum(SumTypes sumType, List<Part> parts)
        {
            Require(_device.SupportsChecksumTypes.Contains(sumType), sumType.DisplayName());
            var sum = Checksums.Compute(sumType, parts.SelectMany(p => State.Read(p.Range.Start, (int)p.Range.Size)).ToArray());
            var reply = BitConverter.GetBytes(sum).Reverse().ToArray();
            Operate(EventProcessType.Checksum, parts, _ => Whole, (address, size) => SendCommand(CmdChecksum, address, size, new[] { (byte)sumType }, reply));
            return sum;
        }

        /// <summary>
        /// Runs one operation with its events: begin, the area or range of each part, progress
        /// over all bytes, end (also when it fails, so the progress display stops).
        /// </summary>
        private void Operate(EventProcessType process, List<Part> parts, Func<MemoryAreaInfo, long> step, Action<uint, int> action)
        {
            var total = parts.Sum(p => p.Runs.Sum(r => r.Size));
            long done = 0;
            RaiseBegin(process);
            try
            {
                foreach (var part in parts)
                {
                    RaiseAreaChanged(new FlashAreaChangedEventArgs(part.Area.Area, part.Range));
                    foreach (var (address, size) in part.Runs.SelectMany(r => Chunks(r, step(part.Area))))
                    {
                        action(address, size);
                        done += size;
                        var percent = (int)(done * 100 / total);
                        if (percent != _lastPercent)
                        {
                            _lastPercent = percent;
                            RaiseProgress(percent);
                        }
                    }
                }
            }
            finally
            {
                RaiseEnd();
            }
        }

        /// <summary>
        /// The parts of the ranges in each area. An address outside every area is refused before
        /// anything is done.
        /// </summary>
        private List<Part> Locate(IEnumerable<AddressRange> ranges)
        {
            var parts = new List<Part>();
            var gap = Cover(ranges, parts);
            if (gap >= 0)
            {
                throw new RfpException(ResultCodes.InvalidParameter, $"Address {gap:X8} is outside the flash memory of the device");
            }
            return parts;
        }

        /// <summary>
        /// Adds the parts of the ranges that lie in areas; returns the first address outside every
        /// area, or -1.
        /// </summary>
        private long Cover(IEnumerable<AddressRange> ranges, List<Part> parts)
        {
            long gap = -1;
            foreach (var range in ranges)
            {
                long next = range.Start;
                foreach (var area in _device.Memory.Areas.OrderBy(a => a.Address))
                {
                    if (!AddressRangeExtensions.Intersect(range, WholeArea(area), out var part))
                    {
                        continue;
                    }
                    gap = gap < 0 && area.Address > next ? next : gap;
                    parts.Add(new Part(area, part, new List<AddressRange> { part }));
                    next = (long)part.End + 1;
                }
                gap = gap < 0 && next <= range.End ? next : gap;
            }
            return gap;
        }

        /// <summary>
        /// The parts that the data touches: what the buffer holds, or the whole part where a fill
        /// flag asks for the area to be written full.
        /// </summary>
        private List<Part> DataParts(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            var held = data.GetDataRanges().ToList();
            return Locate(ranges)
                .Select(p => IsFilled(p.Area, flags) ? p : p with { Runs = held.FilterAddress(new[] { p.Range }).ToList() })
                .Where(p => p.Runs.Count > 0)
                .ToList();
        }

        private static bool IsFilled(MemoryAreaInfo area, FlashFlags flags)
        {
            return (area.Area == AreaType.CodeFlash && flags.HasFlag(FlashFlags.FillCodeFlash))
                || (area.Area == AreaType.DataFlash && flags.HasFlag(FlashFlags.FillDataFlash));
        }

        /// <summary>
        /// Widens the runs of each part to whole units of its area, merging runs that then meet.
        /// </summary>
        private List<Part> Aligned(List<Part> parts, Func<IEnumerable<AddressRange>, DeviceInfo, IEnumerable<AddressRange>> align)
        {
            return parts.Select(p => p with { Runs = align(p.Runs, _device).ToList() }).ToList();
        }

        /// <summary>
        /// Splits a range at every multiple of the step, so chunks line up with blocks and pages.
        /// </summary>
        private static IEnumerable<(uint Address, int Size)> Chunks(AddressRange range, long step)
        {
            for (long a = range.Start; a <= range.End;)
            {
                var size = (int)Math.Min(step - a % step, (long)range.End - a + 1);
                yield return ((uint)a, size);
                a += size;
            }
        }

        private static AddressRange WholeArea(MemoryAreaInfo area)
        {
            return new AddressRange(area.Address, area.EndAddress);
        }

        private static void Require(bool supported, string what)
        {
            if (!supported)
            {
                throw new RfpException(ResultCodes.NotSupported, $"{what} is not supported by the device");
            }
        }
    }
}
