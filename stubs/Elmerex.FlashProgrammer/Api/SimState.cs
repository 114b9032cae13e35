// Stand-in for the maker's library (not in the repository): what the simulated device keeps
// between runs, saved as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    internal class SimState
    {
        /// <summary>
        /// Size of the pages the memory is kept in. Only pages holding a byte other than 0xFF are
        /// kept, so a blank device saves as an empty list however large its flash is.
        /// </summary>
        internal const int PageSize = 0x100;

        /// <summary>
        /// Memory contents: page address -> PageSize bytes.
        /// </summary>
        public Dictionary<uint, byte[]> Memory { get; set; } = new Dictionary<uint, byte[]>();

        /// <summary>
        /// Flash options stored in the device. An option never written is absent.
        /// </summary>
        public Dictionary<OptionDataType, byte[]> Options { get; set; } = new Dictionary<OptionDataType, byte[]>();

        /// <summary>
        /// Lifecycle state of a TrustZone device.
        /// </summary>
        public DlmStateType Lifecycle { get; set; } = DlmStateType.Ssd;

        /// <summary>
        /// Keys injected into the device (seckey, nonseckey, rmakey).
        /// </summary>
        public Dictionary<OptionDataType, byte[]> InjectedKeys { get; set; } = new Dictionary<OptionDataType, byte[]>();
    
        /// <summary>
        /// The stored bytes of a range; 0xFF where nothing is stored.
        /// </summary>
        internal byte[] Read(uint address, int size)
        {
            var result = Enumerable.Repeat((byte)0xFF, size).ToArray();
            ForEachPage(address, size, (page, offset, index, count) =>
            {
                if (Memory.TryGetValue(page, out var bytes))
                {
                    Array.Copy(bytes, offset, result, index, count);
                }
            });
            return result;
        }

        /// <summary>
        /// Stores bytes. Programming can only clear bits (old AND data); otherwise the bytes
        /// replace what is there, which is how an erase sets a block back to 0xFF.
        /// </summary>
        internal void Store(uint address, byte[] data, bool program)
        {
            ForEachPage(address, data.Length, (page, offset, index, count) =>
            {
                if (!Memory.TryGetValue(page, out var bytes))
                {
                    bytes = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
                }
                for (var i = 0; i < count; i++)
                {
                    bytes[offset + i] = program ? (byte)(bytes[offset + i] & data[index + i]) : data[index + i];
                }
                if (bytes.All(b => b == 0xFF))
                {
                    Memory.Remove(page);
                }
                else
                {
                    Memory[page] = bytes;
                }
            });
        }

        /// <summary>
        /// Walks a range page by page: page address, offset in the page, index in the range and
        /// byte count. Addresses are counted in long so a range ending at 0xFFFFFFFF stops cleanly.
        /// </summary>
        private static void ForEachPage(uint address, int size, Action<uint, int, int, int> action)
        {
            for (long a = address, end = (long)address + size; a < end;)
            {
                var page = (uint)(a & ~(long)(PageSize - 1));
                var offset = (int)(a - page);
                var count = (int)Math.Min(PageSize - offset, end - a);
                action(page, offset, (int)(a - address), count);
                a += count;
            }
        }
    }
}
