// Stand-in for the maker's library (not in the repository): message texts.
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Common
{
    public static class Messages
    {
        public static string ImageFileWithUnusedOption(string optionName)
        {
            return $"-{optionName} cannot be used with an image file";
        }

        public static string NotSupportFunction(string functionName)
        {
            return $"{functionName} is not supported by the target device";
        }

        public static string MissingInternalFile(string filePath)
        {
            return $"Cannot read the program file {filePath}";
        }

        /// <summary>
        /// "&lt;area name&gt; (&lt;start&gt;-&lt;end&gt;)", named after the device area that holds the
        /// start of the range; a range outside every area is shown by its addresses alone.
        /// </summary>
        public static string RangeLogMessage(this Flash flash, AddressRange range)
        {
            var area = flash.Device.Memory.AreaAt(range.Start);
            return area == null ? FormatRange(range) : $"{area.Name} ({FormatRange(range)})";
        }

        /// <summary>
        /// The name of an area, with its address range when one is given.
        /// </summary>
        public static string RangeLogMessage(this Flash flash, AreaType area, AddressRange? range = null)
        {
            string name;
            switch (area)
            {
                // User keys and flash options are no memory area of the device, so they have no
                // entry in the memory map to take a name from.
                case AreaType.UserKey:
                    name = "User keys";
                    break;
                case AreaType.FlashOption:
                    name = "Flash options";
                    break;
                default:
                    name = flash.Device.Memory.Areas.FirstOrDefault(a => a.Area == area)?.Name ?? area.ToString();
                    break;
            }

            return range.HasValue ? $"{name} ({FormatRange(range.Value)})" : name;
        }

        public static string RangeLogMessage(this Flash flash, OptionDataType option)
        {
            return option.DisplayName();
        }

        public static string RangeLogMessage(this Flash flash, ProtectFlags protectFlag)
        {
            return protectFlag.DisplayName();
        }

        private static string FormatRange(AddressRange range)
        {
            return $"{range.Start:X8}-{range.End:X8}";
        }

        public static class Cli
        {
            public static string InvalidValue(string value)
            {
                return $"Invalid value: {value}";
            }

            public static string InvalidSize(string value)
            {
                return $"Invalid size: {value}";
            }

            public static string InvalidDataSize(string value)
            {
                return $"Invalid data size: {value}";
            }

            public static string InvalidCombinedOption(string optionName)
            {
                return $"{optionName} cannot be combined with other operations";
            }

            /// <summary>
            /// optionText is an option name, possibly followed by its parameter ("flashoption aw").
            /// </summary>
            public static string RequiredOption(string optionText)
            {
                return $"Option -{optionText} is required";
            }

            /// <summary>
            /// The command-line word for a value: the first key that maps to it, so "uart" rather
            /// than "uart2" for InterfaceType.Uart2. A value without a word shows its enum name.
            /// </summary>
            public static string EnumName<T>(IReadOnlyDictionary<string, T> names, T value)
            {
                foreach (var pair in names)
                {
                    if (EqualityComparer<T>.Default.Equals(pair.Value, value))
                    {
                        return pair.Key;
                    }
                }

                return value?.ToString();
            }
        }
    }
}
