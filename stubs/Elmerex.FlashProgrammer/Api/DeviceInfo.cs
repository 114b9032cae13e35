// Stand-in for the maker's library (not in the repository): what the simulated Flash tells about
// the connected tool and device.
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public class ToolInfo
    {
        public CommType Type { get; internal set; }
        public string Name { get; internal set; }
        public string SerialName { get; internal set; }
        public string InterfaceName { get; internal set; }
        public bool IsUpdated { get; internal set; }
        public string OldVersion { get; internal set; }
        public string Version { get; internal set; }
        public bool HasVersion { get; internal set; }
        public bool HasPowerSupply { get; internal set; }
        public bool HasUserIO { get; internal set; }
        public bool HasSpeed { get; internal set; }
    }

    public class DeviceInfo
    {
        public string DeviceName { get; internal set; }
        public string DeviceVersion { get; internal set; }
        public string DeviceID { get; internal set; }
        public string DeviceCode { get; internal set; }
        public bool SupportsReadCommand { get; internal set; }
        public bool SupportsBlankCheck { get; internal set; }
        public bool SupportsRangeBlankCheck { get; internal set; }
        public bool HasChecksum { get; internal set; }
        public bool HasFlashOption { get; internal set; }
        public bool HasTrustZone { get; internal set; }
        public bool HasSwasRecover { get; internal set; }
        public IEnumerable<OptionDataType> SupportedFlashOptions { get; internal set; } = new List<OptionDataType>();
        public SumTypes DefaultChecksumType { get; internal set; }
        public IEnumerable<SumTypes> SupportsChecksumTypes { get; internal set; } = new List<SumTypes>();
        public MemoryMap Memory { get; internal set; } = new MemoryMap();

        /// <summary>
        /// The device's clock needs; the simulated device knows them before GetDeviceInfo.
        /// </summary>
        internal ClockInfo Clock { get; set; } = new ClockInfo();
    }

    public class MemoryMap
    {
        public IEnumerable<MemoryAreaInfo> Areas { get; internal set; } = new List<MemoryAreaInfo>();

        /// <summary>
        /// The areas that any of the ranges touches, in map order.
        /// </summary>
        public IEnumerable<AreaType> GetAreaTypes(IEnumerable<AddressRange> ranges)
        {
            return Areas.Where(a => ranges.Any(r => r.Start <= a.EndAddress && a.Address <= r.End))
                        .Select(a => a.Area)
                        .ToList();
        }

        /// <summary>
        /// The area that holds the address; null when none does.
        /// </summary>
        internal MemoryAreaInfo AreaAt(uint address)
        {
            return Areas.FirstOrDefault(a => a.Address <= address && address <= a.EndAddress);
        }

        /// <summary>
        /// The area of that type; an area the device does not have is an error of the caller.
        /// </summary>
        internal MemoryAreaInfo Find(AreaType area)
        {
            return Areas.FirstOrDefault(a => a.Area == area)
                ?? throw new RfpException(ResultCodes.InvalidParameter, $"The device has no {area} area");
        }
    }

    public class MemoryAreaInfo
    {
        public string Name { get; internal set; }
        public uint Address { get; internal set; }
        /// <summary>
        /// Last address of the area, inclusive.
        /// </summary>
        public uint EndAddress { get; internal set; }
        /// <summary>
        /// Erase unit.
        /// </summary>
        public uint BlockSize { get; internal set; }
        internal uint WriteUnit { get; set; }
        internal AreaType Area { get; set; }
        public bool SupportsErase { get; internal set; }
        public bool SupportsWrite { get; internal set; }
        public bool SupportsBlankCheck { get; internal set; }
        public bool SupportsCheckSum { get; internal set; }
    }

    public class ClockInfo
    {
        public bool IsSetupRequired { get; internal set; }
        public bool HasRangeInputClock { get; internal set; }
        /// <summary>
        /// Allowed input clock in Hz.
        /// </summary>
        public IntRange InputClock { get; internal set; }
    }

    public readonly struct IntRange
    {
        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; }
        public int Max { get; }

        public bool InRange(int value)
        {
            return Min <= value && value <= Max;
        }
    }

    public class BaudrateInfo
    {
        public int DefaultBaudrate { get; internal set; }
        public bool IsSetupRequired { get; internal set; }
    }

    public class CommInfo
    {
        public string Name { get; internal set; }
    }
}
