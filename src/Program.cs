/*
 * Runs the command-line flash tool. Main fixes the culture and the native library path, then
 * InternalMain parses the arguments into a ProjectData, applies the terminal settings and calls
 * Run. Run either answers a list request without touching hardware, or loads user data, connects
 * to the tool and device, checks the options against the connected device and hands over to
 * RunFlashActions. Errors travel as exceptions up to InternalMain, which prints them and returns
 * ExitCode.Error. Main disposes the single Flash instance once InternalMain returns.
 */
using Elmerex.FlashProgrammer;
using Elmerex.FlashProgrammer.Api;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Type;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Elmerex.FlashProgrammer.Common.CommandLine;

namespace Elmerex.FlashProgrammer.RFP.CLI
{
    internal static class Program
    {
        /// <summary>
        /// These values become the process exit status through Environment.ExitCode in Main.
        /// </summary>
        internal enum ExitCode
        {
            Success = 0,
            Error = 1,
        }

        internal static void Main(string[] args)
        {
            // Fixing both cultures to en-US makes number formatting, such as the "{0:0.0}" time
            // line, independent of the machine's regional settings.
            Thread.CurrentThread.CurrentCulture   = new System.Globalization.CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            // Chooses the native library subfolder by process bitness, so a 64-bit process gets
            // "x64" and a 32-bit one "x86".
            Common.Application.SetDllFindPath(Environment.Is64BitProcess ? "x64" : "x86");
            // Flash is disposed when InternalMain returns, including after an exception that
            // InternalMain caught.
            using (var flash = new Flash())
            {
                Environment.ExitCode = (int)InternalMain(flash, args);
            }
        }

        internal static ExitCode InternalMain(Flash flash, string[] args)
        {
            try
            {
                CommandLineParser parser = CommandLine.InitializeParser();
                parser.Parse(args);

                // The title and module version print when a version was requested, even together
                // with nologo, or when nologo is absent.
                if (parser.SpecifiedVersionOption() || !parser.SpecifiedOption("nologo"))
                {
                    parser.ShowTitle();
                    Common.Terminal.WriteLine("Module Version: V" + Feature.GetVersion());
                }

                // A version request ends here with Success, after the title above, and so takes
                // precedence over help.
                if (parser.SpecifiedVersionOption())
                {
                    return ExitCode.Success;
                }

                if (parser.SpecifiedHelpOption())
                {
                    parser.ShowUsage();
                    return ExitCode.Success;
                }

                // Devices.xml is taken from the application's path, and Analyze turns the parsed
                // options into the ProjectData that drives the rest of the run.
                string deviceFileName = Common.FilePath.GetApplicationFilePath("Devices.xml");
                ProjectData project = CommandLine.Analyze(parser, deviceFileName);

                // These global terminal and log settings are applied before Run, so all output
                // from Run is produced under them.
                GlobalSettings.ApiErrorVerbose            = project.DebugMode;
                Common.Terminal.NoQuery                   = project.NoQuery;
                Common.Terminal.NoProgressBar             = project.NoProgress;
                Common.Terminal.NoColor                   = project.NoColor;
                Common.Terminal.Log.SetFile(project.Log);
                Common.Terminal.TraceLog.SetFile(project.TraceLog);
                Common.Terminal.ShowTraceLog              = project.ShowTrace;
                Common.Terminal.ShowTraceTime             = project.ShowTime;

                // FlashEvent.Setup is given this Flash instance before Run starts any tool or
                // device operation.
                FlashEvent.Setup(flash);

                // The timing covers Run only, not parsing or setup; for example, 1500 ms prints as
                // "Time: 1.5 sec".
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                IEnumerable<string> resultMessage;
                ExitCode exitCode = Run(flash, project, out resultMessage);

                stopWatch.Stop();
                if (project.ShowTime)
                {
                    Common.Terminal.WriteLine(string.Format("Time: {0:0.0} sec", stopWatch.ElapsedMilliseconds / 1000.0));
                }

                // An empty result list means no list was produced, so the generic green success
                // line prints; list requests and "No operation" print their own lines instead.
                if (exitCode == ExitCode.Success)
                {
                    Common.Terminal.WriteLine();
                    if (resultMessage.Any())
                    {
                        Common.Terminal.WriteLines(resultMessage);
                    }
                    else
                    {
                        Common.Terminal.WriteLine("Operation successful", ConsoleColor.Green);
                    }
                }

                return exitCode;
            }
            catch (RfpException ex) when (ex.ErrorCode == ResultCodes.CancelApi)
            {
                // The exception filter recognises cancellation by its result code, so it reports
                // "User Cancelled" instead of an error message but still exits with Error.
                Common.Terminal.WriteLine();
                Common.Terminal.WriteLine("User Cancelled", ConsoleColor.Yellow);
                return ExitCode.Error;
            }
            catch (Exception ex)
            {
                // Any other exception, including the ArgumentException thrown by the checks below,
                // prints only its message and yields Error.
                Common.Terminal.WriteLine();
                Common.Terminal.WriteErrorMessage(ex.Message);
                return ExitCode.Error;
            }
        }

