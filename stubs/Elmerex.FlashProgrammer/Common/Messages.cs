// Stand-in for the maker's library (not in the repository): message texts.
using System;
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Common
{
    public static class Messages
    {
        public static string ImageFileWithUnusedOption(string optionName) => throw new NotImplementedException();
        public static string NotSupportFunction(string functionName) => throw new NotImplementedException();
        public static string MissingInternalFile(string filePath) => throw new NotImplementedException();
        public static string RangeLogMessage(this Flash flash, AddressRange range) => throw new NotImplementedException();
        public static string RangeLogMessage(this Flash flash, AreaType area, AddressRange? range = null) => throw new NotImplementedException();
        public static string RangeLogMessage(this Flash flash, OptionDataType option) => throw new NotImplementedException();
        public static string RangeLogMessage(this Flash flash, ProtectFlags protectFlag) => throw new NotImplementedException();

        public static class Cli
        {
            public static string InvalidValue(string value) => throw new NotImplementedException();
            public static string InvalidSize(string value) => throw new NotImplementedException();
            public static string InvalidDataSize(string value) => throw new NotImplementedException();
            public static string InvalidCombinedOption(string optionName) => throw new NotImplementedException();
            public static string RequiredOption(string optionText) => throw new NotImplementedException();
            public static string EnumName<T>(IReadOnlyDictionary<string, T> names, T value) => throw new NotImplementedException();
        }
    }
}
