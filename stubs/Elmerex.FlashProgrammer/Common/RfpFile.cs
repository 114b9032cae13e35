// Stand-in for the maker's library (not in the repository): file helpers and byte conversion.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;

namespace Elmerex.FlashProgrammer.Common
{
    public static class RfpFile
    {
        /// <summary>
        /// Whether the file is an image file (.rpi) or an encrypted one (.rpe), by its extension.
        /// Exactly one parameter, because callers use it as a method group.
        /// </summary>
        public static bool IsImageFile(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            return string.Equals(extension, ".rpi", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".rpe", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Length and CRC-32 of the file's bytes, so a user can tell which file was loaded.
        /// </summary>
        public static RfpFileInfo GetFileInfo(string fileName)
        {
            var bytes = File.ReadAllBytes(fileName);
            return new RfpFileInfo { Size = bytes.LongLength, Crc = Crc32.HashToUInt32(bytes) };
        }
    }

    public class RfpFileInfo
    {
        public long Size { get; internal set; }
        public uint Crc { get; internal set; }
    }

    public static class RfpConvert
    {
        /// <summary>
        /// One 32-bit value as 4 bytes, little endian unless asked otherwise.
        /// </summary>
        public static byte[] UIntToByte(this uint value, bool isBigEndian = false)
        {
            var bytes = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                var shift = isBigEndian ? 24 - 8 * i : 8 * i;
                bytes[i] = (byte)(value >> shift);
            }
            return bytes;
        }

        /// <summary>
        /// The values one after the other, 4 bytes each.
        /// </summary>
        public static byte[] UIntToByte(this IEnumerable<uint> values, bool isBigEndian = false)
        {
            return values.SelectMany(v => v.UIntToByte(isBigEndian)).ToArray();
        }
    }
}