        /// <summary>
        /// Reads flash.Device, so it must run after ConnectToDevice. It throws ArgumentException
        /// when options conflict: a loaded image file together with range or write-rpi options, a
        /// data-requiring action with no user data, or an action the connected device does not
        /// support. Data given with no action that needs it only produces a warning.
        /// </summary>
        internal static void CheckArgumentConsistencyAfterDeviceConnection(Flash flash, HexBuffer writeData, ProjectData project)
        {
            bool specifiedRangeOption = project.RangeInclude.Any() || project.RangeExclude.Any();
            if (writeData.IsImageFileLoaded && specifiedRangeOption)
            {
                throw new ArgumentException(Messages.ImageFileWithUnusedOption("range"));
            }

            if (writeData.IsImageFileLoaded && project.WriteToImageFile)
            {
                throw new ArgumentException(Messages.ImageFileWithUnusedOption("write-rpi"));
            }

            if (project.HasAnyDataRequiredAction && !project.SpecifiedAnyUserData)
            {
                throw new ArgumentException("No data specified");
            }

            if (!project.HasAnyDataRequiredAction && project.SpecifiedAnyUserData)
            {
                Common.Terminal.WriteWarningMessage("Specified data is not used");
            }

            // Write32 and write-bit requests count as memory reads here through
            // HasActionWithDeviceMemoryRead, so they also need read support.
            if (project.HasActionWithDeviceMemoryRead && !flash.Device.SupportsReadCommand)
            {
                throw new ArgumentException(Messages.NotSupportFunction("Read memory"));
            }

            if (project.BlankCheck && !flash.Device.SupportsBlankCheck)
            {
                throw new ArgumentException(Messages.NotSupportFunction("Blank check"));
            }

            if (project.CheckSum || project.CheckSumFile)
            {
                if (!flash.Device.HasChecksum)
                {
                    throw new ArgumentException(Messages.NotSupportFunction("Check sum"));
                }
            }

            if (project.ReadFlashOptions && !flash.Device.HasFlashOption)
            {
                throw new ArgumentException(Messages.NotSupportFunction("Flash options"));
            }

            // The dlm state transition is accepted only when the device reports HasTrustZone.
            if (project.TransitionState && !flash.Device.HasTrustZone)
            {
                throw new ArgumentException(Messages.NotSupportFunction("dlm"));
            }

            if (project.SwasRecover && !flash.Device.HasSwasRecover)
            {
                throw new ArgumentException(Messages.NotSupportFunction("swas-recover"));
            }
        }

