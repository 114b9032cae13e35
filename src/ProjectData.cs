/*
 * Holds the settings taken from the command line and the derived flags that Program uses to decide
 * what to do. Plain properties hold option values, while computed properties group them into list,
 * sequence, single and data-requiring actions. Program.Run sets the three HasAny…InHexBuffer flags
 * only after device connection, and the RunProgram and RunVerify properties read them, so those
 * stay false before then. Nested structs pair an address with a file, bytes, a read size, 32-bit
 * words or a bit field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.RFP.CLI
{
    class ProjectData
    {
        /// <summary>
        /// Pairs a start address with the name of a file meant for that address.
        /// </summary>
        public readonly struct AddressedFile
        {
            public AddressedFile(uint address, string fileName)
            {
                Address  = address;
                FileName = fileName;
            }

            public uint Address { get; }
            public string FileName { get; }
        }

        /// <summary>
        /// Keeps a reference to the given byte array, not a copy, because arrays are reference
        /// types.
        /// </summary>
        public readonly struct AddressedData
        {
            public AddressedData(uint address, byte[] data)
            {
                Address = address;
                Data = data;
            }

            public uint Address { get; }
            public byte[] Data { get; }
        }

        /// <summary>
        /// A read request of Size bytes from Address, with FileName null when no file is given;
        /// Address 0x100 and Size 16 give EndAddress 0x10F.
        /// </summary>
        public readonly struct ReadInfo
        {
            public ReadInfo(uint address, int size, string fileName = null)
            {
                Address  = address;
                Size     = size;
                FileName = fileName;
            }

            public uint Address { get; }
            public int Size { get; }
            public string FileName { get; }
            /// <summary>
            /// Computed as long, like Write32Info's, so a range that runs past 0xFFFFFFFF can be
            /// refused.
            /// </summary>
            public long EndAddress => Address + Size - 1;

            public AddressRange AddressRange => new AddressRange(Address, (uint)EndAddress);
        }

        /// <summary>
        /// Data holds 32-bit words, so Size is in bytes: three words at 0x1000 give Size 12 and
        /// EndAddress 0x100B.
        /// </summary>
        public readonly struct Write32Info
        {
            public Write32Info(uint address, uint[] data)
            {
                Address = address;
                Data = data;
            }

            public uint Address { get; }
            public uint[] Data { get; }
            public int Size => Data.Length * sizeof(uint);
            public long EndAddress => Address + Size - 1;
            public AddressRange AddressRange => new AddressRange(Address, (uint)EndAddress);
        }

        public readonly struct WriteBitInfo
        {
            /// <summary>
            /// BitPos is the top bit of the field, and the string supplies bits from there
            /// downward, so the lowest bit lands at bitPos + 1 - length. Example: bitPos 7 and
            /// "101" give BitSize 3, lowest bit 5, BitMask 0xE0 and BitData 0xA0.
            /// </summary>
            public WriteBitInfo(uint address, int bitPos, string bitDataString)
            {
                Address = address;
                BitPos  = bitPos;
                BitSize = bitDataString.Length;
                int bitLsbPos = bitPos + 1 - BitSize;

                // Length, top position and lowest position are checked separately; a top bit of 3
                // with five bits gives a lowest position of -1 and fails the third check.
                if (!BitSize.IsInRange(1, 32))
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue(bitDataString));
                }

                if (!bitPos.IsInRange(0, 31))
                {
                    throw new ArgumentException(Messages.Cli.InvalidSize(bitPos.ToString()));
                }

                if (!bitLsbPos.IsInRange(0, 31))
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue(bitDataString));
                }

                try
                {
                    // The mask is built in 64-bit arithmetic so that a 32-bit field gives
                    // 0xFFFFFFFF; an int shift by 32 would use a count of 0 and yield a mask of 0.
                    BitMask = (uint)((1L << BitSize) - 1) << bitLsbPos;
                    // Convert.ToUInt32 with base 2 rejects characters other than 0 and 1, and its
                    // exceptions are rethrown as an invalid value.
                    BitData = Convert.ToUInt32(bitDataString, 2) << bitLsbPos;
                }
                catch
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue(bitDataString));
                }
            }

            public uint Address { get; }
            public int BitPos { get; }
            public uint BitData { get; }
            public uint BitMask { get; }
            public int BitSize { get; }
            /// <summary>
            /// A bit write always covers one 32-bit word, so Size is 4 bytes for every instance.
            /// </summary>
            public static int Size => sizeof(uint);
            public long EndAddress => Address + Size - 1;
            public AddressRange AddressRange => new AddressRange(Address, (uint)EndAddress);

            /// <summary>
            /// Replaces only the masked bits: with mask 0xE0 and data 0xA0, 0xFF becomes 0xBF.
            /// </summary>
            public uint ApplyBit(uint data)
            {
                return (data & ~BitMask) | (BitData & BitMask);
            }
        }

        public bool ListDevices { get; set; }
        public bool ListTools { get; set; }
        public bool ListPorts { get; set; }
        public bool ListInterfaces { get; set; }
        public bool ListSpeeds { get; set; }
        public bool ListFlashOptions { get; set; }
        /// <summary>
        /// These start empty; MakeDeviceList and the tool and interface lists print their contents.
        /// </summary>
        public IEnumerable<string> SupportedDeviceNames { get; internal set; } = new List<string>();
        public DeviceType Device { get; set; }
        public IEnumerable<CommType> SupportedTools { get; internal set; } = new List<CommType>();
        public CommType Tool { get; set; } = CommType.COM;
        public string ToolName { get; set; } = "";
        public IEnumerable<InterfaceType> SupportedInterfaces { get; internal set; } = new List<InterfaceType>();
        public InterfaceType Interface { get; set; } = InterfaceType.FINE;
        public int Speed { get; set; }
        public ModeEntryType ModeEntry { get; set; } = ModeEntryType.RunNormal;
        /// <summary>
        /// Has no setter and starts with all six levels at H.
        /// </summary>
        public UserPort ModeEntryPort { get; } = new UserPort(PortLevel.H, PortLevel.H, PortLevel.H, PortLevel.H, PortLevel.H, PortLevel.H);
        public double Voltage { get; set; }
        public bool WideVoltage { get; set; }
        public Dictionary<SecurityType, byte[]> Authentication { get; } = new Dictionary <SecurityType, byte[]>();
        public bool RunAfterDisconnect { get; set; }
        public ComPortReset DtrReset { get; set; }
        public ComPortReset RtsReset { get; set; }
        public int InputClock { get; set; }
        public EndiannessType Endianness { get; set; }
        public byte[] SvrData { get; set; } = Array.Empty<byte>();
        public bool SvrOverwrite { get; set; }
        public bool FillCodeFlash { get; set; }
        public bool FillDataFlash { get; set; }
        public List<AddressRange> RangeInclude { get; } = new List<AddressRange>();
        public List<AddressRange> RangeExclude { get; } = new List<AddressRange>();

        public List<string> HexFiles { get; } = new List<string>();
        public List<AddressedFile> BinaryFiles { get; } = new List<AddressedFile>();
        public List<AddressedData> BinaryData { get; } = new List<AddressedData>();
        public string FilePassword { get; set; } = "";
        public List<AddressedFile> UserKeyFiles { get; } = new List<AddressedFile>();
        public Dictionary<OptionDataType, byte[]> FlashOptions { get; } = new Dictionary<OptionDataType, byte[]>();
        public string OutputImageFileName { get; set; } = "";
        public DlmStateType DlmState { get; set; } = DlmStateType.CM;
        public string ReadFileName { get; set; } = "";
        public List<ReadInfo> ReadBinary { get; } = new List<ReadInfo>();
        public List<ReadInfo> ReadView { get; } = new List<ReadInfo>();
        public FileType Format { get; set; } = FileType.Motorola;
        public ViewSizeType ViewSize { get; set; } = ViewSizeType.Size1;
        public List<Write32Info> Write32 { get; } = new List<Write32Info>();
        public List<WriteBitInfo> WriteBit { get; } = new List<WriteBitInfo>();
        public string Log { get; set; } = "";
        public string TraceLog { get; set; } = "";

        public bool Erase { get; set; }
        public bool EraseChip { get; set; }
        public bool Program { get; set; }
        public bool Verify { get; set; }
        public bool Signature { get; set; }
        public bool BlankCheck { get; set; }
        public bool CheckSum { get; set; }
        public bool CheckSumFile { get; set; }
        /// <summary>
        /// Turned on by a non-blank output image file name rather than by a separate flag.
        /// </summary>
        public bool WriteToImageFile => !OutputImageFileName.IsNullOrWhiteSpace();
        public BlankCheckModeType BlankCheckMode { get; set; }

        public bool VerifyByTransfer { get; set; }
        public bool UseCrc { get; set; }
        public bool SkipErase { get; set; }
        public bool SkipVerifyID { get; set; }
        public bool SkipVerifyFlashOption { get; set; }
        public bool NoErrorCheckRange { get; set; }
        public bool TransitionState { get; set; }
        public bool UseUniqueID { get; set; }
        public bool SwasRecover { get; set; }
        public bool ReadFlashOptions { get; set; }
        public bool SkipBlankRead { get; set; }

        public bool NoQuery { get; set; }
        public bool NoProgress { get; set; }
        public bool ShowTime { get; set; }
        public bool NoColor { get; set; }
        public bool ShowTrace { get; set; }
        public bool SkipCheckAreaOver { get; set; }
        public bool DebugMode { get; set; }

        public bool HasAnyListAction => ListDevices || ListTools || ListPorts || ListInterfaces || ListSpeeds || ListFlashOptions;
        /// <summary>
        /// Sequence actions run on RunFlashActions' second path, and single actions run on its
        /// exclusive first path.
        /// </summary>
        public bool HasAnySequenceFlashAction => Erase || Program || Verify || Signature || BlankCheck || CheckSum || CheckSumFile || WriteToImageFile;
        public bool HasAnySingleFlashAction => EraseChip || TransitionState || SwasRecover || HasAnyReadAction || HasAnyReadModifyWriteAction;
        /// <summary>
        /// Write32 and WriteBit requests count as read-modify-write and therefore also as device
        /// memory read, erase, write and verify in the properties below.
        /// </summary>
        public bool HasAnyReadModifyWriteAction => Write32.Any() || WriteBit.Any();

        public bool HasAnyMemoryReadAction => !ReadFileName.IsNullOrWhiteSpace() || ReadBinary.Any() || ReadView.Any();
        public bool HasAnyReadAction => ReadFlashOptions || HasAnyMemoryReadAction;
        public bool HasAnyFlashAction => HasAnySequenceFlashAction || HasAnySingleFlashAction;
        /// <summary>
        /// The connection-time consistency check compares these actions against
        /// SpecifiedAnyUserData.
        /// </summary>
        public bool HasAnyDataRequiredAction => Program || Verify || CheckSumFile || WriteToImageFile;
        /// <summary>
        /// Includes list actions, so ListSpeeds or ListFlashOptions alone still lead Run to connect
        /// to the device.
        /// </summary>
        public bool HasAnyAction => HasAnyListAction || HasAnyFlashAction || HasAnyReadAction;

        public bool HasActionWithDeviceMemoryRead => HasAnyMemoryReadAction || HasAnyReadModifyWriteAction;

        public bool HasActionWithDeviceErase => Erase || EraseChip || HasAnyReadModifyWriteAction;
        public bool HasActionWithDeviceWrite => Program || HasAnyReadModifyWriteAction;
        public bool HasActionWithDeviceVerify => Verify || HasAnyReadModifyWriteAction;

        /// <summary>
        /// User keys and flash options count as user data too, alongside hex and binary input.
        /// </summary>
        public bool SpecifiedAnyUserData => HexFiles.Any() || BinaryFiles.Any() || BinaryData.Any() || UserKeyFiles.Any() || FlashOptions.Any();

        /// <summary>
        /// Set by Run from the loaded buffer after device connection, and false until then.
        /// </summary>
        public bool HasAnyUserDataInHexBuffer { get; set; }
        public bool HasAnyUserKeysInHexBuffer { get; set; }
        public bool HasAnyFlashOptionsInHexBuffer { get; set; }

        public bool RunProgramUserData => Program && HasAnyUserDataInHexBuffer;
        public bool RunVerifyUserData => Verify && HasAnyUserDataInHexBuffer;
        public bool RunProgramUserKey => Program && HasAnyUserKeysInHexBuffer;
        public bool RunVerifyUserKey => Verify && HasAnyUserKeysInHexBuffer;
        public bool RunProgramFlashOption => Program && HasAnyFlashOptionsInHexBuffer;
        /// <summary>
        /// Only the flash option verify can also be turned off by SkipVerifyFlashOption.
        /// </summary>
        public bool RunVerifyFlashOption => Verify && HasAnyFlashOptionsInHexBuffer && !SkipVerifyFlashOption;
        /// <summary>
        /// Example: Program with a buffer holding only user keys makes RunProgramAndVerifyUserKey
        /// true and RunProgramAndVerifyUserData false.
        /// </summary>
        public bool RunProgramAndVerifyUserData => RunProgramUserData || RunVerifyUserData;
        public bool RunProgramAndVerifyUserKey => RunProgramUserKey || RunVerifyUserKey;
        public bool RunProgramAndVerifyFlashOption => RunProgramFlashOption || RunVerifyFlashOption;
    }
}
