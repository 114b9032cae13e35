// Stand-in for the maker's library (not in the repository): file helpers and byte conversion.
using System;
using System.Collections.Generic;

namespace Elmerex.FlashProgrammer.Common
{
    public static class RfpFile
    {
        public static bool IsImageFile(string fileName) => throw new NotImplementedException();
        public static RfpFileInfo GetFileInfo(string fileName) => throw new NotImplementedException();
    }

    public class RfpFileInfo
    {
        public long Size { get; internal set; }
        public uint Crc { get; internal set; }
    }

    public static class RfpConvert
    {
        public static byte[] UIntToByte(this uint value, bool isBigEndian = false) => throw new NotImplementedException();
        public static byte[] UIntToByte(this IEnumerable<uint> values, bool isBigEndian = false) => throw new NotImplementedException();
    }
}
