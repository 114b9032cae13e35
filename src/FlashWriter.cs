/*
 * Runs the device side of a command-line flash programming session through a Flash object. It
 * loads the project's files and settings into a HexBuffer, opens the tool, connects to the device,
 * and sets up clock and baud rate. It then runs blank check, erase, program, verify, checksum and
 * read actions, and prints the device's flash options. Every routine takes the same Flash and
 * ProjectData and writes progress to Terminal. Some setup routines fill in zero project values
 * such as Speed and InputClock with device defaults, so later routines see the filled-in values.
 * Address ranges for range-based actions all pass through one filter built from the project's
 * include and exclude ranges.
 */
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Common.CommandLine;
using static Elmerex.FlashProgrammer.RFP.CLI.CommandLine;
using Elmerex.FlashProgrammer.Type;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Elmerex.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Device operation routines
    /// </summary>
    static class FlashWriter
    {
        /// <summary>
        /// Fills writeData from the project in a fixed order: password, hex files, binary files,
        /// raw data, user keys, then flash options. The user key and flash option steps test
        /// IsImageFileLoaded, so they depend on the hex files having been loaded first.
        /// </summary>
        public static void LoadUserData(HexBuffer writeData, ProjectData project)
        {
            // Password
            if(!project.FilePassword.IsNullOrWhiteSpace())
            {
                writeData.SetPassword(project.FilePassword);
            }

            // Hex file
            if(project.HexFiles.Count > 1 && project.HexFiles.Any(RfpFile.IsImageFile))
            {
                throw new ArgumentException("Multiple files cannot be specified with image file");
            }
            foreach(var file in project.HexFiles)
            {
                // Size and CRC are read and printed before the file's contents are loaded into the
                // buffer.
                var info = RfpFile.GetFileInfo(file);
                Terminal.WriteLine($"Load: {file.DP()} (Size={info.Size}, CRC={info.Crc:X8})");
                writeData.LoadFile(file);
            }

            // Binary file
            foreach(var binary in project.BinaryFiles)
            {
                Terminal.WriteLine($"Load: {binary.FileName.DP()} (Offset={binary.Address:X8})");
                writeData.LoadBinary(binary.FileName, binary.Address, FileFlags.Pad);
            }

            // Data
            foreach(var binary in project.BinaryData)
            {
                // Inline data entries go straight into the buffer at their address and print no
                // log line.
                writeData.Write(binary.Address, binary.Data);
            }

            // User Key
            foreach(var key in project.UserKeyFiles)
            {
                Terminal.WriteLine($"Load: {key.FileName.DP()} (Offset={key.Address:X8})");
                // This test runs once per entry, so the error is raised only when the project
                // actually lists a user key while an image file is loaded.
                if(writeData.IsImageFileLoaded)
                {
                    throw new ArgumentException(Messages.ImageFileWithUnusedOption("userkey"));
                }
                writeData.LoadUserKey(key.FileName, key.Address);
            }

            // Option
            foreach(var option in project.FlashOptions)
            {
                // As with user keys, a flash option is refused once an image file is in the
                // buffer, and the test runs only when at least one option is given.
                if(writeData.IsImageFileLoaded)
                {
                    throw new ArgumentException(Messages.ImageFileWithUnusedOption("flashoption"));
                }
                writeData.SetOption(option.Key, option.Value);
            }
        }

        /// <summary>
        /// Turns the given memory areas into address ranges. It keeps only what lies inside the
        /// project's include ranges and drops the exclude ranges. It then splits the result at the
        /// device's area boundaries so that no range spans two areas. An empty result throws, so
        /// callers never receive an empty array.
        /// </summary>
        private static AddressRange[] GetFilteredAddressRanges(Flash flash, IEnumerable<MemoryAreaInfo> memoryAreas, ProjectData project)
        {
            var ranges = memoryAreas.ToAddressRange()
                .FilterAddress(project.RangeInclude)
                .RemoveAddress(project.RangeExclude)
                .SplitByArea(flash.Device.Memory)
                .ToArray();
            if(ranges.Empty())
            {
                throw new ArgumentException("No range for processing");
            }
            return ranges;
        }

        /// <summary>
        /// Each Get…AddressRanges helper narrows the device's areas to those that support one
        /// action before the shared include and exclude filtering.
        /// </summary>
        internal static AddressRange[] GetEraseAddressRanges(Flash flash, ProjectData project)
        {
                return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsErase), project);
        }

        internal static AddressRange[] GetWriteAddressRanges(Flash flash, ProjectData project)
        {
            return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsWrite), project);
        }

        internal static AddressRange[] GetBlankCheckAddressRanges(Flash flash, ProjectData project)
        {
            return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsBlankCheck), project);
        }

        internal static AddressRange[] GetCheckSumAddressRanges(Flash flash, ProjectData project)
        {
            return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsCheckSum), project);
        }

        internal static AddressRange[] GetReadAddressRanges(Flash flash, ProjectData project)
        {
            // Reading uses every memory area, with no capability filter.
            return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas, project);
        }

        /// <summary>
        /// Builds the open flags from the DTR and RTS reset settings, opens the tool, and prints
        /// what was opened. Each setting is one enum value, so at most one of Reset or ResetInvert
        /// is added per signal.
        /// </summary>
        public static void ConnectToTool(Flash flash, ProjectData project)
        {
            var flags = OpenFlags.DontCare;
            if(project.DtrReset == ComPortReset.Reset)
            {
                flags |= OpenFlags.DtrReset;
            }
            if(project.DtrReset == ComPortReset.ResetInvert)
            {
                flags |= OpenFlags.DtrResetInvert;
            }
            if(project.RtsReset == ComPortReset.Reset)
            {
                flags |= OpenFlags.RtsReset;
            }
            if(project.RtsReset == ComPortReset.ResetInvert)
            {
                flags |= OpenFlags.RtsResetInvert;
            }

            flash.Open(project.Device, project.Tool, project.ToolName, project.Interface, flags);

            // The serial name is shown in parentheses only when the tool reports one.
            if(flash.Tool.SerialName.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Tool: " + flash.Tool.Name);
            }
            else
            {
                Terminal.WriteLine("Tool: " + flash.Tool.Name + " (" + flash.Tool.SerialName + ")");
            }
            if(!flash.Tool.InterfaceName.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Interface: " + flash.Tool.InterfaceName);
            }

            // An update line and a version line can both print, because these two checks are
            // independent.
            if(flash.Tool.IsUpdated)
            {
                Terminal.WriteLine("Tool Firmware Update: V" + flash.Tool.OldVersion + " -> V" + flash.Tool.Version);
            }
            if(flash.Tool.HasVersion)
            {
                Terminal.WriteLine("Tool Firmware Version: V" + flash.Tool.Version);
            }
        }

        /// <summary>
        /// Prints a blank line, then closes the tool. RunAfterDisconnect selects CloseType.Reset;
        /// otherwise the close type is DontCare.
        /// </summary>
        public static void DisconnectFromTool(Flash flash, ProjectData project)
        {
            Terminal.WriteLine();
            flash.Close(project.RunAfterDisconnect ? CloseType.Reset : CloseType.DontCare);
        }

        /// <summary>
        /// Does nothing on tools without a power supply. A Voltage of zero or less leaves the
        /// supply untouched and prints OFF; for example, 3.3 calls SetPowerSupply(3.3) and prints
        /// "3.3V".
        /// </summary>
        public static void OutputPowerSupply(Flash flash, ProjectData project)
        {
            if(flash.Tool.HasPowerSupply)
            {
                var voltage = "OFF";
                if(project.Voltage > 0)
                {
                    flash.SetPowerSupply(project.Voltage);
                    voltage = $"{project.Voltage:0.0}V";
                }
                Terminal.WriteLine("Emulator power supply: " + voltage);
            }
        }

        /// <summary>
        /// Registers authentication data, drives the mode pin if needed, and builds the connect
        /// flags before calling Connect. Connect receives all of these settings at once, so they
        /// must be in place before it runs.
        /// </summary>
        public static void ConnectToDevice(Flash flash, ProjectData project)
        {
            foreach(var auth in project.Authentication)
            {
                // Each authentication entry is passed on by key before connecting.
                flash.SetConnectInfo(auth.Key, auth.Value);
            }

            if(project.SvrOverwrite)
            {
                // Runs after the authentication loop, so when SvrOverwrite is set it is the last
                // Z2_PCKEY value handed to SetConnectInfo.
                flash.SetConnectInfo(SecurityType.Z2_PCKEY, project.SvrData);
            }

            // The mode pin is set only for pin mode entry on a tool with user I/O, and the code
            // waits 10 ms after setting it before connecting.
            if(flash.Tool.HasUserIO && project.ModeEntry == ModeEntryType.Pin)
            {
                flash.SetModePin(project.ModeEntryPort);
                Thread.Sleep(10);
            }

            var flags = ConnectFlags.DontCare;
            if(project.WideVoltage)
            {
                flags |= ConnectFlags.RL78MC34348;
            }
            // Any endianness other than Big selects LittleEndian, so exactly one of the two flags
            // is always set.
            if(project.Endianness == EndiannessType.Big)
            {
                flags |= ConnectFlags.BigEndian;
            }
            else
            {
                flags |= ConnectFlags.LittleEndian;
            }

            // Non-RL78 devices connect with an initial baud rate of 0.
            var initialBaudrate = 0;
            if(flash.DeviceType.IsRL78Family())
            {
                // Use initial communication speed
                if(project.Speed == 0)
                {
                    // The default is written back into project.Speed. SetupDeviceBaudrate later
                    // finds a nonzero Speed, so on RL78 devices it keeps this value instead of
                    // baudrateInfo.DefaultBaudrate.
                    project.Speed = flash.DefaultInitialBaudrate;
                }
                initialBaudrate = project.Speed;
            }

            flash.Connect(project.ModeEntry, initialBaudrate, flags);
        }

        /// <summary>
        /// Acts only when the device reports that clock setup is required. An InputClock of 0 in
        /// the project means no clock was given. When the device offers a range, the user is asked
        /// for a value; otherwise the minimum of the range is used. The chosen value is stored back
        /// in the project.
        /// </summary>
        public static void SetupDeviceClock(Flash flash, ProjectData project)
        {
            flash.GetClockInfo(out var clockInfo);
            if(clockInfo.IsSetupRequired)
            {
                // Ask the main clock again when the device unquestionably requires the main clock
                if(project.InputClock == 0)
                {
                    if(clockInfo.HasRangeInputClock)
                    {
                        project.InputClock = QueryInputClock(clockInfo);
                    }
                    else
                    {
                        project.InputClock = clockInfo.InputClock.Min;
                    }
                }

                if(project.InputClock > 0)
                {
                    // Hz is converted to MHz for display; for example, 12000000 prints "Main
                    // Clock: 12 MHz". A value that is still 0 prints nothing, but SetupClock is
                    // still called with it.
                    Terminal.WriteLine($"Main Clock: {project.InputClock / 1000000.0} MHz");
                }
                flash.SetupClock(project.InputClock, 0, 0);
            }
        }

        /// <summary>
        /// Prompts until the user enters a clock inside clockInfo.InputClock. An out-of-range entry
        /// simply prompts again with no message, and empty input aborts with a CancelApi
        /// RfpException.
        /// </summary>
        private static int QueryInputClock(ClockInfo clockInfo)
        {
            var mainClock = 0;
            while(true)
            {
                var line = Terminal.Query($"Main clock [MHz] ({clockInfo.InputClock.Min / 1000000.0:0.0} - {clockInfo.InputClock.Max / 1000000.0:0.0})");
                if(line.IsNullOrWhiteSpace())
                {
                    throw new RfpException(ResultCodes.CancelApi, "User Cancelled");
                }

                // The MHz text is scaled by 1000000 to the same Hz unit as InputClock.Min and Max,
                // so an entry of 8 becomes 8000000 before the range test.
                mainClock = ParameterConverter.ToIntegerWithFloatingPoint(line, 1000000);

                if(clockInfo.InputClock.InRange(mainClock))
                {
                    break;
                }
            }
            return mainClock;
        }

        /// <summary>
        /// A zero Speed takes the device's default baud rate, and that value is stored back in the
        /// project.
        /// </summary>
        public static void SetupDeviceBaudrate(Flash flash, ProjectData project)
        {
            flash.GetBaudrateInfo(out var baudrateInfo);

            // Determine speed
            if(project.Speed == 0)
            {
                project.Speed = baudrateInfo.DefaultBaudrate;
            }

            if(flash.Tool.HasSpeed)
            {
                // The "#,0" format groups thousands, so 115200 prints as "115,200 bps". The line
                // appears only on tools that report a speed.
                Terminal.WriteLine($"Speed: {project.Speed:#,0} bps");
            }

            // Automatic setup
            if(baudrateInfo.IsSetupRequired)
            {
                flash.SetupBaudrate(project.Speed);
            }

            // GetDeviceInfo runs after baud rate setup, and the device name printed next comes
            // from flash.Device.
            flash.GetDeviceInfo();
            Terminal.WriteLine("Connected to " + flash.Device.DeviceName);
        }

        /// <summary>
        /// True when any erase, write, verify or memory-read action is planned, or when a state
        /// transition was requested explicitly.
        /// </summary>
        private static bool NeedsAutomaticStateTransition(ProjectData project)
        {
            return project.HasActionWithDeviceErase || project.HasActionWithDeviceWrite || project.HasActionWithDeviceVerify || project.HasActionWithDeviceMemoryRead || project.TransitionState;
        }

        /// <summary>
        /// Automatically adjust the device state
        /// </summary>
        /// <param name="flash"></param>
        /// <param name="writeData"></param>
        /// <param name="project"></param>
        public static void PrepareDeviceStateTransition(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // Only TrustZone devices take part. Information events are muted while the current
            // state is read and the precondition check runs.
            if(flash.Device.HasTrustZone)
            {
                flash.SuppressInformationEvent = true;
                // The state is captured before the precondition check and is what decides the
                // SSD-to-DLM step below.
                var initialState = flash.ReadState();

                // Check whether the state transition is possible with the file
                if(project.TransitionState || (project.Program && writeData.HasOption(OptionDataType.SecurityPolicy)))
                {
                    Terminal.Write("Checking whether the state transition is possible: ");
                    // The Precondition flag asks the device to test whether the file's security
                    // policy could be applied. "OK" prints once this call returns. The check runs
                    // when a transition was requested, or when programming with a file that
                    // carries a security policy.
                    flash.WriteDeviceOption(writeData, OptionDataType.SecurityPolicy, WriteDeviceOptionFlags.Precondition);
                    Terminal.WriteLine("OK");
                }

                flash.SuppressInformationEvent = false;

                // Automatic transition from SSD to DLM
                if(initialState == DlmStateType.Ssd && NeedsAutomaticStateTransition(project))
                {
                    // Moves an SSD device to DLM only when some planned action needs it, as
                    // decided by NeedsAutomaticStateTransition.
                    flash.WriteState(DlmStateType.Dlm);
                }
            }
        }

        public static void TransitionState(Flash flash, ProjectData project)
        {
            // Write the state transition part of the file to the device
            flash.WriteState(project.DlmState, project.UseUniqueID);
            Terminal.WriteLine();
        }

        /// <summary>
        /// Prints the device's identity, then its TrustZone state and key injection status, then
        /// one line per memory area. Identity fields the device leaves blank are skipped.
        /// </summary>
        public static void ShowDeviceSignature(Flash flash)
        {
            Terminal.WriteLine("Signature:");
            if(!flash.Device.DeviceName.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Device: " + flash.Device.DeviceName);
            }
            if(!flash.Device.DeviceVersion.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Firmware Version: " + flash.Device.DeviceVersion);
            }
            if(!flash.Device.DeviceID.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Unique ID: " + flash.Device.DeviceID);
            }
            if(!flash.Device.DeviceCode.IsNullOrWhiteSpace())
            {
                Terminal.WriteLine("Device Code: " + flash.Device.DeviceCode);
            }
            if(flash.Device.HasTrustZone)
            {
                // Information events are muted around the state and key queries, so only the
                // formatted Yes/No lines appear.
                flash.SuppressInformationEvent = true;
                Terminal.Write("Current state: ");
                Terminal.WriteLine(flash.ReadState().DisplayName());
                Terminal.Write("SECDBG Key Injection: ");
                Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.SecureDebugKeyOption).ToYesNoString());
                Terminal.Write("NONSECDBG Key Injection: ");
                Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.NonSecureDebugKeyOption).ToYesNoString());
                Terminal.Write("RMA Key Injection: ");
                Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.RmaKeyOption).ToYesNoString());
                flash.SuppressInformationEvent = false;
            }
            Terminal.WriteLine();

            Terminal.WriteLine("Memory Info:");
            foreach(var area in flash.Device.Memory.Areas)
            {
                // Each area prints its first and last address as 8-digit hex, its name and its
                // block size.
                Terminal.WriteLine($"{area.Address:X8} - {area.EndAddress:X8}: {area.Name} (Block Size: {area.BlockSize.ToByteSizeWithUnit()})");
            }
            Terminal.WriteLine();
        }

        /// <summary>
        /// Checks each target and reports Blank or Not Blank for it. The loop goes on after a
        /// non-blank result, so every target is reported. The return value is true only when all
        /// targets are blank.
        /// </summary>
        public static bool BlankCheck(Flash flash, ProjectData project)
        {
            // Blank check
            var isBlank = true;
            var ranges = GetBlankCheckAddressRanges(flash, project);
            Terminal.WriteLine(EventProcessType.BlankCheck.DisplayName());
            flash.SuppressInformationEvent = true;

            // Devices that support range blank checks are checked on the filtered ranges, aligned
            // to the write unit. Other devices are checked per area type covered by the ranges,
            // and the whole of each area is checked.
            if(flash.Device.SupportsRangeBlankCheck)
            {
                foreach(var range in ranges.AlignWriteUnit(flash.Device))
                {
                    Terminal.Write(flash.RangeLogMessage(range) + ": ");
                    flash.BlankCheck(range, out var result);
                    if(!result)
                    {
                        isBlank = false;
                    }
                    Terminal.WriteLine(result ? "Blank" : "Not Blank");
                }
            }
            else
            {
                foreach(var area in flash.Device.Memory.GetAreaTypes(ranges))
                {
                    Terminal.Write(flash.RangeLogMessage(area) + ": ");
                    flash.BlankCheck(area, out var result, out _);
                    if(!result)
                    {
                        isBlank = false;
                    }
                    Terminal.WriteLine(result ? "Blank" : "Not Blank");
                }
            }
            flash.SuppressInformationEvent = false;
            Terminal.WriteLine();
            return isBlank;
        }

        public static void Erase(Flash flash, ProjectData project)
        {
            // Erase
            var ranges = GetEraseAddressRanges(flash, project);
            // Erases the filtered erasable ranges in a single call.
            flash.Erase(ranges);
            Terminal.WriteLine();
        }

        /// <summary>
        /// Builds a device image file instead of writing to a device. The same buffer is passed as
        /// both source and destination of WriteToHexBuffer. The output directory is created before
        /// the buffer is saved as an image file.
        /// </summary>
        public static void WriteToImageFile(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // Write data to the file
            var ranges = GetWriteAddressRanges(flash, project);
            var flags = FlashFlags.None;
            if(project.FillCodeFlash)
            {
                flags |= FlashFlags.FillCodeFlash;
            }
            if(project.FillDataFlash)
            {
                flags |= FlashFlags.FillDataFlash;
            }
            flash.WriteToHexBuffer(writeData, writeData, ranges, flags);
            Terminal.WriteLine("Save File: " + project.OutputImageFileName);
            FilePath.CreateFileDirectory(project.OutputImageFileName);
            writeData.SaveFile(project.OutputImageFileName, FileType.ImageFile);
            Terminal.WriteLine();
        }

        /// <summary>
        /// Programs or verifies code and data flash over the filtered write ranges. The fill flags
        /// apply to both paths.
        /// </summary>
        public static void ProgramAndVerifyUserData(Flash flash, HexBuffer writeData, ProjectData project)
        {
            //// User data (code flash, data flash)
            var ranges = GetWriteAddressRanges(flash, project);
            var flags = FlashFlags.None;
            if(project.FillCodeFlash)
            {
                flags |= FlashFlags.FillCodeFlash;
            }
            if(project.FillDataFlash)
            {
                flags |= FlashFlags.FillDataFlash;
            }

            // When programming, verification runs inside the same Write call through
            // VerifyAfterWrite. SkipErase exists only on this path.
            if(project.RunProgramUserData)
            {
                var writeFlags = flags;
                if(project.SkipErase)
                {
                    writeFlags |= FlashFlags.SkipErase;
                }
                if(project.RunVerifyUserData)
                {
                    writeFlags |= FlashFlags.VerifyAfterWrite;
                }
                if(project.VerifyByTransfer)
                {
                    writeFlags |= FlashFlags.VerifyByTransfer;
                }
                if(project.SkipVerifyID)
                {
                    writeFlags |= FlashFlags.SkipVerifyID;
                }
                flash.Write(writeData, ranges, writeFlags);
            }
            else if(project.RunVerifyUserData)
            {
                var verifyFlags = flags;
                if(project.VerifyByTransfer)
                {
                    verifyFlags |= FlashFlags.VerifyByTransfer;
                }
                if(project.SkipVerifyID)
                {
                    verifyFlags |= FlashFlags.SkipVerifyID;
                }
                flash.Verify(writeData, ranges, verifyFlags);
            }
            Terminal.WriteLine();
        }

        /// <summary>
        /// Programs the user key area, with verification folded into the write when both are
        /// requested, or only verifies it. Neither action set prints just a blank line.
        /// </summary>
        public static void ProgramAndVerifyUserKey(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // User key
            if(project.RunProgramUserKey)
            {
                var flags = FlashFlags.None;
                if(project.RunVerifyUserKey)
                {
                    flags |= FlashFlags.VerifyAfterWrite;
                }
                flash.Write(writeData, AreaType.UserKey, flags);
            }
            else if(project.RunVerifyUserKey)
            {
                flash.Verify(writeData, AreaType.UserKey);
            }
            Terminal.WriteLine();
        }

        /// <summary>
        /// Handles the flash option area in the same way as the user key. SkipVerifyID is added on
        /// both the write path and the verify-only path.
        /// </summary>
        public static void ProgramAndVerifyFlashOption(Flash flash, HexBuffer writeData, ProjectData project)
        {
            //// Flash option
            if(project.RunProgramFlashOption)
            {
                var flags = FlashFlags.None;
                if(project.RunVerifyFlashOption)
                {
                    flags |= FlashFlags.VerifyAfterWrite;
                }
                if(project.SkipVerifyID)
                {
                    flags |= FlashFlags.SkipVerifyID;
                }
                flash.Write(writeData, AreaType.FlashOption, flags);
            }
            else if(project.RunVerifyFlashOption)
            {
                var flags = FlashFlags.None;
                if(project.SkipVerifyID)
                {
                    flags |= FlashFlags.SkipVerifyID;
                }
                flash.Verify(writeData, AreaType.FlashOption, flags);
            }
            Terminal.WriteLine();
        }

        /// <summary>
        /// Selects the checksum type, then prints device checksums, file checksums, or both over
        /// the same filtered ranges.
        /// </summary>
        public static void CheckSum(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // Checksum
            var sumType = flash.Device.DefaultChecksumType;
            // CRC16CCITT replaces the device default only when requested and supported by the
            // device. Otherwise the default is used without a warning.
            if(project.UseCrc && flash.Device.SupportsChecksumTypes.Contains(SumTypes.CRC16CCITT))
            {
                sumType = SumTypes.CRC16CCITT;
            }

            var ranges = GetCheckSumAddressRanges(flash, project);
            if(project.CheckSum)
            {
                Terminal.WriteLine("Calculating checksum of the device (" + sumType.DisplayName() + ")");
                // The list returned by ProcessCheckSum is not used; the values reach the user only
                // through the terminal.
                ProcessCheckSum(flash, ranges, sumType, writeData, false);
                Terminal.WriteLine();
            }
            if(project.CheckSumFile)
            {
                Terminal.WriteLine("Calculating checksum of the file (" + sumType.DisplayName() + ")");
                ProcessCheckSum(flash, ranges, sumType, writeData, true);
                Terminal.WriteLine();
            }
            Terminal.WriteLine();
        }

        /// <summary>
        /// Computes one checksum per target and prints it, with information events muted for the
        /// duration. File sums come from the buffer, and device sums come from the device. It
        /// returns the sums in the order printed.
        /// </summary>
        private static IEnumerable<uint> ProcessCheckSum(Flash flash, IEnumerable<AddressRange> targetRanges, SumTypes sumType, HexBuffer hexBuffer, bool isFileSum)
        {
            var results = new List<UInt32>();
            flash.SuppressInformationEvent = true;
            if(sumType.SupportsRangeCheckSum())
            {
                // Range-capable sum types work on the filtered ranges, aligned to the checksum
                // unit. Other types work per covered area type. In that case the file sum goes
                // through flash.HexChecksum, because it needs the device's area layout.
                foreach(var range in targetRanges.AlignCheckSumUnit(flash.Device))
                {
                    Terminal.Write(flash.RangeLogMessage(range) + ": ");
                    if(isFileSum)
                    {
                        hexBuffer.GetChecksum(sumType, range, out UInt32 fileChecksum);
                        // Two-byte sums print as 4 hex digits, and all others as 8. For example,
                        // 0x1A2B prints "1A2B" for a 16-bit type and "00001A2B" for a 32-bit one.
                        Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{fileChecksum:X4}" : $"{fileChecksum:X8}");
                        results.Add(fileChecksum);
                    }
                    else
                    {
                        flash.Checksum(sumType, range, out UInt32 deviceChecksum);
                        Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{deviceChecksum:X4}" : $"{deviceChecksum:X8}");
                        results.Add(deviceChecksum);
                    }
                }
            }
            else
            {
                foreach(var area in flash.Device.Memory.GetAreaTypes(targetRanges))
                {
                    Terminal.Write(flash.RangeLogMessage(area) + ": ");
                    if(isFileSum)
                    {
                        flash.HexChecksum(hexBuffer, sumType, area, out UInt32 fileChecksum);
                        Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{fileChecksum:X4}" : $"{fileChecksum:X8}");
                        results.Add(fileChecksum);
                    }
                    else
                    {
                        flash.Checksum(sumType, area, out UInt32 deviceChecksum);
                        Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{deviceChecksum:X4}" : $"{deviceChecksum:X8}");
                        results.Add(deviceChecksum);
                    }
                }
            }
            flash.SuppressInformationEvent = false;
            return results;
        }

        public static void EraseChip(Flash flash)
        {
            // Erase the entire chip
            flash.Erase(AreaType.Full);
            Terminal.WriteLine();
        }

        public static void SwasRecover(Flash flash)
        {
            flash.SwasRecover();
            Terminal.WriteLine();
        }

        /// <summary>
        /// Changes individual words on the device without losing the data around them. The target
        /// ranges are merged and widened to whole erase units, then read into a temporary buffer.
        /// The buffer is patched and the whole aligned span is written back with verification.
        /// Bytes outside the patched words are rewritten with their old values.
        /// </summary>
        public static void ReadModifyWrite(Flash flash, ProjectData project)
        {
            using(var data = new HexBuffer())
            {
                // SortAndMerge joins overlapping targets before alignment, so each erase unit is
                // read and written at most once.
                var ranges = project.Write32.Select(s => s.AddressRange)
                                .Concat(project.WriteBit.Select(s => s.AddressRange))
                                .SortAndMerge()
                                .AlignEraseUnit(flash.Device)
                                .ToArray();
                if(ranges.Empty())
                {
                    throw new ArgumentException("No range for processing");
                }

                var isBig = (project.Endianness == EndiannessType.Big);

                flash.Read(data, ranges);

                // Whole-word writes are applied first. A bit edit at the same address then works
                // on the new word, not on the value read from the device.
                foreach(var parameter in project.Write32)
                {
                    data.Write(parameter.Address, RfpConvert.UIntToByte(parameter.Data, isBig));
                }
                foreach(var parameter in project.WriteBit)
                {
                    // Bit edits read the current word from the buffer and store the result of
                    // ApplyBit using the project's byte order.
                    var value = data.ReadUInt(parameter.Address, isBig);
                    data.WriteUInt(parameter.Address, parameter.ApplyBit(value), isBig);
                }

                flash.Write(data, ranges, FlashFlags.VerifyAfterWrite);
                Terminal.WriteLine();
            }
        }

        /// <summary>
        /// Runs up to four independent read outputs: a full read into a formatted file, exact-range
        /// binary dumps, terminal hex views, and a flash option listing. Each read uses its own
        /// buffer, which is disposed after use.
        /// </summary>
        public static void Read(Flash flash, ProjectData project)
        {
            // Read data from the device and save it to a file
            if(!project.ReadFileName.IsNullOrWhiteSpace())
            {
                using(var data = new HexBuffer())
                {
                    var ranges = GetReadAddressRanges(flash, project);
                    // With SkipBlankRead set, the read is made with ReadFlags.SkipBlankRead;
                    // otherwise no read flags are passed.
                    flash.Read(data, ranges, project.SkipBlankRead ? ReadFlags.SkipBlankRead : ReadFlags.None);
                    Terminal.WriteLine("Save File: " + project.ReadFileName);
                    FilePath.CreateFileDirectory(project.ReadFileName);
                    data.SaveFile(project.ReadFileName, project.Format);
                    Terminal.WriteLine();
                }
            }

            foreach(var read in project.ReadBinary)
            {
                using(var data = new HexBuffer())
                {
                    var range = read.AddressRange;
                    // Binary dumps read exactly the requested range, without the area filtering
                    // that the full read uses. The range size is cast to int for SaveBinary.
                    flash.Read(data, range);
                    Terminal.WriteLine("Save File: " + read.FileName);
                    FilePath.CreateFileDirectory(read.FileName);
                    data.SaveBinary(read.FileName, range.Start, (int)range.Size);
                    Terminal.WriteLine();
                }
            }

            foreach(var view in project.ReadView)
            {
                using(var data = new HexBuffer())
                {
                    var range = view.AddressRange;
                    flash.Read(data, range);
                    // The viewed bytes are taken back out of the buffer for the same range and
                    // shown in units of project.ViewSize, using the project's byte order.
                    var buffer = data.Read(range.Start, (int)range.Size, GetDataFlags.Read);

                    Terminal.WriteLine();
                    Terminal.ViewMemory(range.Start, buffer, (uint)project.ViewSize, project.Endianness == EndiannessType.Big);
                    Terminal.WriteLine();
                }
            }

            if(project.ReadFlashOptions)
            {
                ReadFlashOptions(flash);
                Terminal.WriteLine();
            }
        }

        /// <summary>
        /// Reads the flash option area and prints one line per supported option that the read data
        /// contains. Each option type is formatted to suit its kind. Options missing from the read
        /// data are skipped, and an option type this switch does not know throws
        /// InvalidOperationException.
        /// </summary>
        private static void ReadFlashOptions(Flash flash)
        {
            using(var readBuffer = new HexBuffer())
            {
                flash.Read(readBuffer, AreaType.FlashOption);
                Terminal.WriteLine();
                Terminal.WriteLine("[Read flash options]");

                foreach(var optionType in flash.Device.SupportedFlashOptions)
                {
                    if(readBuffer.HasOption(optionType))
                    {
                        Terminal.Write(optionType.DisplayName() + ": ");
                        switch(optionType)
                        {
                            case OptionDataType.F1L1AddressOption:
                            case OptionDataType.F1L2AddressOption:
                                WriteFlashOptionStringUIntArray(readBuffer, optionType);
                                break;

                            case OptionDataType.AccessWindowOption:
                                WriteFlashOptionStringFlag(readBuffer, optionType, Names.AccessWindowFlagParameters);
                                break;

                            case OptionDataType.ProtectOption:
                                WriteFlashOptionStringFlag(readBuffer, optionType, Names.ProtectFlagParameters);
                                break;

                            case OptionDataType.F1xAddressArrayOption:
                            case OptionDataType.BootClusterSelectOption:
                            case OptionDataType.BootProtectOption:
                                WriteFlashOptionStringByteArray(readBuffer, optionType);
                                break;

                            case OptionDataType.F1L1ReprogrammingOption:
                            case OptionDataType.F1L2BootSwapOption:
                            case OptionDataType.DriverDataSizeOption:
                            case OptionDataType.ExceptionVectorSwitchingOption:
                                WriteFlashOptionStringUIntArray(readBuffer, optionType);
                                break;

                            case OptionDataType.SecurityPolicy:
                                WriteFlashOptionStringState(readBuffer, optionType, Names.DlmStateParameters);
                                break;

                            case OptionDataType.OtpOption:
                                WriteFlashOptionStringIntegerArray(readBuffer, optionType);
                                break;

                            case OptionDataType.ReadProtectionOption:
                                WriteFlashOptionStringFlag(readBuffer, optionType, Names.ReadProtectionFlagParameters);
                                break;

                            case OptionDataType.NonSecureF1x2AddressOption:
                                WriteFlashOptionStringByteArray(readBuffer, optionType);
                                break;

                            case OptionDataType.ExtraOption:
                                WriteFlashOptionStringFlag(readBuffer, optionType, Names.ExtraOptionFlagParameters);
                                break;

                            case OptionDataType.SecureDebugKeyOption:
                            case OptionDataType.NonSecureDebugKeyOption:
                            case OptionDataType.RmaKeyOption:
                                WriteFlashOptionStringByteArray(readBuffer, optionType);
                                break;

                            default:
                                throw new InvalidOperationException($"Unknown flash option: {optionType}");
                        }
                    }
                }
            }
        }

        private static void WriteFlashOptionStringUIntArray(HexBuffer readBuffer, OptionDataType type)
        {
            readBuffer.GetOption(type, out uint[] values);
            // Values print as comma-separated 8-digit hex; for example, {0x10, 0xFFFF} prints
            // "00000010,0000FFFF".
            Terminal.WriteLine(string.Join(',', values.Select(s => $"{s:X8}")));
        }

        private static void WriteFlashOptionStringIntegerArray(HexBuffer readBuffer, OptionDataType type)
        {
            readBuffer.GetOption(type, out uint[] values);
            // Same as the array above but in decimal; for example, {16, 255} prints "16,255".
            Terminal.WriteLine(string.Join(',', values.Select(s => $"{s}")));
        }

        private static void WriteFlashOptionStringByteArray(HexBuffer readBuffer, OptionDataType type)
        {
            readBuffer.GetOption(type, out byte[] values);
            // BitConverter joins bytes with dashes, and these are removed; for example, {0x0A,
            // 0xFF} prints "0AFF".
            Terminal.WriteLine(BitConverter.ToString(values).Replace("-", ""));
        }

        /// <summary>
        /// Prints the names of the parameters whose flag bits are set in the raw option value, or
        /// "none". The boxed uint can be unboxed to T only when T's underlying type is uint. A
        /// parameter whose value is 0 always matches, because HasFlag with 0 is true.
        /// </summary>
        private static void WriteFlashOptionStringFlag<T>(HexBuffer readBuffer, OptionDataType type, IReadOnlyDictionary<string, T> commandLineParameters) where T : Enum
        {
            var names = new List<string>();
            if(readBuffer.GetOption(type, out uint rawFlag))
            {
                var flag = (T)(object)rawFlag;
                names.AddRange(commandLineParameters.Where(s => flag.HasFlag(s.Value)).Select(s => s.Key));
            }
            if(names.Any())
            {
                Terminal.WriteLine(string.Join(',', names));
            }
            else
            {
                Terminal.WriteLine("none");
            }
        }

        /// <summary>
        /// Prints the first parameter name whose value exactly equals the raw option, in upper
        /// case. Unlike the flag printer, it prints nothing when the option is missing or no name
        /// matches.
        /// </summary>
        private static void WriteFlashOptionStringState<T>(HexBuffer readBuffer, OptionDataType type, IReadOnlyDictionary<string,T> commandLineParameters) where T : Enum
        {
            if(readBuffer.GetOption(type, out uint rawFlag))
            {
                var flag = (T)(object)rawFlag;
                var names = commandLineParameters.Where(s => flag.Equals(s.Value)).Select(s => s.Key).ToArray();
                if(names.Any())
                {
                    Terminal.WriteLine(names[0].ToUpperInvariant());
                }
            }
        }
    }
}
