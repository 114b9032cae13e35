// Stand-in for the maker's library (not in the repository): the event arguments that the
// simulated Flash raises.
using System;
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.ComponentModel
{
    public class FlashBeginEventArgs : EventArgs
    {
        internal FlashBeginEventArgs(EventProcessType process)
        {
            Process = process;
        }

        public EventProcessType Process { get; }
    }

    public class FlashEndEventArgs : EventArgs
    {
    }

    public class FlashProgressChangedEventArgs : EventArgs
    {
        internal FlashProgressChangedEventArgs(int progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int Progress { get; }
    }

    /// <summary>
    /// Names what is being processed now: an area, a range of an area, a flash option or a protect
    /// flag. Only the Has... property of the kind that was given is true.
    /// </summary>
    public class FlashAreaChangedEventArgs : EventArgs
    {
        internal FlashAreaChangedEventArgs(AreaType area, AddressRange? address = null)
        {
            HasArea = true;
            Area = area;
            HasAddress = address.HasValue;
            Address = address.GetValueOrDefault();
        }

        internal FlashAreaChangedEventArgs(OptionDataType optionData)
        {
            HasOptionData = true;
            OptionData = optionData;
        }

        internal FlashAreaChangedEventArgs(ProtectFlags protectFlag)
        {
            HasProtectFlag = true;
            ProtectFlag = protectFlag;
        }

        public bool HasAddress { get; }
        public bool HasArea { get; }
        public bool HasOptionData { get; }
        public bool HasProtectFlag { get; }
        public AreaType Area { get; }
        public AddressRange Address { get; }
        public OptionDataType OptionData { get; }
        public ProtectFlags ProtectFlag { get; }
    }

    public class FlashWarningEventArgs : EventArgs
    {
        internal FlashWarningEventArgs(ApiWarningCode warningCode)
        {
            WarningCode = warningCode;
        }

        public ApiWarningCode WarningCode { get; }
    }

    /// <summary>
    /// Asks the handler for an ID of IDSize bytes; the handler sets ID.
    /// </summary>
    public class QueryIDEventArgs : EventArgs
    {
        internal QueryIDEventArgs(SecurityType idType, int idSize)
        {
            IDType = idType;
            IDSize = idSize;
        }

        public SecurityType IDType { get; }
        public int IDSize { get; }
        public byte[] ID { get; set; }
    }

    /// <summary>
    /// Bytes of one command sent to the device, or of its reply.
    /// </summary>
    public class DriverSendRecvEventArgs : EventArgs
    {
        internal DriverSendRecvEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
