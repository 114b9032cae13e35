// Stand-in for the maker's library (not in the repository). Flash simulates the programming
// tools and the target device: no hardware is driven, and the device's memory, flash options and
// state are kept in a file per device type in the temp folder.
using System;
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.ComponentModel;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public partial class Flash : IDisposable
    {
        public event Func<Flash, FlashProgressChangedEventArgs, int> OnFlashProgressChanged;
        public event Action<Flash, FlashAreaChangedEventArgs> OnFlashAreaChanged;
        public event Action<Flash, FlashBeginEventArgs> OnFlashBegin;
        public event Action<Flash, FlashEndEventArgs> OnFlashEnd;
        public event Action<Flash, FlashWarningEventArgs> OnFlashWarning;
        public event Func<Flash, QueryIDEventArgs, int> OnQueryID;
        public event Action<Flash, DriverSendRecvEventArgs> OnDriverSendToDevice;
        public event Action<Flash, DriverSendRecvEventArgs> OnDriverRecvFromDevice;

        public ToolInfo Tool { get; private set; }
        public DeviceInfo Device { get; private set; }
        public DeviceType DeviceType { get; private set; }
        public int DefaultInitialBaudrate { get; private set; }
        public bool SuppressInformationEvent { get; set; }

        /// <summary>
        /// The simulated device's contents; loaded on Connect, saved on Close and Dispose.
        /// </summary>
        internal SimState State { get; private set; }

        /// <summary>
        /// Authentication data given with SetConnectInfo for this connection.
        /// </summary>
        internal Dictionary<SecurityType, byte[]> ConnectInfo { get; } = new Dictionary<SecurityType, byte[]>();

        public void Dispose() => throw new NotImplementedException();
        public IEnumerable<CommInfo> GetCommList(CommType type) => throw new NotImplementedException();
        public void Open(DeviceType device, CommType tool, string toolName, InterfaceType interfaceType, OpenFlags flags) => throw new NotImplementedException();
        public void Close(CloseType closeType) => throw new NotImplementedException();
        public void SetPowerSupply(double voltage) => throw new NotImplementedException();
        public void SetConnectInfo(SecurityType type, byte[] data) => throw new NotImplementedException();
        public void SetModePin(UserPort port) => throw new NotImplementedException();
        public void Connect(ModeEntryType modeEntry, int initialBaudrate, ConnectFlags flags) => throw new NotImplementedException();
        public void GetClockInfo(out ClockInfo clockInfo) => throw new NotImplementedException();
        public void SetupClock(int inputClock, int unknown1, int unknown2) => throw new NotImplementedException();
        public IEnumerable<int> GetBaudrateInfo(out BaudrateInfo baudrateInfo) => throw new NotImplementedException();
        public void SetupBaudrate(int baudrate) => throw new NotImplementedException();
        public void GetDeviceInfo() => throw new NotImplementedException();
        public void CheckAreaOver(HexBuffer data) => throw new NotImplementedException();
        public bool HasAreaData(HexBuffer data, AreaType area) => throw new NotImplementedException();

        // Memory operations
        public void BlankCheck(AddressRange range, out bool isBlank) => throw new NotImplementedException();
        public void BlankCheck(AreaType area, out bool isBlank, out uint unknown) => throw new NotImplementedException();
        public void Erase(IEnumerable<AddressRange> ranges) => throw new NotImplementedException();
        public void Erase(AreaType area) => throw new NotImplementedException();
        public void Write(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags) => throw new NotImplementedException();
        public void Verify(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags) => throw new NotImplementedException();
        public void WriteToHexBuffer(HexBuffer source, HexBuffer target, IEnumerable<AddressRange> ranges, FlashFlags flags) => throw new NotImplementedException();
        public void Read(HexBuffer data, IEnumerable<AddressRange> ranges, ReadFlags flags = ReadFlags.None) => throw new NotImplementedException();
        public void Read(HexBuffer data, AddressRange range) => throw new NotImplementedException();
        public void Checksum(SumTypes sumType, AddressRange range, out uint checksum) => throw new NotImplementedException();
        public void Checksum(SumTypes sumType, AreaType area, out uint checksum) => throw new NotImplementedException();
        public void HexChecksum(HexBuffer data, SumTypes sumType, AreaType area, out uint checksum) => throw new NotImplementedException();

        // Helpers that Flash.Security.cs uses too.

        /// <summary>
        /// Raises OnFlashBegin unless SuppressInformationEvent is set.
        /// </summary>
        internal void RaiseBegin(EventProcessType process) => throw new NotImplementedException();

        /// <summary>
        /// Raises OnFlashProgressChanged (0..100) unless suppressed; a handler result of 1 throws
        /// RfpException(CancelApi).
        /// </summary>
        internal void RaiseProgress(int percent) => throw new NotImplementedException();

        internal void RaiseEnd() => throw new NotImplementedException();
        internal void RaiseAreaChanged(FlashAreaChangedEventArgs e) => throw new NotImplementedException();
        internal void RaiseWarning(ApiWarningCode code) => throw new NotImplementedException();

        /// <summary>
        /// Asks the handler of OnQueryID for an ID; null when it cancels or nobody handles it.
        /// </summary>
        internal byte[] RaiseQueryID(SecurityType type, int size) => throw new NotImplementedException();

        /// <summary>
        /// One command to the simulated device: raises OnDriverSendToDevice with command byte,
        /// address, length and data, then OnDriverRecvFromDevice with the reply, always.
        /// </summary>
        internal void SendCommand(byte command, uint address, int length, byte[] data, byte[] reply = null) => throw new NotImplementedException();

        /// <summary>
        /// Throws unless a device is connected.
        /// </summary>
        internal void RequireConnected() => throw new NotImplementedException();

        /// <summary>
        /// Stored bytes of the device memory; 0xFF where never programmed.
        /// </summary>
        internal byte[] ReadMemory(uint address, int size) => throw new NotImplementedException();

        /// <summary>
        /// Programs bytes: flash can only clear bits, so the result is old AND data.
        /// </summary>
        internal void ProgramMemory(uint address, byte[] data) => throw new NotImplementedException();

        /// <summary>
        /// Sets every erase block that the range touches to 0xFF.
        /// </summary>
        internal void EraseMemory(AddressRange range) => throw new NotImplementedException();
    }
}