        /// <summary>
        /// Compares the loaded data against the device's flash size unless SkipCheckAreaOver is
        /// set. FileSizeOver becomes a warning when NoErrorCheckRange is set and an
        /// ArgumentException otherwise. Any other RfpException from the check is ignored, and the
        /// run continues.
        /// </summary>
        internal static void CheckAreaOver(Flash flash, HexBuffer writeData, ProjectData project)
        {
            if (project.SkipCheckAreaOver)
            {
                return;
            }

            try
            {
                flash.CheckAreaOver(writeData);
            }
            catch (RfpException ex) when (ex.ErrorCode == ResultCodes.FileSizeOver)
            {
                if (project.NoErrorCheckRange)
                {
                    Common.Terminal.WriteWarningMessage("Specified file exceeds the flash memory size of target device");
                }
                else
                {
                    throw new ArgumentException("Specified file exceeds the flash memory size of target device");
                }
            }
            catch (RfpException)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Serves list requests first, in the order devices, tools, ports, interfaces. Each returns
        /// before data is loaded or a device is connected, so only the first flag that is set is
        /// served. Speed and flash option lists need a connected device, so they are answered
        /// further down and return after disconnecting.
        /// </summary>
        internal static ExitCode Run(Flash flash, ProjectData project, out IEnumerable<string> resultMessage)
        {
            // Starts empty so that InternalMain prints its generic success line unless a branch
            // supplies messages.
            resultMessage = new List<string>();

            if (project.ListDevices)
            {
                resultMessage = MakeDeviceList(project);
                return ExitCode.Success;
            }

            if (project.ListTools)
            {
                resultMessage = MakeToolList(flash, project);
                return ExitCode.Success;
            }

            if (project.ListPorts)
            {
                resultMessage = MakePortList(flash);
                return ExitCode.Success;
            }

            if (project.ListInterfaces)
            {
                resultMessage = MakeInterfaceList(project);
                return ExitCode.Success;
            }

            using (var writeData = new HexBuffer())
            {
                // User data is loaded before the tool is opened, so file errors surface before any
                // hardware is touched.
                FlashWriter.LoadUserData(writeData, project);
                Common.Terminal.WriteLine();
                FlashWriter.ConnectToTool(flash, project);
                Common.Terminal.WriteLine();

                // HasAnyAction also covers ListSpeeds and ListFlashOptions, which is how those
                // requests reach the device connection below. With no action at all, the tool is
                // still opened and closed.
                if (project.HasAnyAction)
                {
                    FlashWriter.OutputPowerSupply(flash, project);
                    FlashWriter.ConnectToDevice(flash, project);
                    FlashWriter.SetupDeviceClock(flash, project);

                    if (project.ListSpeeds)
                    {
                        // The out value of GetBaudrateInfo is discarded. Only the returned rates
                        // are listed, and this happens before SetupDeviceBaudrate runs.
                        resultMessage = MakeSpeedList(flash.GetBaudrateInfo(out _));
                        FlashWriter.DisconnectFromTool(flash, project);
                        return ExitCode.Success;
                    }

                    FlashWriter.SetupDeviceBaudrate(flash, project);
                    Common.Terminal.WriteLine();

                    // Both checks come after the device connection because they read the connected
                    // device's properties.
                    CheckArgumentConsistencyAfterDeviceConnection(flash, writeData, project);
                    CheckAreaOver(flash, writeData, project);
                    // These flags classify the buffer by the device's memory areas. They feed
                    // ProjectData's RunProgram and RunVerify properties, so they must be set
                    // before RunFlashActions.
                    project.HasAnyUserDataInHexBuffer    = flash.HasAreaData(writeData, AreaType.All);
                    project.HasAnyUserKeysInHexBuffer    = flash.HasAreaData(writeData, AreaType.UserKey);
                    project.HasAnyFlashOptionsInHexBuffer = flash.HasAreaData(writeData, AreaType.Option);

                    if (project.ListFlashOptions)
                    {
                        resultMessage = MakeFlashOptionList(flash);
                        FlashWriter.DisconnectFromTool(flash, project);
                        return ExitCode.Success;
                    }

                    RunFlashActions(flash, writeData, project);
                }
                else
                {
                    resultMessage = new List<string>() { "No operation" };
                }

                FlashWriter.DisconnectFromTool(flash, project);
            }
            return ExitCode.Success;
        }

        /// <summary>
        /// Runs the requested device operations after the state-transition preparation. Any
        /// single-flash action (chip erase, read-modify-write, swas-recover, read, state
        /// transition) takes an exclusive path in that fixed order and returns, so the sequence
        /// actions below are skipped even if they were requested.
        /// </summary>
        internal static void RunFlashActions(Flash flash, HexBuffer writeData, ProjectData project)
        {
            FlashWriter.PrepareDeviceStateTransition(flash, writeData, project);

            if (project.Signature)
            {
                FlashWriter.ShowDeviceSignature(flash);
            }

            if (project.BlankCheck)
            {
                bool blankResult = FlashWriter.BlankCheck(flash, project);

                // StopWhenBlank fails when the device is blank, and StopWhenNotBlank fails when it
                // is not; None never stops. Example: StopWhenNotBlank with blankResult false
                // throws.
                if ((project.BlankCheckMode == BlankCheckModeType.StopWhenBlank && blankResult)
                    || (project.BlankCheckMode == BlankCheckModeType.StopWhenNotBlank && !blankResult))
                {
                    throw new RfpCliException("Blank check results do not match");
                }
            }

            if (project.HasAnySingleFlashAction)
            {
                if (project.EraseChip)
                {
                    FlashWriter.EraseChip(flash);
                }

                if (project.HasAnyReadModifyWriteAction)
                {
                    FlashWriter.ReadModifyWrite(flash, project);
                }

                if (project.SwasRecover)
                {
                    FlashWriter.SwasRecover(flash);
                }

                if (project.HasAnyReadAction)
                {
                    FlashWriter.Read(flash, project);
                }

                if (project.TransitionState)
                {
                    FlashWriter.TransitionState(flash, project);
                }

                return;
            }

            // Sequence order is erase (unless SkipErase), user data, user keys, checksum, flash
            // options, then the image file.
            if (project.Erase && !project.SkipErase)
            {
                FlashWriter.Erase(flash, project);
            }

            if (project.RunProgramAndVerifyUserData)
            {
                FlashWriter.ProgramAndVerifyUserData(flash, writeData, project);
            }

            // User keys are skipped without a message on devices without HasTrustZone, and flash
            // options below are skipped the same way without HasFlashOption.
            if (project.RunProgramAndVerifyUserKey && flash.Device.HasTrustZone)
            {
                FlashWriter.ProgramAndVerifyUserKey(flash, writeData, project);
            }

            if (project.CheckSum || project.CheckSumFile)
            {
                FlashWriter.CheckSum(flash, writeData, project);
            }

            if (project.RunProgramAndVerifyFlashOption && flash.Device.HasFlashOption)
            {
                FlashWriter.ProgramAndVerifyFlashOption(flash, writeData, project);
            }

            if (project.WriteToImageFile)
            {
                FlashWriter.WriteToImageFile(flash, writeData, project);
            }
        }

        /// <summary>
        /// Each list begins with a bracketed header line; a null result from DP(true) becomes an
        /// empty line.
        /// </summary>
        private static IEnumerable<string> MakeDeviceList(ProjectData project)
        {
            var message = new List<string>() { "[Device]" };
            foreach (string name in project.SupportedDeviceNames)
            {
                message.Add(name.DP(true) ?? "");
            }
            return message;
        }

        /// <summary>
        /// COM is left out here because MakePortList lists its entries. Each tool line pads the
        /// option name to eight characters and is followed by that tool's connections, indented by
        /// two spaces.
        /// </summary>
        private static IEnumerable<string> MakeToolList(Flash flash, ProjectData project)
        {
            var message = new List<string>() { "[Tool]" };
            foreach (CommType tool in project.SupportedTools)
            {
                if (tool != CommType.COM)
                {
                    string name = Messages.Cli.EnumName(CommandLine.Names.ToolParameters, tool);
                    message.Add(string.Format("{0,-8} {1}", name, tool.DisplayName()));
                    foreach (CommInfo comm in flash.GetCommList(tool))
                    {
                        message.Add("  " + comm.Name);
                    }
                }
            }
            return message;
        }

        private static IEnumerable<string> MakePortList(Flash flash)
        {
            var message = new List<string>() { "[Port]" };
            foreach (CommInfo port in flash.GetCommList(CommType.COM))
            {
                message.Add(port.Name ?? "");
            }
            return message;
        }

        private static IEnumerable<string> MakeInterfaceList(ProjectData project)
        {
            var message = new List<string>() { "[Interface]" };
            foreach (InterfaceType interfaceType in project.SupportedInterfaces)
            {
                string name = Messages.Cli.EnumName(CommandLine.Names.InterfaceParameters, interfaceType);
                message.Add(string.Format("{0,-8} {1}", name, interfaceType.DisplayName()));
            }
            return message;
        }

        /// <summary>
        /// Prints each baud rate as a plain decimal line under the header.
        /// </summary>
        private static IEnumerable<string> MakeSpeedList(IEnumerable<int> baudrateList)
        {
            var message = new List<string>() { "[Speed]" };
            foreach (int baudrate in baudrateList)
            {
                message.Add(string.Format("{0}", baudrate));
            }
            return message;
        }

        /// <summary>
        /// Lists only the entries whose option value matches one the connected device supports,
        /// each as a -fo argument line with the key padded to ten characters.
        /// </summary>
        private static IEnumerable<string> MakeFlashOptionList(Flash flash)
        {
            var message = new List<string>() { "[Flash options]" };
            foreach (var kv in CommandLine.Names.FlashOptionNames)
            {
                if (kv.Value.IsAny(flash.Device.SupportedFlashOptions))
                {
                    message.Add(string.Format("-fo {0,-10}: {1}", kv.Key, kv.Value.DisplayName()));
                }
            }

            return message;
        }
    }
}
