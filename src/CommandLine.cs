/*
 * Defines the flash programmer's command-line grammar and turns one parsed command line into a
 * ProjectData object that describes a single run. InitializeParser registers every option with its
 * help text and positional parameters, then attaches the short aliases from Names.ShortNames.
 * Analyze loads the device list file and passes it, with the parser's results, to InternalAnalyze,
 * which fills ProjectData step by step and returns early when a list-* request is found.
 * ChangeProjectDataForDevice then clears some actions for one device, and
 * CheckProjectDataConsistency rejects conflicting actions and incomplete flash-option pairs. Names
 * supplies the option strings and the tables that map parameter words to enum values, and every
 * error surfaces as a thrown exception.
 */
namespace Elmerex.FlashProgrammer.RFP.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elmerex.FlashProgrammer.Api;
    using Elmerex.FlashProgrammer.Common;
    using Elmerex.FlashProgrammer.Common.CommandLine;
    using Elmerex.FlashProgrammer.Type;

    /// <summary>
    /// The class has no fields of its own. The parser built by InitializeParser, the DeviceListFile
    /// loaded in Analyze and the ProjectData being filled are all passed as arguments, and the only
    /// shared data are the read-only tables in Names.
    /// </summary>
    internal static class CommandLine
    {
        #region Command line definition

        /// <summary>
        /// Returns a new parser on every call. The Param calls on each option create positional
        /// slots, which InternalAnalyze later reads as item[0], item[1] and so on in the same
        /// order. The option strings come from Names, the same constants InternalAnalyze uses to
        /// query the parser, so registration and lookup cannot drift apart.
        /// </summary>
        internal static CommandLineParser InitializeParser()
        {
            var parser = new CommandLineParser() { Title = "Elmerex Flash Programmer CLI", Version = "V1.01" };
            parser.AddHelpOptions("?", "h", "help");
            parser.AddVersionOptions("ver", "version");
            parser.AddGlobalOptions(Names.NoLogo);

            // All options go into this one main category. The section comments below only group
            // the Add calls and create no categories of their own.
            var main = parser.MainCategory;

            // general section
            main.Add(Names.ListDevices, "Show supported devices");
            // Each list-* flag takes no parameter. InternalAnalyze tests them at different depths,
            // so -list-devices needs nothing else, -list-tools and -list-ports need -device, and
            // -list-interfaces also needs a tool.
            main.Add(Names.ListTools, "Show connected tools");
            main.Add(Names.ListPorts, "Show serial ports");
            main.Add(Names.ListInterfaces, "Show communication interfaces");
            main.Add(Names.ListSpeeds, "Show supported communication speeds");
            main.Add(Names.ListFlashOptions, "Show supported flash options");

            // Option (Abbreviation)
            main.Add(Names.Device, "Select device type").Param("<type>");
            // The single parameter may carry a serial after a colon. InternalAnalyze splits it
            // with ForceSplit(':'), so "e2:ABC" gives the tool word "e2" and the serial "ABC".
            main.Add(Names.Tool, "Select tool").Param("<type>[:<serial>]");
            main.Add(Names.Port, "Select serial port").Param("<name>");
            main.Add(Names.Interface, "Select communication type").Param("<type>");
            // The text is kept as an empty string when the option is absent and is converted by
            // ToIntegerWithUnit in InternalAnalyze.
            main.Add(Names.Speed, "Specify baud rate or communication speed (default: auto)").Param("<speed>[K|M]");
            main.Add(Names.Voltage, "Enable power supply (default: 0)").Param("<voltage>");
            main.Add(Names.WideVoltage, "Enable wide voltage mode of RL78 device");
            main.Add(Names.IOMode, "Select tool mode pin setting on device connection (default: auto)").Param("<mode>");
            // The third argument is a shared help entry for all six pins. IO1 to IO5 below are
            // added without help text, so the help shows "io<n>" once for the whole group.
            main.Add(Names.IO0, "Set io mode pin (n=0-5)", "io<n>").Param("<signal>");
            main.Add(Names.IO1).Param("<signal>");
            main.Add(Names.IO2).Param("<signal>");
            main.Add(Names.IO3).Param("<signal>");
            main.Add(Names.IO4).Param("<signal>");
            main.Add(Names.IO5).Param("<signal>");

            // InternalAnalyze reads only -run, into RunAfterDisconnect. -reset sets nothing, so
            // leaving out both options gives the same ProjectData as giving -reset.
            main.Add(Names.Run, "Release the reset signal and run the target device after disconnection").Exclusive(Names.Reset);
            main.Add(Names.Reset, "Reset target device after disconnection (Default)").Exclusive(Names.Run);

            // Each reset line has a normal form and an inverted form, and each form excludes its
            // partner. DtrReset and RtsReset therefore each receive at most one value, while one
            // DTR option and one RTS option may still be used together.
            main.Add(Names.Dtr, "Use DTR as reset signal").Exclusive(Names.DtrInv);
            main.Add(Names.DtrInv, "Use DTR as reset signal (Invert reset signal)").Exclusive(Names.Dtr);
            main.Add(Names.Rts, "Use RTS as reset signal").Exclusive(Names.RtsInv);
            main.Add(Names.RtsInv, "Use RTS as reset signal (Invert reset signal)").Exclusive(Names.Rts);

            // The frequency text is converted later by ToIntegerWithFloatingPoint with a scale
            // factor of 1000000.
            main.Add(Names.Osc, "Specify main clock frequency").Param("<freq>");
            // Each -auth has a type word from Names.AuthParameters and a code. Because
            // InternalAnalyze stores them with AddOrUpdate, a type given twice keeps only its last
            // code.
            main.Add(Names.Auth, "Specify authentication codes").Param("<type>").Param("<code>").Multiple();
            main.Add(Names.Endian, "Select endianness of bi-endian device (default: little)").Param("<endian>");
            // These two options have no help text and exclude each other, because each one sets
            // SvrOverwrite and writes SvrData in InternalAnalyze.
            main.Add(Names.SvrData).Param("<data>").Exclusive(Names.SvrOff);
            main.Add(Names.SvrOff).Exclusive(Names.SvrData);

            // The start and end addresses arrive as one parameter joined by a comma and are split
            // by ToAddressRange. Each repeat of the option adds one more range.
            main.Add(Names.Range, "Specify the target address range").Param("<start address>,<end address>").Multiple();
            main.Add(Names.RangeExclude, "Specify the non-target address range").Param("<start address>,<end address>").Multiple();
            // The area word is looked up in Names.FillParameters. The resulting FillTypes value is
            // tested for the Code and Data flags separately.
            main.Add(Names.Fill, "Fill empty space with 0xFF").Param("<area>");

            // -file, -bin, -data option have a dependent relationship about the order of parameters.
            main.Add(Names.File, "Use specified hex file").Alias("").Param("<hex file>").Multiple();
            // -bin and -data each take an address followed by a payload. They are read into
            // separate lists, BinaryFiles and BinaryData.
            main.Add(Names.Binary, "Use specified binary file").Param("<address>").Param("<file>").Multiple();
            main.Add(Names.Data, "Use specified data").Param("<address>").Param("<data>").Multiple();
            // Stored as plain text. When the option is absent, FilePassword is an empty string.
            main.Add(Names.RpePassword, "Specify file password to open RPE file").Param("<password>");

            // Same address-plus-file shape as -bin, but the entries go to UserKeyFiles.
            main.Add(Names.UserKey, "Use specified user key file").Param("<address>").Param("<file>").Multiple();
            // The type word is looked up in Names.FlashOptionNames. The data text is then
            // converted per type by CreateFlashOptionInfo, so its accepted format depends on the
            // type.
            main.Add(Names.FlashOption, "Use specified device flash options").Param("<type>").Param("<data>").Multiple();

            // command section
            main.Add(Names.Auto, "Same as -e -p -v");
            main.Add(Names.Erase, "Erase all blocks");
            // CheckProjectDataConsistency rejects -erase-chip whenever any other checked action is
            // also requested.
            main.Add(Names.EraseChip, "Erase all blocks and clear flash options");
            main.Add(Names.Program, "Write data to device");
            main.Add(Names.Verify, "Verify data in device");
            main.Add(Names.Signature, "Show device signature");
            main.Add(Names.BlankCheck, "Perform blank check on device");

            // The device checksum and the file checksum are separate flags. Both count as actions
            // in the consistency check.
            main.Add(Names.CheckSum, "Show flash memory checksum of device");
            main.Add(Names.CheckSumFile, "Show flash memory checksum of file");

            // The file name ends up in OutputImageFileName. The consistency check reads a separate
            // WriteToImageFile property of ProjectData.
            main.Add(Names.WriteToImageFile, "Write data to the RFP image file").Param("<file>");

            // option section
            main.Add(Names.BlankCheckMode, "Stop before process according to the results of the blank check (default: none)").Param("<mode>");
            main.Add(Names.VerifyByTransfer, "Use retransfer verification method if possible");
            main.Add(Names.Crc, "Use CRC for checksum if possible");
            main.Add(Names.NoErase, "Skip device erasure before programming");
            main.Add(Names.NoVerifyID, "Skip device ID code verification");
            main.Add(Names.NoVerifyFlashOption, "Skip device flash options verification");
            // -nocheck-range sets NoErrorCheckRange. The help-less -nocheck-range-force below sets
            // a different field, SkipCheckAreaOver.
            main.Add(Names.NoCheckRange, "Ignore file out-of-memory area errors");
            main.Add(Names.NoCheckRangeForce);

            // read
            main.Add(Names.ReadFlashOptions, "Read flash options from device");
            // -read-bin takes address, size and file as three separate parameters. -read-view
            // takes only address and size and has no output file.
            main.Add(Names.ReadFile, "Read device flash memory to hex file").Param("<file>");
            main.Add(Names.ReadBinary, "Read device flash memory to binary file").Param("<address>").Param("<size>").Param("<file>");
            main.Add(Names.ReadView, "Show device flash memory").Param("<address>").Param("<size>");

            // read option
            main.Add(Names.Format, "Select save file format of -read option (default: srec)").Param("<type>");
            main.Add(Names.ViewSize, "Select view size of -read-view option (default: 1)").Param("<size>");
            main.Add(Names.SkipBlankRead, "Skip blank area when reading");

            // other
            main.Add(Names.TransitionDlm, "Transition DLM state").Param("<state name>");

            // Used only when executing "dlm"
            main.Add(Names.UseUniqueID, "Use unique ID when transitioning DLM state");

            // Used only when executing dlm, read-modify-write, write32, writebit command
            main.Add(Names.SwasRecover);

            // write32bit
            main.Add(Names.Write32, "Write specified 32bit data to device").Param("<address>").Param("<data>[,<data>...]").Multiple();
            // The address and bit position are converted to numbers, but the bit value is handed
            // to WriteBitInfo as the raw text.
            main.Add(Names.WriteBit, "Write specified bit-data to device").Param("<address>").Param("<bit pos>").Param("<bit>").Multiple();

            // command line control
            main.Add(Names.NoQuery, "Suppress any console prompt and treat as cancel");
            // Stored through ToFilePath. When the option is absent, the value passed in is an
            // empty string.
            main.Add(Names.Log, "Save log to file").Param("<file>");
            main.Add(Names.NoProgress, "Suppress progress bar");

            // Undisplayed deprecated command
            main.Add(Names.TraceLog).Param("<file>");
            // These options have no help text, but InternalAnalyze still reads each one: -time
            // into ShowTime, -nocolor into NoColor, -showtrace into ShowTrace and -debug-enable
            // into DebugMode.
            main.Add(Names.Time);
            main.Add(Names.NoColor);
            main.Add(Names.ShowTrace);
            main.Add(Names.DebugEnable);

            // alias
            foreach (var (alias, name) in Names.ShortNames)
            {
                // Runs after every Add, so each target name in ShortNames is already registered
                // when its alias is attached. For example, alias "d" points to "device" and "rv"
                // to "read-view".
                main.SetAliasName(alias, name);
            }

            // The caller parses the arguments with this parser and then hands it to Analyze.
            return parser;
        }

        #endregion

        #region Analyze command line

        /// <summary>
        /// Interpret the results of the command line
        /// </summary>
        /// <param name="parser">A object that holds the analysis result of the command line</param>
        /// <param name="deviceListFilePath">Device list file path</param>
        /// <returns>The object containing the result of the analyzing</returns>
        public static ProjectData Analyze(CommandLineParser parser, string deviceListFilePath)
        {
            // The device list file is loaded on every call. If LoadFile reports failure, an
            // RfpCliException naming the path is thrown before any option is examined.
            var deviceList = new DeviceListFile();
            if (!deviceList.LoadFile(deviceListFilePath))
            {
                throw new RfpCliException(Messages.MissingInternalFile(deviceListFilePath));
            }

            // Device-specific clearing runs before the consistency check. For Rh850K2L_16 with
            // -auto and -erase-chip, EraseChip, Erase and Verify are cleared first, so only
            // Program reaches the check and no conflict is reported.
            var result = InternalAnalyze(parser, deviceList);

            ChangeProjectDataForDevice(result);

            CheckProjectDataConsistency(result);
            return result;
        }

        /// <summary>
        /// Interpret the results of the command line
        /// </summary>
        /// <param name="parser">
        /// A object that holds the analysis result of the command line
        /// </param>
        /// <param name="deviceList">
        /// Loaded device list file
        /// </param>
        /// <returns>The object containing the result of the analyzing</returns>
        private static ProjectData InternalAnalyze(CommandLineParser parser, DeviceListFile deviceList)
        {
            // Common section
            //// General
            var projectData = new ProjectData();

            // These general settings are read before the first early return below, so query,
            // logging, progress and colour settings also apply to every list-* request.
            projectData.NoQuery = parser.SpecifiedOption(Names.NoQuery);
            projectData.Log = parser.ReadSingleOptionParameterOrDefault(Names.Log, string.Empty).ToFilePath();
            projectData.TraceLog = parser.ReadSingleOptionParameterOrDefault(Names.TraceLog, string.Empty).ToFilePath();
            ////-noprogress               : Suppress progress bar
            projectData.NoProgress = parser.SpecifiedOption(Names.NoProgress);
            ////-time                     : Display execution time
            projectData.ShowTime = parser.SpecifiedOption(Names.Time);
            ////-nocolor                  : Do not color the log
            projectData.NoColor = parser.SpecifiedOption(Names.NoColor);
            projectData.ShowTrace = parser.SpecifiedOption(Names.ShowTrace);
            // Set only by the help-less -nocheck-range-force. It is independent of
            // NoErrorCheckRange, which -nocheck-range sets later in this method.
            projectData.SkipCheckAreaOver = parser.SpecifiedOption(Names.NoCheckRangeForce);
            projectData.DebugMode = parser.SpecifiedOption(Names.DebugEnable);

            // Device settings variations can be found in Devices.xml.
            // It contains all of the variations found in Devices.xml, whether they are specified or not.
            // It can be a duplication of a string used in the main process, but it does not affect much over the index.
            projectData.SupportedDeviceNames = deviceList.GetDeviceList().Select(s => s.NameInList);

            // Checked before -device is read, so the device list can be shown without choosing a
            // device. SupportedDeviceNames, already set above, is all the listing needs.
            if (parser.SpecifiedOption(Names.ListDevices))
            {
                projectData.ListDevices = true;

                return projectData;
            }

            // Unlike the OrDefault reads, this read has no fallback, so every path past this point
            // needs -device. The match below ignores case, so "R7F" and "r7f" select the same
            // entry.
            var deviceValue = parser.ReadSingleOptionParameter(Names.Device);
            var result = deviceList.GetDeviceList()
                                   .Where(s => s.NameInList.Equals(deviceValue, StringComparison.OrdinalIgnoreCase))
                                   .ToArray();
            // When no entry in the device list carries the given name, the raw device text is
            // reported as an invalid value.
            if (result.Empty())
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(deviceValue));
            }

            // If several entries match, the first one wins. Its Item1, not its NameInList, is the
            // key passed to every later deviceList query.
            var deviceName = result[0].Item1;

            //// Select device
            projectData.Device = deviceList.GetDeviceType(deviceName);

            // Retrieve the information of the target device and set the value.
            projectData.SupportedTools = deviceList.GetToolList(deviceName).Select(s => (CommType)s.Key);

            // When processing a command line in the above order, it has the effect of ignoring other settings.

            if (parser.SpecifiedOption(Names.ListTools))
            {
                // Tools and ports are listed once the device is known, before any tool or
                // interface option is read.
                projectData.ListTools = true;

                return projectData;
            }

            if (parser.SpecifiedOption(Names.ListPorts))
            {
                projectData.ListPorts = true;

                return projectData;
            }

            //// Select tool
            if (parser.SpecifiedOption(Names.Port))
            {
                // The port option has priority over the tool option.
                projectData.Tool = CommType.UART;
                // ToolName serves two purposes. Here it holds the serial port name, while the
                // -tool branch stores the tool serial in it.
                projectData.ToolName = parser.ReadSingleOptionParameter(Names.Port);
            }
            else
            {
                // The tool word goes through ToolParameters, where "com" also maps to UART. "-tool
                // com" therefore selects the same tool type as -port, but ToolName then comes from
                // the text after the colon.
                var (toolName, serial) = parser.ReadSingleOptionParameter(Names.Tool).ForceSplit(':');
                projectData.Tool = toolName.ToEnum(Names.ToolParameters);

                // "serial" may not be specified.
                projectData.ToolName = serial;
            }

            // When the device is different, if the specified tool cannot be supported
            if (!projectData.SupportedTools.Contains(projectData.Tool))
            {
                // Runs for both branches, so -port also fails on a device whose tool list lacks
                // UART.
                throw new ArgumentException(Messages.NotSupportFunction(projectData.Tool.DisplayName()));
            }

            //// Select communication mode
            var supportedInterfaces = deviceList.GetInterfaceList(deviceName, projectData.Tool).ToArray();

            // The interface list is materialised once because it is indexed for the default and
            // searched with Contains.
            projectData.SupportedInterfaces = supportedInterfaces;
            if (parser.SpecifiedOption(Names.ListInterfaces))
            {
                projectData.ListInterfaces = true;

                return projectData;
            }

            // The first interface listed for this device and tool is the default. If the list is
            // empty, this indexing throws IndexOutOfRangeException before -interface is examined.
            projectData.Interface = supportedInterfaces[0];

            if (parser.SpecifiedOption(Names.Interface))
            {
                // "uart" and "uart2" both map to Uart2; only "uart1" selects Uart1.
                projectData.Interface = parser.ReadSingleOptionParameter(Names.Interface, Names.InterfaceParameters);
            }

            // When the device is different, if the specified interface cannot be supported.
            if (!projectData.SupportedInterfaces.Contains(projectData.Interface))
            {
                throw new ArgumentException(Messages.NotSupportFunction(projectData.Interface.DisplayName()));
            }

            //// Select communication speed
            projectData.Speed = parser.ReadSingleOptionParameterOrDefault(Names.Speed, string.Empty).ToIntegerWithUnit();

            //// Voltage
            projectData.Voltage = parser.ReadSingleOptionParameterOrDefault(Names.Voltage, string.Empty).ToDouble();

            // The entry type comes from the device list. -iomode manual is the only setting that
            // overrides it, forcing Manual, while "auto" or no option keeps the device's value.
            projectData.WideVoltage = parser.SpecifiedOption(Names.WideVoltage);

            projectData.ModeEntry = deviceList.GetEntryType(deviceName);

            // With device, mode change mode.
            // Default value of IO setting
            if (parser.ReadSingleOptionParameterOrDefault(Names.IOMode, Names.IOModeParameters, IOModeType.Auto) == IOModeType.Manual)
            {
                projectData.ModeEntry = ModeEntryType.Manual;
            }

            // Specify GPIO
            // Default to "Hiz"
            projectData.ModeEntryPort.IO0 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO0, Names.IOParameters, PortLevel.Hiz));
            projectData.ModeEntryPort.IO1 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO1, Names.IOParameters, PortLevel.Hiz));
            projectData.ModeEntryPort.IO2 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO2, Names.IOParameters, PortLevel.Hiz));
            projectData.ModeEntryPort.IO3 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO3, Names.IOParameters, PortLevel.Hiz));
            projectData.ModeEntryPort.IO4 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO4, Names.IOParameters, PortLevel.Hiz));
            projectData.ModeEntryPort.IO5 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO5, Names.IOParameters, PortLevel.Hiz));

            // True only when -run is given. -reset and no option both leave it false.
            projectData.RunAfterDisconnect = parser.SpecifiedOption(Names.Run);

            // RTS, DTR
            if (parser.SpecifiedOption(Names.Dtr))
            {
                // When neither -dtr nor -dtr-inv is given, DtrReset keeps the value ProjectData
                // starts with. The same applies to RtsReset below.
                projectData.DtrReset = ComPortReset.Reset;
            }

            if (parser.SpecifiedOption(Names.DtrInv))
            {
                projectData.DtrReset = ComPortReset.ResetInvert;
            }

            if (parser.SpecifiedOption(Names.Rts))
            {
                projectData.RtsReset = ComPortReset.Reset;
            }

            if (parser.SpecifiedOption(Names.RtsInv))
            {
                projectData.RtsReset = ComPortReset.ResetInvert;
            }

            // OSC
            projectData.InputClock = parser.ReadSingleOptionParameterOrDefault(Names.Osc, string.Empty).ToIntegerWithFloatingPoint(1000000);

            // AUTH
            foreach (var item in parser.ReadOptionParameters(Names.Auth))
            {
                // The first parameter is the type word and the second is the code, converted by
                // ToBytes. "cid" and "cida" both map to CidA, so giving both keeps only the later
                // code.
                projectData.Authentication.AddOrUpdate(item[0].ToEnum(Names.AuthParameters), item[1].ToBytes());
            }

            // Defaults to little endian when -endian is absent.
            projectData.Endianness = parser.ReadSingleOptionParameterOrDefault(Names.Endian, Names.EndianParameters, EndiannessType.Little);
            // Both SVR options set SvrOverwrite. -svr-data supplies parsed bytes, and -svr-off
            // supplies the fixed DeviceData.SvrOffData. The parser keeps the two options
            // exclusive, so only one of the blocks below takes effect.
            if (parser.SpecifiedOption(Names.SvrData))
            {
                projectData.SvrOverwrite = true;
                projectData.SvrData = parser.ReadSingleOptionParameter(Names.SvrData).ToBytes();
            }

            if (parser.SpecifiedOption(Names.SvrOff))
            {
                projectData.SvrOverwrite = true;
                projectData.SvrData = DeviceData.SvrOffData;
            }

            #region Top-level commands

            //// Display the list specified by '-list' and exit.
            if (parser.SpecifiedOption(Names.ListSpeeds))
            {
                // These two lists return only after the device, tool, interface, speed, voltage
                // and authentication settings are resolved. All of those settings are already
                // stored when the list is produced.
                projectData.ListSpeeds = true;

                return projectData;
            }

            if (parser.SpecifiedOption(Names.ListFlashOptions))
            {
                projectData.ListFlashOptions = true;

                return projectData;
            }

            //// RANGE include/exclude
            foreach (var item in parser.ReadOptionParameters(Names.Range))
            {
                // Each -range adds one AddressRange. The include and exclude lists are filled
                // independently and are not compared with each other here.
                projectData.RangeInclude.Add(item[0].ToAddressRange());
            }

            foreach (var item in parser.ReadOptionParameters(Names.RangeExclude))
            {
                projectData.RangeExclude.Add(item[0].ToAddressRange());
            }

            // Without -fill the value is None, so both fill flags are false. Each flag is set only
            // when the chosen FillTypes value contains that flag.
            var fill = parser.ReadSingleOptionParameterOrDefault(Names.Fill, Names.FillParameters, FillTypes.None);
            projectData.FillCodeFlash = fill.HasFlag(FillTypes.Code);
            projectData.FillDataFlash = fill.HasFlag(FillTypes.Data);

            // The image file name is stored whether or not any other action is requested.
            projectData.OutputImageFileName = parser.ReadSingleOptionParameterOrDefault(Names.WriteToImageFile, string.Empty).ToFilePath();

            //// Binary
            ////-file                     : Specifying Intel HEX File
            {
                // Hex files are kept in the order the parser returns them.
                foreach (var item in parser.ReadOptionParameters(Names.File))
                {
                    projectData.HexFiles.Add(item[0].ToFilePath());
                }
            }

            ////-bin                      : Specifying Binary File
            ////-data                     : Specifying Binary Data
            {
                // The order in which the options are received from the analyzer.
                // -file test.mot -bin 0x1000 test.mot -data 0x2000 0x11223344 -file hardware.hex -bin 0x1000 hardware.mot -data 0x2000 11223344
                foreach (var item in parser.ReadOptionParameters(Names.Binary))
                {
                    // -bin and -data go into separate lists. The interleaving in the example above
                    // is therefore kept only within each list, not across the two lists.
                    projectData.BinaryFiles.Add(new ProjectData.AddressedFile(item[0].ToAddress(), item[1].ToFilePath()));
                }

                foreach (var item in parser.ReadOptionParameters(Names.Data))
                {
                    projectData.BinaryData.Add(new ProjectData.AddressedData(item[0].ToAddress(), item[1].ToBytes()));
                }
            }

            // The order of each option is determined in the stage of parsing the command line.
            //// RPE
            projectData.FilePassword = parser.ReadSingleOptionParameterOrDefault(Names.RpePassword, string.Empty);

            // User keys are stored like -bin entries: an address plus a file path.
            foreach (var item in parser.ReadOptionParameters(Names.UserKey))
            {
                projectData.UserKeyFiles.Add(new ProjectData.AddressedFile(item[0].ToAddress(), item[1].ToFilePath()));
            }

            //// Flash Options
            foreach (var item in parser.ReadOptionParameters(Names.FlashOption))
            {
                // Since the work loops as many times as there are Flash Option specifications, 
                // when the same ID is specified twice, it is overwritten with the last specified one.
                var itemType = item[0].ToEnum(Names.FlashOptionNames);
                // Conversion and validation of the data text depend on the type. A bad length or
                // word throws from CreateFlashOptionInfo before anything is stored.
                var itemData = CreateFlashOptionInfo(itemType, item[1]);
                projectData.FlashOptions.AddOrUpdate(itemType, itemData);
            }

            // Command List
            var isAutoOption = parser.SpecifiedOption(Names.Auto);
            // -auto only adds to the individual flags. For example, "-auto -erase" gives the same
            // three true flags as "-auto" alone.
            projectData.Erase = isAutoOption || parser.SpecifiedOption(Names.Erase);
            projectData.Program = isAutoOption || parser.SpecifiedOption(Names.Program);
            projectData.Verify = isAutoOption || parser.SpecifiedOption(Names.Verify);

            // Neither -erase-chip nor -sig is implied by -auto.
            projectData.EraseChip = parser.SpecifiedOption(Names.EraseChip);
            projectData.Signature = parser.SpecifiedOption(Names.Signature);

            projectData.CheckSum = parser.SpecifiedOption(Names.CheckSum);
            projectData.CheckSumFile = parser.SpecifiedOption(Names.CheckSumFile);

            projectData.BlankCheck = parser.SpecifiedOption(Names.BlankCheck);
            // Defaults to None when -blankcheck-mode is absent. It is stored separately from the
            // BlankCheck command flag.
            projectData.BlankCheckMode = parser.ReadSingleOptionParameterOrDefault(Names.BlankCheckMode, Names.BlankCheckModeParameters, BlankCheckModeType.None);

            projectData.VerifyByTransfer = parser.SpecifiedOption(Names.VerifyByTransfer);
            projectData.UseCrc = parser.SpecifiedOption(Names.Crc);
            projectData.SkipErase = parser.SpecifiedOption(Names.NoErase);
            projectData.SkipVerifyID = parser.SpecifiedOption(Names.NoVerifyID);
            projectData.SkipVerifyFlashOption = parser.SpecifiedOption(Names.NoVerifyFlashOption);
            // These options only set flags; no combination of them is checked in this method.
            projectData.NoErrorCheckRange = parser.SpecifiedOption(Names.NoCheckRange);

            projectData.ReadFlashOptions = parser.SpecifiedOption(Names.ReadFlashOptions);

            // Only one -read file is kept, unlike -read-bin, which can repeat.
            projectData.ReadFileName = parser.ReadSingleOptionParameterOrDefault(Names.ReadFile, string.Empty).ToFilePath();
            foreach (var item in parser.ReadOptionParameters(Names.ReadBinary))
            {
                var readInfo = new ProjectData.ReadInfo(item[0].ToAddress(), item[1].ToInteger(), item[2].ToFilePath());
                // A -read-bin size must be from 1 to int.MaxValue; zero or negative sizes are
                // rejected, and so is a range that runs past the 32-bit address space.
                if (!readInfo.Size.IsInRange(1, int.MaxValue) || readInfo.EndAddress > uint.MaxValue)
                {
                    // The error reports the raw size text (item[1]) for both kinds of failure.
                    throw new ArgumentException(Messages.Cli.InvalidSize(item[1]));
                }

                projectData.ReadBinary.Add(readInfo);
            }

            // ViewSize must be read before the -read-view loop below, which divides the requested
            // size by it.
            projectData.Format = parser.ReadSingleOptionParameterOrDefault(Names.Format, Names.FormatParameters, FileType.Srec);
            projectData.ViewSize = parser.ReadSingleOptionParameterOrDefault(Names.ViewSize, Names.ViewSizeParameters, ViewSizeType.Size1);
            projectData.SkipBlankRead = parser.SpecifiedOption(Names.SkipBlankRead);
            foreach (var item in parser.ReadOptionParameters(Names.ReadView))
            {
                // No file name is passed, so this ReadInfo carries only an address and a size.
                var readInfo = new ProjectData.ReadInfo(item[0].ToAddress(), item[1].ToInteger());
                // The view size is checked before the range, so the size must be a whole number of
                // view units (e.g. 6 fails with view size 4), lie from 1 to 4096 and end within the
                // 32-bit address space.
                if (readInfo.Size % (int)projectData.ViewSize != 0)
                {
                    throw new ArgumentException(Messages.Cli.InvalidSize(item[1]));
                }

                if (!readInfo.Size.IsInRange(1, 4096) || readInfo.EndAddress > uint.MaxValue)
                {
                    throw new ArgumentException(Messages.Cli.InvalidSize(item[1]));
                }

                projectData.ReadView.Add(readInfo);
            }

            // TransitionState records whether -dlm was given. DlmState is assigned in every case
            // and falls back to Ssd when -dlm is absent.
            projectData.TransitionState = parser.SpecifiedOption(Names.TransitionDlm);
            projectData.DlmState = parser.ReadSingleOptionParameterOrDefault(Names.TransitionDlm, Names.DlmStateParameters, DlmStateType.Ssd);
            projectData.UseUniqueID = parser.SpecifiedOption(Names.UseUniqueID);
            // Both flags are set without checking whether -dlm is present.
            // CheckProjectDataConsistency tests SwasRecover as an action in its own right.
            projectData.SwasRecover = parser.SpecifiedOption(Names.SwasRecover);

            foreach (var item in parser.ReadOptionParameters(Names.Write32))
            {
                // The data parameter is a comma-separated list of 32-bit values. The end address
                // is computed from the address and that list and must stay within uint.MaxValue.
                var write32info = new ProjectData.Write32Info(item[0].ToAddress(), item[1].ToUIntArray());
                if (write32info.EndAddress > uint.MaxValue)
                {
                    // The error message shows the data list (item[1]), not the address.
                    throw new ArgumentException(Messages.Cli.InvalidDataSize(item[1]));
                }

                projectData.Write32.Add(write32info);
            }

            foreach (var item in parser.ReadOptionParameters(Names.WriteBit))
            {
                // The bit position is converted to an integer, while the bit value stays as text.
                var writeBitInfo = new ProjectData.WriteBitInfo(item[0].ToAddress(), item[1].ToInteger(), item[2]);
                if (writeBitInfo.EndAddress > uint.MaxValue)
                {
                    // The error message shows the bit value text (item[2]).
                    throw new ArgumentException(Messages.Cli.InvalidDataSize(item[2]));
                }

                projectData.WriteBit.Add(writeBitInfo);
            }

            #endregion Top-level commands

            // Only -list-devices, -list-tools, -list-ports, -list-interfaces, -list-speeds and
            // -list-flashoptions cause an earlier return.
            return projectData;
        }

        /// <summary>
        /// Set the options of the device
        /// </summary>
        /// <param name="projectData">Project data</param>
        private static void ChangeProjectDataForDevice(ProjectData projectData)
        {
            // When this device is 'RH850 K2L(16bit)', some options are treated as invalid.
            if (projectData.Device == DeviceType.Rh850K2L_16)
            {
                // Program and every other field stay as parsed. Because this runs before the
                // consistency check, the cleared actions can no longer cause a conflict.
                projectData.EraseChip = false;
                projectData.Erase = false;
                projectData.Verify = false;
            }
        }

        /// <summary>
        /// Check if the project data is inconsistent
        /// </summary>
        /// <param name="projectData">Project data</param>
        private static void CheckProjectDataConsistency(ProjectData projectData)
        {
            // Erase, Program, Verify, CheckSum, CheckSumFile and WriteToImageFile are added only so
            // they count as "other" actions for the exclusive ones: RunFlashActions skips them when
            // a single action runs.
            var specifiedActions = new List<ActionType>();

            // True only when the given action is present together with at least one different
            // action. For example, [Read] gives false, while [Read, Program] gives true for Read.
            // Each action is added at most once, so duplicates cannot occur.
            bool IsNotSpecifiedSingly(ActionType type)
                => specifiedActions.Contains(type) && specifiedActions.Any(s => s != type);

            // Signature, BlankCheck and ReadFlashOptions are never added to this list, so they
            // never cause a combination error.
            if (projectData.Erase)
            {
                specifiedActions.Add(ActionType.Erase);
            }

            if (projectData.Program)
            {
                specifiedActions.Add(ActionType.Program);
            }

            if (projectData.Verify)
            {
                specifiedActions.Add(ActionType.Verify);
            }

            if (projectData.CheckSum)
            {
                specifiedActions.Add(ActionType.CheckSum);
            }

            if (projectData.CheckSumFile)
            {
                specifiedActions.Add(ActionType.CheckSumFile);
            }

            if (projectData.WriteToImageFile)
            {
                specifiedActions.Add(ActionType.WriteToImageFile);
            }

            if (projectData.EraseChip)
            {
                specifiedActions.Add(ActionType.EraseChip);
            }

            if (projectData.TransitionState)
            {
                specifiedActions.Add(ActionType.TransitionDlm);
            }

            if (projectData.SwasRecover)
            {
                specifiedActions.Add(ActionType.SwasRecover);
            }

            // Read and read-modify-write are each added at most once, however many options feed
            // them.
            if (projectData.HasAnyReadAction)
            {
                specifiedActions.Add(ActionType.Read);
            }

            if (projectData.HasAnyReadModifyWriteAction)
            {
                specifiedActions.Add(ActionType.ReadModifyWrite);
            }

            // Check for things like specifying "write32" and "erase-chip".
            // What you want to avoid is a combination of "read-* option" and "erase-chip", "dlm", and "swas-recover"
            // Other existing options do not check, because the operation result will be different depending on the order of specification.
            if (IsNotSpecifiedSingly(ActionType.EraseChip))
            {
                // The checks run in a fixed order and the first failure is thrown. For example,
                // -erase-chip with -dlm reports -erase-chip.
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.EraseChip));
            }

            if (IsNotSpecifiedSingly(ActionType.TransitionDlm))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.TransitionDlm));
            }

            if (IsNotSpecifiedSingly(ActionType.SwasRecover))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.SwasRecover));
            }

            if (IsNotSpecifiedSingly(ActionType.Read))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption("Read"));
            }

            if (IsNotSpecifiedSingly(ActionType.ReadModifyWrite))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption("Read modify write"));
            }

            // Access Window option
            // Check whether "aw-flags" is specified without the Access Window
            if (projectData.FlashOptions.ContainsKey(OptionDataType.SecurityFlags) &&
                          !projectData.FlashOptions.ContainsKey(OptionDataType.AccessWindow))
            {
                // aw-flags is only valid together with an aw entry. The message names the missing
                // item as "flashoption" plus the key found for AccessWindow in FlashOptionNames.
                throw new ArgumentException(Messages.Cli.RequiredOption($"{Names.FlashOption} {Messages.Cli.EnumName(Names.FlashOptionNames, OptionDataType.AccessWindow)}"));
            }

            // Read Protection
            // Check whether "rp-flags" is specified without the Read Protection
            if (projectData.FlashOptions.ContainsKey(OptionDataType.ReadProtectFlags) &&
                         !projectData.FlashOptions.ContainsKey(OptionDataType.ReadProtect))
            {
                // rp-flags is rejected unless an rp entry is also present.
                throw new ArgumentException(Messages.Cli.RequiredOption($"{Names.FlashOption} {Messages.Cli.EnumName(Names.FlashOptionNames, OptionDataType.ReadProtect)}"));
            }

            // ex-flags is rejected unless an ex entry is also present.
            if (projectData.FlashOptions.ContainsKey(OptionDataType.ExtraOptionFlags) &&
                         !projectData.FlashOptions.ContainsKey(OptionDataType.ExOption))
            {
                throw new ArgumentException(Messages.Cli.RequiredOption($"{Names.FlashOption} {Messages.Cli.EnumName(Names.FlashOptionNames, OptionDataType.ExOption)}"));
            }
        }

        #endregion

        // Many of the high-level commands contain binary data with commas
        // e.g.
        //  read-bin <start address> <end address> <read size> [file path]
        // On the other hand, some areas contain binary data with commas as a list of numbers.

        // For flash options, the number of data is variable.
        //  type = op_vol, op_rvi, state, boundary, data
        // In some cases the data is a list of numbers separated by commas.
        //  ...  ,  ...
        #region High Level Command

        /// <summary>
        /// Create information from flash options in command line
        /// </summary>
        /// <param name="type">
        /// Options ID
        /// </param>
        /// <param name="parameter">
        /// Parameter string
        /// </param>
        /// <returns>
        /// Flash option, no information returned if it is option to overwrite from the file
        /// </returns>
        private static byte[] CreateFlashOptionInfo(OptionDataType type, string parameter)
        {
            // Makes sense to other options
            // The "write32" command can also determine the number of data
            switch (type)
            {
                // Exactly eight 32-bit values are required, for example "1,2,3,4,5,6,7,8". Seven
                // or nine values throw.
                case OptionDataType.OpBtArea:
                    var opbt = parameter.ToUIntArray();
                    if (opbt.Length != 8)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return opbt.UIntToByte();

                // Between one and eight values are accepted, so this extended area may be given
                // partly.
                case OptionDataType.OpBtExArea:
                    var opbtex = parameter.ToUIntArray();

                    if (opbtex.Length < 1 || 8 < opbtex.Length)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return opbtex.UIntToByte();

                case OptionDataType.SecurityFlags:
                    // Flag words are split on commas, empty pieces are dropped, and the rest are
                    // ORed together. "protect,inside" gives Protect | InsideMode, while a
                    // parameter of only commas gives 0.
                    return ((uint)parameter.Split(',', StringSplitOptions.RemoveEmptyEntries).Aggregate((AccessWindowFlags)0, (c, s) => c | s.ToEnum(Names.AccessWindowFlagParameters))).UIntToByte();

                case OptionDataType.ReadProtectFlags:
                    return ((uint)parameter.Split(',', StringSplitOptions.RemoveEmptyEntries).Aggregate((ReadProtectionFlags)0, (c, s) => c | s.ToEnum(Names.ReadProtectionFlagParameters))).UIntToByte();

                // Area setting area
                case OptionDataType.AccessWindow:
                case OptionDataType.ReadProtect:
                    // A single start,end range is converted to a list of uints and then to bytes.
                    return parameter.ToAddressRange().ToUIntList().UIntToByte();

                case OptionDataType.ExtraOptionFlags:
                    // The only word accepted here is "protect", which maps to SwapProtection.
                    return ((uint)parameter.Split(',', StringSplitOptions.RemoveEmptyEntries).Aggregate((ExtraOptionFlags)0, (c, s) => c | s.ToEnum(Names.ExtraOptionFlagParameters))).UIntToByte();

                // Write protection area
                case OptionDataType.ProtectFlags:
                    // ProtectFlags words combine the same way. For example, "e,p" gives Erase |
                    // Program.
                    return ((uint)parameter.Split(',', StringSplitOptions.RemoveEmptyEntries).Aggregate((ProtectFlags)0, (c, s) => c | s.ToEnum(Names.ProtectFlagParameters))).UIntToByte();

                // Fixed data length
                case OptionDataType.ID:
                case OptionDataType.OtpCfExAreaProtectCode:
                case OptionDataType.OtpDfExAreaProtectCode:
                    // These are passed through ToBytes with no length check here.
                    return parameter.ToBytes();

                // Variable length data area setting
                // *Selecting the protection status does not affect protection
                // KillState setting and status are also the same
                case OptionDataType.ReadOnlyArea:
                case OptionDataType.OTPArea:
                    // Unlike aw and rp, these accept a list of ranges through ToAddressRangeList.
                    return parameter.ToAddressRangeList().ToUIntList().UIntToByte();
                case OptionDataType.ExFlashArea:
                    // State names go through FlashOptionDlmStateParameters, which has only five
                    // entries. The RH850 RMA states and "blank" that -dlm accepts are rejected
                    // here.
                    return ((uint)parameter.ToEnum(Names.FlashOptionDlmStateParameters)).UIntToByte();
                case OptionDataType.ExFlashBoundary:
                    // Exactly five integers are required. Each one is cast to uint before
                    // conversion.
                    var exdfbd = parameter.ToIntegerArray();
                    if (exdfbd.Length != 5)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }
                    return exdfbd.Select(s => (uint)s).UIntToByte();

                case OptionDataType.SecurityKey:
                case OptionDataType.NonSecurityKey:
                case OptionDataType.RmaKey:
                    var filePath = parameter.ToFilePath();
                    // The key file is loaded through a HexBuffer that the using block disposes.
                    // The option bytes for this type are taken from it before disposal.
                    using (var buffer = new HexBuffer())
                    {
                        buffer.LoadKey(filePath, type);
                        buffer.GetOption(type, out var data);
                        return data;
                    }
                case OptionDataType.ExOption:
                    var exopt = parameter.ToBytes();
                    // The ex option must be exactly 13 bytes.
                    if (exopt.Length != 13)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return exopt;

                // Non-standard situation
                default:
                    // Every value in FlashOptionNames has a case above, so this branch is reached
                    // only when a caller passes some other OptionDataType.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        #endregion High Level Command

        #region CLI Command Names

        /// <summary>
        /// These constants are used both to register options and to read them back. Changing a
        /// value changes the word the user types without breaking that link.
        /// </summary>
        internal static class Names
        {
            public const string ListDevices = "list-devices";
            public const string ListTools = "list-tools";
            public const string ListPorts = "list-ports";
            public const string ListInterfaces = "list-interfaces";
            public const string ListSpeeds = "list-speeds";
            public const string ListFlashOptions = "list-flashoptions";
            public const string Device = "device";
            public const string Tool = "tool";
            public const string Port = "port";
            public const string Interface = "interface";
            public const string Speed = "speed";
            public const string Voltage = "voltage";
            public const string WideVoltage = "widevoltage";
            public const string IOMode = "iomode";
            public const string IO0 = "io0";
            public const string IO1 = "io1";
            public const string IO2 = "io2";
            public const string IO3 = "io3";
            public const string IO4 = "io4";
            public const string IO5 = "io5";
            public const string Run = "run";
            public const string Reset = "reset";
            public const string Dtr = "dtr";
            public const string DtrInv = "dtr-inv";
            public const string Rts = "rts";
            public const string RtsInv = "rts-inv";
            public const string Osc = "osc";
            public const string Auth = "auth";
            public const string Endian = "endian";
            public const string SvrData = "svr-data";
            public const string SvrOff = "svr-off";
            public const string Range = "range";
            public const string RangeExclude = "range-exclude";
            public const string Fill = "fill";

            /// <summary>
            /// The constant name and its option text differ: WriteToImageFile is typed as
            /// "write-rpi".
            /// </summary>
            public const string WriteToImageFile = "write-rpi";
            public const string File = "file";
            public const string Binary = "bin";
            public const string Data = "data";
            public const string RpePassword = "rpe-password";

            public const string UserKey = "userkey";
            public const string FlashOption = "flashoption";
            public const string Auto = "auto";
            public const string Erase = "erase";
            public const string Program = "program";
            public const string Verify = "verify";
            /// <summary>
            /// Typed as "sig"; ReadFile below is typed as plain "read".
            /// </summary>
            public const string Signature = "sig";
            public const string BlankCheck = "blankcheck";
            public const string CheckSum = "checksum";
            public const string CheckSumFile = "checksum-file";
            public const string BlankCheckMode = "blankcheck-mode";
            public const string VerifyByTransfer = "verifybytransfer";
            public const string Crc = "crc";
            public const string NoErase = "noerase";
            public const string NoVerifyID = "noverify-id";
            public const string NoVerifyFlashOption = "noverify-fo";
            public const string NoCheckRange = "nocheck-range";
            public const string NoCheckRangeForce = "nocheck-range-force";

            public const string ReadFlashOptions = "read-flashoptions";
            public const string ReadFile = "read";
            public const string ReadBinary = "read-bin";
            public const string ReadView = "read-view";
            public const string Format = "format";
            public const string ViewSize = "view-size";
            public const string SkipBlankRead = "skip-blankread";

            public const string EraseChip = "erase-chip";

            // DLM state transition
            public const string TransitionDlm = "dlm";
            public const string UseUniqueID = "use-uid";

            public const string SwasRecover = "swas-recover";

            public const string Write32 = "write32";
            public const string WriteBit = "writebit";

            public const string NoQuery = "noquery";
            public const string Log = "log";
            public const string TraceLog = "tracelog";
            public const string ShowTrace = "showtrace";
            public const string NoLogo = "nologo";
            public const string NoProgress = "noprogress";
            public const string Time = "time";

            public const string NoColor = "nocolor";
            public const string DebugEnable = "debug-enable";
            // Abbreviated command name
            public static readonly IReadOnlyDictionary<string, string> ShortNames = new Dictionary<string, string>
            {
                { "a", Auto },
                { "c", CheckSum },
                { "cf", CheckSumFile },
                { "d", Device },
                { "e", Erase },
                { "fo", FlashOption },
                { "if", Interface },
                { "ld", ListDevices },
                { "lfo", ListFlashOptions },
                { "li", ListInterfaces },
                { "lp", ListPorts },
                { "ls", ListSpeeds },
                { "lt", ListTools },
                { "p", Program },
                { "r", ReadFile },
                { "rb", ReadBinary },
                { "rfo", ReadFlashOptions },
                { "rv", ReadView },
                { "s", Speed },
                { "t", Tool },
                { "v", Verify },
                { "vo", Voltage },
                { "wv", WideVoltage },
            };

            // Commands used by the -flashoption option
            // Added a hyphen to make it distinguishable from -flashoption.
            public static readonly IReadOnlyDictionary<string, OptionDataType> FlashOptionNames = new Dictionary<string, OptionDataType>
            {
                { "opbt", OptionDataType.OpBtArea },
                { "opbtex", OptionDataType.OpBtExArea },
                { "aw", OptionDataType.AccessWindow },
                { "aw-flags", OptionDataType.SecurityFlags },
                { "flags", OptionDataType.ProtectFlags },
                { "id", OptionDataType.ID },
                { "cfpw", OptionDataType.OtpCfExAreaProtectCode },
                { "dfpw", OptionDataType.OtpDfExAreaProtectCode },
                { "lb", OptionDataType.ReadOnlyArea },
                { "otp", OptionDataType.OTPArea },
                { "state", OptionDataType.ExFlashArea },
                { "boundary", OptionDataType.ExFlashBoundary },
                { "seckey", OptionDataType.SecurityKey },
                { "nonseckey", OptionDataType.NonSecurityKey },
                { "rmakey", OptionDataType.RmaKey },
                { "rp", OptionDataType.ReadProtect },
                { "rp-flags", OptionDataType.ReadProtectFlags },
                { "ex", OptionDataType.ExOption },
                { "ex-flags", OptionDataType.ExtraOptionFlags },
            };

            // parameter list
            // Command
            public static readonly IReadOnlyDictionary<string, CommType> ToolParameters = new Dictionary<string, CommType>
            {
                ["com"] = CommType.UART,
                ["e1"] = CommType.E1,
                ["e20"] = CommType.E20,
                ["e2"] = CommType.E2,
                ["e2l"] = CommType.E2Lite,
                ["jlink"] = CommType.Jlink,
                ["usb"] = CommType.USB,
            };

            /// <summary>
            /// Maps interface words to InterfaceType for -interface. The result must also appear in
            /// the device's supported interface list.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, InterfaceType> InterfaceParameters = new Dictionary<string, InterfaceType>
            {
                ["uart1"] = InterfaceType.Uart1,
                ["uart"] = InterfaceType.Uart2,
                ["fine"] = InterfaceType.Fine,
                ["csi"] = InterfaceType.Csi,
                ["usb"] = InterfaceType.Usb,
                ["uart2"] = InterfaceType.Uart2, // Duplicate definition of "uart"
            };

            /// <summary>
            /// Only "manual" changes anything in InternalAnalyze; "auto" keeps the device's own
            /// entry type.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, IOModeType> IOModeParameters = new Dictionary<string, IOModeType>
            {
                ["auto"] = IOModeType.Auto,
                ["manual"] = IOModeType.Manual,
            };

            /// <summary>
            /// Level words for -io0 to -io5. Pins without an option default to Hiz.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, PortLevel> IOParameters = new Dictionary<string, PortLevel>
            {
                ["low"] = PortLevel.Low,
                ["high"] = PortLevel.High,
                ["hiz"] = PortLevel.Hiz,
            };

            /// <summary>
            /// Several words share a value: "cid" and "cida" both mean CidA.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, SecurityType> AuthParameters = new Dictionary<string, SecurityType>
            {
                ["id"] = SecurityType.Id,
                ["cfpw"] = SecurityType.CfEx,
                ["dfpw"] = SecurityType.DfEx,
                ["oid"] = SecurityType.Oid,
                ["cid"] = SecurityType.CidA,
                ["cida"] = SecurityType.CidA,
                ["cidb"] = SecurityType.CidB,
                ["cidc"] = SecurityType.CidC,
                ["ctid"] = SecurityType.Ctid,
                ["sifid"] = SecurityType.SifDid,
                ["dfid"] = SecurityType.DfDid,
                ["seckey"] = SecurityType.SecurityKey,
                ["nonseckey"] = SecurityType.NonSecurityKey,
                ["rmakey"] = SecurityType.RmaKey,
            };

            /// <summary>
            /// Used only for -endian, whose default is Little.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, EndiannessType> EndianParameters = new Dictionary<string, EndiannessType>
            {
                ["little"] = EndiannessType.Little,
                ["big"] = EndiannessType.Big,
            };

            /// <summary>
            /// Only "code" and "data" name a single area. InternalAnalyze tests the Code and Data
            /// flags of the chosen value separately.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, FillTypes> FillParameters = new Dictionary<string, FillTypes>()
            {
                ["all"] = FillTypes.All,
                ["code"] = FillTypes.Code,
                ["data"] = FillTypes.Data,
            };

            // blank check option
            public static readonly IReadOnlyDictionary<string, BlankCheckModeType> BlankCheckModeParameters = new Dictionary<string, BlankCheckModeType>
            {
                ["none"] = BlankCheckModeType.None,
                ["blank"] = BlankCheckModeType.StopWhenNotBlank,
                ["notblank"] = BlankCheckModeType.StopWhenBlank,
            };

            // format option
            public static readonly IReadOnlyDictionary<string, FileType> FormatParameters = new Dictionary<string, FileType>
            {
                ["srec"] = FileType.Srec,
                ["hex"] = FileType.Hex,
            };

            /// <summary>
            /// The keys are the texts "1", "2" and "4". The enum value is cast to int as a divisor
            /// when -read-view sizes are validated.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, ViewSizeType> ViewSizeParameters = new Dictionary<string, ViewSizeType>
            {
                ["1"] = ViewSizeType.Size1,
                ["2"] = ViewSizeType.Size2,
                ["4"] = ViewSizeType.Size4,
            };

            // dlm option
            public static readonly IReadOnlyDictionary<string, DlmStateType> DlmStateParameters = new Dictionary<string, DlmStateType>
            {
                ["ssd"] = DlmStateType.Ssd,
                ["nsecsd"] = DlmStateType.Nsecsd,
                ["dpl"] = DlmStateType.Dpl,
                ["lck_dbg"] = DlmStateType.LckDbg,
                ["lck_boot"] = DlmStateType.LckBoot,

                // RH850/F1KM
                ["rma_req"] = DlmStateType.RmaReq,
                ["rma_ack"] = DlmStateType.RmaAck,
                ["blank"] = DlmStateType.Blank,
            };

            // There is a difference from the above
            // For flash options
            public static readonly IReadOnlyDictionary<string, DlmStateType> FlashOptionDlmStateParameters = new Dictionary<string, DlmStateType>
            {
                ["ssd"] = DlmStateType.Ssd,
                ["nsecsd"] = DlmStateType.Nsecsd,
                ["dpl"] = DlmStateType.Dpl,
                ["lck_dbg"] = DlmStateType.LckDbg,
                ["lck_boot"] = DlmStateType.LckBoot,
            };

            /// <summary>
            /// Flag words for aw-flags, ORed together in CreateFlashOptionInfo.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, AccessWindowFlags> AccessWindowFlagParameters = new Dictionary<string, AccessWindowFlags>
            {
                ["protect"] = AccessWindowFlags.Protect,
                ["inside"] = AccessWindowFlags.InsideMode,
            };

            /// <summary>
            /// rp-flags accepts only "protect".
            /// </summary>
            public static readonly IReadOnlyDictionary<string, ReadProtectionFlags> ReadProtectionFlagParameters = new Dictionary<string, ReadProtectionFlags>
            {
                ["protect"] = ReadProtectionFlags.Protect,
            };

            /// <summary>
            /// For ex-flags, "protect" maps to SwapProtection, not to a general protect flag.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, ExtraOptionFlags> ExtraOptionFlagParameters = new Dictionary<string, ExtraOptionFlags>
            {
                ["protect"] = ExtraOptionFlags.SwapProtection,
            };

            // flags value. Not a simple enumeration
            public static readonly IReadOnlyDictionary<string, ProtectFlags> ProtectFlagParameters = new Dictionary<string, ProtectFlags>
            {
                ["id"] = ProtectFlags.Id,
                ["e"] = ProtectFlags.Erase,
                ["p"] = ProtectFlags.Program,
                ["r"] = ProtectFlags.ReadScan,
                ["b"] = ProtectFlags.BlankCheck,
                ["ce"] = ProtectFlags.EraseChip,
                ["con"] = ProtectFlags.SideWrite,
                ["icus"] = ProtectFlags.SecureCut,
            };
        }

        #endregion CLI Command Names

        /// <summary>
        /// Actions that are checked against each other for conflicts.
        /// </summary>
        internal enum ActionType
        {
            /// <summary>
            /// Used only to build the conflict list in CheckProjectDataConsistency. Member order
            /// does not affect the check.
            /// </summary>
            Erase,
            Program,
            Verify,
            EraseChip,
            CheckSum,
            CheckSumFile,
            TransitionDlm,
            SwasRecover,
            /// <summary>
            /// Read stands for all read options together, added once when HasAnyReadAction is true.
            /// </summary>
            Read,
            /// <summary>
            /// Added once when HasAnyReadModifyWriteAction is true.
            /// </summary>
            ReadModifyWrite,
            /// <summary>
            /// Taken from ProjectData.WriteToImageFile, not from OutputImageFileName.
            /// </summary>
            WriteToImageFile,
        }
    }
}
