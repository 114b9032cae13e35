// Stand-in for the maker's library (not in the repository). Flash simulates the programming
// tools and the target device: no hardware is driven, and the device's memory, flash options and
// state are kept in a file per device type in the temp folder. This part holds the tools, the
// connection and the device traits; Flash.Memory.cs the memory operations.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.Json;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.ComponentModel;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public partial class Flash : IDisposable
    {
        /// <summary>
        /// Serial number of the one simulated tool of each emulator kind.
        /// </summary>
        private const string SimSerial = "SIM0001";

        // Command bytes of the simulated device's protocol, as they appear in the trace. The
        // security part uses 0x30 and up.
        private const byte CmdOpen = 0x01, CmdClose = 0x02, CmdRun = 0x03, CmdPower = 0x04, CmdConnectInfo = 0x05, CmdModePin = 0x06;
        private const byte CmdConnect = 0x10, CmdClock = 0x11, CmdBaudrate = 0x12, CmdSignature = 0x13;

        private bool _opened;
        private bool _connected;
        private InterfaceType _interface;

        /// <summary>
        /// What the opened device type is; Device shows it only once GetDeviceInfo has asked.
        /// </summary>
        private DeviceInfo _device;

        /// <summary>
        /// Last percent reported in the running operation, so each percent is raised once.
        /// </summary>
        private int _lastPercent;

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

        private string StatePath => Path.Combine(Path.GetTempPath(), "elmerex-flash-sim", DeviceType + ".json");

        public void Dispose()
        {
            // An open connection is closed so that what the device holds is saved, even when the
            // program stopped on an error.
            if (_opened)
            {
                Close(CloseType.DontCare);
            }
        }

        public IEnumerable<CommInfo> GetCommList(CommType type)
        {
            if (type == CommType.COM)
            {
                return SerialPort.GetPortNames().Select(n => new CommInfo { Name = n }).ToList();
            }
            return new[] { new CommInfo { Name = SimSerial } };
        }

        public void Open(DeviceType device, CommType tool, string toolName, InterfaceType interfaceType, OpenFlags flags)
        {
            var name = toolName ?? "";
            if (tool == CommType.COM)
            {
                // A port name is taken as given, as the device behind it is simulated; without one
                // the machine's first port is used.
                name = name.Length > 0 ? name : SerialPort.GetPortNames().FirstOrDefault() ?? throw ToolNotFound(tool, name);
            }
            else if (name.Length > 0 && !name.Equals(SimSerial, StringComparison.OrdinalIgnoreCase))
            {
                throw ToolNotFound(tool, name);
            }

            DeviceType = device;
            DefaultInitialBaudrate = device.IsRL78Family() ? 115200 : 0;
            _device = Describe(device);
            _interface = interfaceType;
            Device = null;
            ConnectInfo.Clear();
            Tool = new ToolInfo
            {
                Type = tool,
                Name = tool == CommType.COM ? name : tool.DisplayName(),
                SerialName = tool == CommType.COM ? null : SimSerial,
                InterfaceName = interfaceType.DisplayName(),
                Version = tool == CommType.Jlink ? "7.94" : "3.11.00",
                HasVersion = tool == CommType.E2 || tool == CommType.Jlink,
                HasPowerSupply = tool == CommType.E1 || tool == CommType.E20 || tool == CommType.E2 || tool == CommType.E2Lite,
                HasUserIO = tool == CommType.E2,
                HasSpeed = tool != CommType.USB,
            };
            _opened = true;
            SendCommand(CmdOpen, (uint)device, 3, new[] { (byte)tool, (byte)interfaceType, (byte)flags });
        }

        public void Close(CloseType closeType)
        {
            if (!_opened)
            {
                return;
            }
            RaiseBegin(EventProcessType.Disconnecting);
            if (closeType == CloseType.Reset)
            {
                // The device is reset without the mode pins, so the user program starts.
                SendCommand(CmdRun, 0, 0, null);
            }
            SendCommand(CmdClose, 0, 1, new[] { (byte)closeType });
            _opened = false;
            if (_connected)
            {
                _connected = false;
                SaveState();
            }
            RaiseEnd();
        }

        public void SetPowerSupply(double voltage)
        {
            RequireOpen();
            static bool Near(double a, double b) => Math.Abs(a - b) < 0.001;
            var supported = Tool.Type switch
            {
                CommType.E2 => voltage >= 1.8 - 0.001 && voltage <= 5.0 + 0.001,
                CommType.E2Lite => Near(voltage, 3.3),
                CommType.E1 or CommType.E20 => Near(voltage, 3.3) || Near(voltage, 5.0),
                _ => false,
            };
            if (!supported)
            {
                throw new RfpException(ResultCodes.InvalidParameter, $"The {Tool.Name} cannot supply {voltage:0.0}V");
            }
            SendCommand(CmdPower, (uint)Math.Round(voltage * 1000), 0, null);
        }

        public void SetConnectInfo(SecurityType type, byte[] data)
        {
            RequireOpen();
            ConnectInfo[type] = data;
            SendCommand(CmdConnectInfo, (uint)type, data?.Length ?? 0, data);
        }

        public void SetModePin(UserPort port)
        {
            RequireOpen();
            var levels = new[] { port.IO0, port.IO1, port.IO2, port.IO3, port.IO4, port.IO5 };
            SendCommand(CmdModePin, 0, levels.Length, levels.Select(p => (byte)p.Level).ToArray());
        }

        public void Connect(ModeEntryType modeEntry, int initialBaudrate, ConnectFlags flags)
        {
            RequireOpen();
            RaiseBegin(EventProcessType.Connecting);
            SendCommand(CmdConnect, (uint)initialBaudrate, 2, new[] { (byte)modeEntry, (byte)flags });
            State = LoadState();
            _connected = true;
            RaiseProgress(100);
            RaiseEnd();
            // The checks may ask the user for an ID, so they come after the progress has ended.
            AuthenticateOnConnect();
        }

        public void GetClockInfo(out ClockInfo clockInfo)
        {
            RequireConnected();
            clockInfo = _device.Clock;
        }

        public void SetupClock(int inputClock, int unknown1, int unknown2)
        {
            RequireConnected();
            var clock = _device.Clock;
            if (clock.IsSetupRequired && !clock.InputClock.InRange(inputClock))
            {
                throw new RfpException(ResultCodes.InvalidParameter,
                    $"Main clock {inputClock / 1e6} MHz is out of range ({clock.InputClock.Min / 1e6} - {clock.InputClock.Max / 1e6} MHz)");
            }
            SendCommand(CmdClock, (uint)inputClock, 0, null);
        }

        public IEnumerable<int> GetBaudrateInfo(out BaudrateInfo baudrateInfo)
        {
            RequireConnected();
            var (speeds, standard) = Speeds(_interface);
            // USB has no speed to choose, so nothing is set up.
            baudrateInfo = new BaudrateInfo { DefaultBaudrate = standard, IsSetupRequired = speeds.Length > 0 };
            return speeds;
        }

        public void SetupBaudrate(int baudrate)
        {
            RequireConnected();
            if (!Speeds(_interface).List.Contains(baudrate))
            {
                throw new RfpException(ResultCodes.InvalidParameter, $"Speed {baudrate} bps is not supported by {_interface.DisplayName()}");
            }
            SendCommand(CmdBaudrate, (uint)baudrate, 0, null);
        }

        public void GetDeviceInfo()
        {
            RequireConnected();
            SendCommand(CmdSignature, 0, 0, null, Encoding.ASCII.GetBytes(_device.DeviceName));
            Device = _device;
        }

        // Helpers that Flash.Security.cs uses too.

        /// <summary>
        /// Raises OnFlashBegin unless SuppressInformationEvent is set.
        /// </summary>
        internal void RaiseBegin(EventProcessType process)
        {
            _lastPercent = -1;
            if (!SuppressInformationEvent)
            {
                OnFlashBegin?.Invoke(this, new FlashBeginEventArgs(process));
            }
        }

        /// <summary>
        /// Raises OnFlashProgressChanged (0..100) unless suppressed; a handler result of 1 throws
        /// RfpException(CancelApi).
        /// </summary>
        internal void RaiseProgress(int percent)
        {
            if (!SuppressInformationEvent && OnFlashProgressChanged?.Invoke(this, new FlashProgressChangedEventArgs(percent)) == 1)
            {
                throw new RfpException(ResultCodes.CancelApi, "User Cancelled");
            }
        }

        internal void RaiseEnd()
        {
            if (!SuppressInformationEvent)
            {
                OnFlashEnd?.Invoke(this, new FlashEndEventArgs());
            }
        }

        internal void RaiseAreaChanged(FlashAreaChangedEventArgs e)
        {
            if (!SuppressInformationEvent)
            {
                OnFlashAreaChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Warnings are not information: they are raised even while information is held back.
        /// </summary>
        internal void RaiseWarning(ApiWarningCode code)
        {
            OnFlashWarning?.Invoke(this, new FlashWarningEventArgs(code));
        }

        /// <summary>
        /// Asks the handler of OnQueryID for an ID; null when it cancels or nobody handles it.
        /// </summary>
        internal byte[] RaiseQueryID(SecurityType type, int size)
        {
            var e = new QueryIDEventArgs(type, size);
            return OnQueryID == null || OnQueryID(this, e) == 1 ? null : e.ID;
        }

        /// <summary>
        /// One command to the simulated device: raises OnDriverSendToDevice with command byte,
        /// address, length and data, then OnDriverRecvFromDevice with the reply, always.
        /// </summary>
        internal void SendCommand(byte command, uint address, int length, byte[] data, byte[] reply = null)
        {
            // Frame: command, address and length big endian, then the data. The reply echoes the
            // command with status 0 (done), then what the device answers.
            data ??= Array.Empty<byte>();
            var frame = new byte[9 + data.Length];
            frame[0] = command;
            BinaryPrimitives.WriteUInt32BigEndian(frame.AsSpan(1), address);
            BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(5), length);
            data.CopyTo(frame, 9);
            OnDriverSendToDevice?.Invoke(this, new DriverSendRecvEventArgs(frame));
            var answer = new byte[] { command, 0x00 }.Concat(reply ?? Array.Empty<byte>()).ToArray();
            OnDriverRecvFromDevice?.Invoke(this, new DriverSendRecvEventArgs(answer));
        }

        /// <summary>
        /// Throws unless a device is connected.
        /// </summary>
        internal void RequireConnected()
        {
            if (!_connected)
            {
                throw new RfpException(ResultCodes.DeviceError, "Not connected to the device");
            }
        }

        private void RequireOpen()
        {
            if (!_opened)
            {
                throw new RfpException(ResultCodes.ToolNotFound, "The tool is not open");
            }
        }

        private static RfpException ToolNotFound(CommType tool, string name)
        {
            return new RfpException(ResultCodes.ToolNotFound, $"Tool not found: {tool.DisplayName()}" + (name.Length > 0 ? $" ({name})" : ""));
        }

        private SimState LoadState()
        {
            // A device that was never used is blank.
            if (!File.Exists(StatePath))
            {
                return new SimState();
            }
            try
            {
                return JsonSerializer.Deserialize<SimState>(File.ReadAllText(StatePath)) ?? new SimState();
            }
            catch (JsonException ex)
            {
                throw new RfpException(ResultCodes.FileError, $"The simulated device's state {StatePath} cannot be read: {ex.Message}");
            }
        }

        private void SaveState()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
            File.WriteAllText(StatePath, JsonSerializer.Serialize(State));
        }

        /// <summary>
        /// Speeds of an interface and the one used when none is given.
        /// </summary>
        private static (int[] List, int Default) Speeds(InterfaceType interfaceType)
        {
            return interfaceType switch
            {
                InterfaceType.Uart1 or InterfaceType.Uart2 => (new[] { 9600, 19200, 38400, 57600, 115200, 250000, 500000, 1000000, 1500000, 2000000 }, 1000000),
                InterfaceType.Fine => (new[] { 250000, 500000, 750000, 1000000, 1500000, 2000000 }, 1500000),
                InterfaceType.Csi => (new[] { 500000, 1000000, 2000000 }, 1000000),
                _ => (Array.Empty<int>(), 0),
            };
        }

        /// <summary>
        /// The traits of each simulated part: what a real one would report about itself.
        /// </summary>
        private static DeviceInfo Describe(DeviceType type)
        {
            DeviceInfo info;
            switch (type)
            {
                case DeviceType.RL78_G23:
                    info = NewDevice("SIM-RL78G23", "V1.00", "", "10E823", Clock(false, 0, 0),
                        Area(AreaType.CodeFlash, 0x00000000, 0x0003FFFF, 0x800, 0x4), Area(AreaType.DataFlash, 0x000F1000, 0x000F2FFF, 0x100, 0x1));
                    info.SupportsBlankCheck = true;
                    info.SupportsChecksumTypes = new[] { SumTypes.Sum32, SumTypes.CRC16CCITT };
                    info.SupportedFlashOptions = new[] { OptionDataType.ProtectFlags, OptionDataType.ID };
                    break;
                case DeviceType.RX65x:
                    // RX65x takes only its fixed 12 MHz clock, so no range is asked for.
                    info = NewDevice("SIM-RX65N", "V2.10", "53494D0001020304", "3F6500", Clock(true, 12000000, 12000000, range: false),
                        Area(AreaType.CodeFlash, 0xFFF00000, 0xFFFFFFFF, 0x8000, 0x80), Area(AreaType.DataFlash, 0x00100000, 0x00107FFF, 0x40, 0x4));
                    info.SupportsReadCommand = info.SupportsBlankCheck = info.HasSwasRecover = true;
                    info.SupportsChecksumTypes = new[] { SumTypes.CRC32 };
                    info.SupportedFlashOptions = new[] { OptionDataType.AccessWindow, OptionDataType.SecurityFlags, OptionDataType.ID, OptionDataType.ExOption, OptionDataType.ExtraOptionFlags };
                    break;
                case DeviceType.RH850_F1x:
                    info = NewDevice("SIM-F1KM", "V3.02", "53494D0011223344", "850F10", Clock(true, 8000000, 24000000),
                        Area(AreaType.CodeFlash, 0x00000000, 0x000FFFFF, 0x8000, 0x100), Area(AreaType.DataFlash, 0xFF200000, 0xFF207FFF, 0x40, 0x4));
                    info.SupportsReadCommand = info.SupportsBlankCheck = info.SupportsRangeBlankCheck = true;
                    info.SupportsChecksumTypes = new[] { SumTypes.Sum32 };
                    info.SupportedFlashOptions = new[]
                    {
                        OptionDataType.OpBtArea, OptionDataType.OpBtExArea, OptionDataType.ID, OptionDataType.ProtectFlags, OptionDataType.OtpCfExAreaProtectCode,
                        OptionDataType.OtpDfExAreaProtectCode, OptionDataType.ReadOnlyArea, OptionDataType.OTPArea, OptionDataType.ReadProtect, OptionDataType.ReadProtectFlags,
                    };
                    break;
                case DeviceType.Rh850K2L_16:
                    info = NewDevice("SIM-K2L", "V1.10", "", "852C00", Clock(true, 8000000, 16000000),
                        Area(AreaType.CodeFlash, 0x00000000, 0x0007FFFF, 0x8000, 0x100));
                    info.SupportedFlashOptions = new[] { OptionDataType.OpBtArea, OptionDataType.ID };
                    break;
                case DeviceType.RA6M4:
                    info = NewDevice("SIM-RA6M4", "V1.05", "53494D00A6A4A6A4", "A6A400", Clock(false, 0, 0),
                        Area(AreaType.CodeFlash, 0x00000000, 0x000FFFFF, 0x8000, 0x80), Area(AreaType.DataFlash, 0x08000000, 0x08001FFF, 0x40, 0x4));
                    info.SupportsReadCommand = info.SupportsBlankCheck = info.SupportsRangeBlankCheck = info.HasTrustZone = true;
                    info.SupportsChecksumTypes = new[] { SumTypes.CRC32 };
                    info.SupportedFlashOptions = new[]
                    {
                        OptionDataType.ExFlashArea, OptionDataType.ExFlashBoundary, OptionDataType.SecurityKey, OptionDataType.NonSecurityKey, OptionDataType.RmaKey,
                    };
                    break;
                default:
                    throw new RfpException(ResultCodes.InvalidParameter, $"Device {type} is not supported");
            }
            // The first checksum type listed is the device's default.
            info.HasChecksum = info.SupportsChecksumTypes.Any();
            info.DefaultChecksumType = info.SupportsChecksumTypes.FirstOrDefault();
            info.HasFlashOption = info.SupportedFlashOptions.Any();
            return info;
        }

        private static DeviceInfo NewDevice(string name, string version, string id, string code, ClockInfo clock, params MemoryAreaInfo[] areas)
        {
            return new DeviceInfo { DeviceName = name, DeviceVersion = version, DeviceID = id, DeviceCode = code, Clock = clock, Memory = new MemoryMap { Areas = areas } };
        }

        private static ClockInfo Clock(bool setup, int min, int max, bool range = true)
        {
            return new ClockInfo { IsSetupRequired = setup, HasRangeInputClock = setup && range, InputClock = new IntRange(min, max) };
        }

        /// <summary>
        /// A flash area; every area takes erase, write, blank check and checksum.
        /// </summary>
        private static MemoryAreaInfo Area(AreaType area, uint start, uint end, uint blockSize, uint writeUnit)
        {
            return new MemoryAreaInfo
            {
                Name = area == AreaType.CodeFlash ? "Code Flash" : "Data Flash", Area = area, Address = start, EndAddress = end, BlockSize = blockSize, WriteUnit = writeUnit,
                SupportsErase = true, SupportsWrite = true, SupportsBlankCheck = true, SupportsCheckSum = true,
            };
        }
    }
}
