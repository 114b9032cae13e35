/*
 * Checks the command line from the user's side. Most tests start a full in-process run through the
 * base class and compare its exit code and printed lines. Analyze instead calls the parser and the
 * analyser directly, so ProjectData fields can be inspected without a device session. Lines turns
 * captured output into comparable lines, and every exact banner check uses Title. The read-view
 * test relies on the simulated device keeping what one run wrote for the next run in the same
 * test.
 */
using System;
using System.IO;
using System.Linq;
using Elmerex.FlashProgrammer.Type;
using Xunit;

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// The command line as a user meets it: help, version, lists, the parser's rules, the
    /// conversion of parameter words and the error messages.
    /// </summary>
    public class CommandLineTests : CliTestBase
    {
        /// <summary>
        /// Help, version and error tests compare the first output line with this text exactly, so a
        /// change in the program's title has to be made here too.
        /// </summary>
        private const string Title = "Elmerex Flash Programmer CLI V1.01";

        /// <summary>
        /// TrimEnd drops the final line break, so there is no empty last element, while blank lines
        /// inside the output stay as empty strings. Removing '\r' lets CR LF and LF output compare
        /// alike; for example A CR LF CR LF B CR LF becomes A, empty, B.
        /// </summary>
        private static string[] Lines(string output)
        {
            return output.TrimEnd().Split('\n').Select(s => s.TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// Parses and analyses without connecting, so every field of ProjectData can be checked.
        /// </summary>
        private static ProjectData Analyze(params string[] args)
        {
            // Parse has to run before Analyze, which reads the parsed options. The device list is
            // the Devices.xml beside the test assembly, and bare file names come back as full
            // paths resolved against the current directory.
            var parser = CommandLine.InitializeParser();
            parser.Parse(args);
            return CommandLine.Analyze(parser, Path.Combine(AppContext.BaseDirectory, "Devices.xml"));
        }

        [Theory]
        [InlineData("-h")]
        [InlineData("-?")]
        [InlineData("-help")]
        [InlineData("")]
        public void Help_ShowsTitleAndEveryDescribedOption(string option)
        {
            // The empty case runs with no words at all, not with one empty word, and must still
            // print the help.
            var (code, output) = option == "" ? Run() : Run(option);
            var lines = Lines(output);

            Assert.Equal(0, code);
            Assert.Equal(Title, lines[0]);
            Assert.Contains(lines, l => l.StartsWith("Usage: "));
            // Short names follow the name; a display name stands for the io0..io5 group.
            Assert.Contains(lines, l => l.TrimStart().StartsWith("-device, -d <type> ") && l.EndsWith("Select device type"));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("-read-bin, -rb <address> <size> <file> "));
            Assert.Contains(lines, l => l.TrimStart().StartsWith("-io<n> <signal> "));
            // Options added without a description stay hidden.
            Assert.DoesNotContain(lines, l => l.Contains("-io0") || l.Contains("-tracelog") || l.Contains("-nocheck-range-force") || l.Contains("-svr-off"));
        }

        [Fact]
        public void Version_ShowsTitleAndModuleVersionOnly()
        {
            var (code, output) = Run("-ver");
            var lines = Lines(output);

            Assert.Equal(0, code);
            Assert.Equal(2, lines.Length);
            Assert.Equal(Title, lines[0]);
            Assert.StartsWith("Module Version: V", lines[1]);
        }

        [Fact]
        public void NoLogo_HidesBanner()
        {
            var (code, output) = Run("-nologo", "-ld");

            Assert.Equal(0, code);
            Assert.DoesNotContain("Elmerex Flash Programmer CLI", output);
            Assert.DoesNotContain("Module Version", output);
        }

        [Fact]
        public void ListDevices_ShowsTheFiveDeviceNames()
        {
            var (code, output) = Run("-nologo", "-ld");

            Assert.Equal(0, code);
            // With -nologo the output still starts with a blank line before the [Device] heading,
            // and the five names must come in this order.
            Assert.Equal(new[] { "", "[Device]", "RL78/G23", "RX65x", "RH850/F1x", "RH850/K2L(16bit)", "RA6M4" }, Lines(output));
        }

        [Theory]
        [InlineData("-li -d RX65x -t e2", "fine     FINE")]
        [InlineData("-li -d rx65x -port /dev/ttyS0", "uart     2 wire UART")]
        public void ListInterfaces_ShowsWordAndDisplayName(string args, string expected)
        {
            // Skip(3) passes over the three lines the banner prints without -nologo. The second
            // case gives a lowercase device word and a serial port instead of -t, and the
            // interface list is still expected.
            var (code, output) = Run(args.Split(' '));

            Assert.Equal(0, code);
            Assert.Equal(new[] { "[Interface]", expected }, Lines(output).Skip(3));
        }

        /// <summary>
        /// Several cases rest on arithmetic: 0xFFFFFFF8 plus 16 and 0xFFFFFF00 plus 0x200 both run
        /// past 0xFFFFFFFF, and 6 is not a whole number of 4-byte view units. The case 12,5 expects
        /// a comma to be refused as a decimal mark.
        /// </summary>
        [Theory]
        [InlineData("-zzz", "Unknown option: -zzz")]
        [InlineData("-d RX65x -t", "Missing parameter for -t")]
        [InlineData("-d -t e2", "Missing parameter for -d")]
        [InlineData("-d RX65x -device RX65x -t e2", "Option -device is given more than once")]
        [InlineData("-d RX65x -li", "Option -tool is required")]
        [InlineData("-d NOSUCH -t e2", "Invalid value: NOSUCH")]
        [InlineData("-d RX65x -t e9", "Invalid value: e9")]
        [InlineData("-d RH850/K2L(16bit) -t e2l -li", "E2 emulator Lite is not supported by the target device")]
        [InlineData("-d RX65x -t e2 -run -reset", "Options -run and -reset cannot be used together")]
        [InlineData("-d RX65x -t e2 -erase-chip -p", "erase-chip cannot be combined with other operations")]
        [InlineData("-d RX65x -t e2 -e -r out.mot", "Read cannot be combined with other operations")]
        [InlineData("-d RX65x -t e2 -write-rpi out.rpi -rfo", "Read cannot be combined with other operations")]
        [InlineData("-d RX65x -t e2 -read-view 0x0 6 -view-size 4", "Invalid size: 6")]
        [InlineData("-d RX65x -t e2 -read-view 0xFFFFFFF8 16", "Invalid size: 16")]
        [InlineData("-d RX65x -t e2 -rb 0xFFFFFF00 0x200 out.bin", "Invalid size: 0x200")]
        [InlineData("-d RX65x -t e2 -fo aw-flags protect", "Option -flashoption aw is required")]
        [InlineData("-d RX65x -t e2 -s 12Q", "Invalid value: 12Q")]
        [InlineData("-d RX65x -t e2 -osc 12,5", "Invalid value: 12,5")]
        [InlineData("-d RX65x -t e2 -range 2000,1000", "Invalid value: 2000,1000")]
        [InlineData("-d RX65x -t e2 -data 0x100 123", "Invalid value: 123")]
        [InlineData("-d RX65x -t e2 -rb 0 0xFFFFFFFF out.bin", "Invalid value: 0xFFFFFFFF")]
        public void WrongInput_EndsWithPlainErrorAfterBanner(string args, string message)
        {
            var (code, output) = Run(args.Split(' '));
            var lines = Lines(output);

            // Every case must exit with 1. The output may then have only two shapes: two lines (a
            // blank one and the error), or four lines (the title, any second line, a blank line
            // and the error). StartsWith lets the error line carry more text after the message.
            Assert.Equal(1, code);
            // Parse errors come before the banner; later ones right after it.
            Assert.Equal(lines.Length == 2 ? new[] { "" } : new[] { Title, lines[1], "" }, lines.SkipLast(1));
            Assert.StartsWith("Error: " + message, lines.Last());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnreadableDeviceList_IsReportedWithItsPath(bool exists)
        {
            // Both a missing file and a file that is not a device list must raise RfpCliException
            // naming the given path. -ld is parsed only so that Analyze has options to read.
            string path = exists ? P("Devices.xml") : "/nonexistent/Devices.xml";
            if (exists)
            {
                File.WriteAllText(path, "not a device list");
            }

            var parser = CommandLine.InitializeParser();
            parser.Parse(new[] { "-ld" });

            var ex = Assert.Throws<RfpCliException>(() => CommandLine.Analyze(parser, path));
            Assert.Contains(path, ex.Message);
        }

        [Fact]
        public void Log_WritesTheSameLinesToTheFile()
        {
            var (code, output) = Run("-log", P("out.txt"), "-ld");

            Assert.Equal(0, code);
            // The log starts once the command line is analysed, after the banner.
            Assert.Equal(Lines(output).Skip(2), Lines(File.ReadAllText(P("out.txt"))));
        }

        [Fact]
        public void BareWords_AreHexFilesInCommandLineOrder()
        {
            // Bare words sit before, between and after options. a.mot, b.mot and the word of -file
            // must form one list in command-line order, while both words after -bin belong to that
            // option.
            var project = Analyze("a.mot", "-d", "RX65x", "b.mot", "-t", "e2", "-file", "c.mot", "-bin", "1000", "d.bin", "-p");

            Assert.Equal(new[] { "a.mot", "b.mot", "c.mot" }.Select(Path.GetFullPath), project.HexFiles);
            // "d.bin" is the second word of -bin, not a bare word.
            Assert.Equal(0x1000u, project.BinaryFiles.Single().Address);
            Assert.Equal(Path.GetFullPath("d.bin"), project.BinaryFiles.Single().FileName);
        }

        [Fact]
        public void ParameterWords_AreConvertedToValues()
        {
            // Expected conversions: e2:1234 gives the E2 tool plus the name after the colon, and
            // 500K gives 500000. Oscillator 12.5 in MHz gives 12500000 Hz. Range bounds are hex
            // with or without 0x. The -data word gives its bytes in written order, and -auth ID
            // 0A0B gives two bytes.
            var project = Analyze("-d", "RX65x", "-t", "e2:1234", "-s", "500K", "-osc", "12.5", "-vo", "3.3", "-a",
                                  "-range", "0xFFF00000,FFF0FFFF", "-range", "FFF10000,FFF1FFFF",
                                  "-data", "0x2000", "0x11223344", "-auth", "ID", "0A0B");

            Assert.Equal(CommType.E2, project.Tool);
            Assert.Equal("1234", project.ToolName);
            Assert.Equal(500000, project.Speed);
            Assert.Equal(12500000, project.InputClock);
            Assert.Equal(3.3, project.Voltage);
            // -a is the short name of -auto.
            Assert.True(project.Erase && project.Program && project.Verify);
            Assert.Equal(new[] { (0xFFF00000u, 0xFFF0FFFFu), (0xFFF10000u, 0xFFF1FFFFu) }, project.RangeInclude.Select(r => (r.Start, r.End)));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, project.BinaryData.Single().Data);
            Assert.Equal(new byte[] { 0x0A, 0x0B }, project.Authentication[SecurityType.Id]);
        }

        [Fact]
        public void Query_ReadsLinesUntilTheAnswerFits()
        {
            var (code, output) = RunWithInput("99\n16\n", "-nologo", "-d", "RH850/F1x", "-t", "e2", "-sig");

            Assert.Equal(0, code);
            // The typed 99 lies outside 8.0 to 24.0, so the prompt must appear a second time; 16
            // is then accepted.
            Assert.Equal(2, Lines(output).Count(l => l.StartsWith("Main clock [MHz] (8.0 - 24.0): ")));
            Assert.Contains("Main Clock: 16 MHz", output);
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("16\n", true)]
        public void Query_EndOfInputOrNoQuery_Cancels(string input, bool noQuery)
        {
            var args = new[] { "-nologo", "-d", "RH850/F1x", "-t", "e2", "-sig" };
            // With empty input the prompt is shown and then meets the end of input. With -noquery
            // no prompt is shown, so the typed 16 goes unread. Both cases must exit with 1 and end
            // with User Cancelled.
            var (code, output) = RunWithInput(input, noQuery ? args.Append("-noquery").ToArray() : args);

            Assert.Equal(1, code);
            Assert.Equal("User Cancelled", Lines(output).Last());
            Assert.Equal(!noQuery, output.Contains("Main clock [MHz]"));
        }

        [Fact]
        public void ReadView_ShowsRowsOf16BytesInUnitsOfTheViewSize()
        {
            // The first run programs 18 bytes at FFF00000, and a second run in the same folder
            // views them. The expected rows show the size 20 read as decimal: one row of 16 bytes,
            // then a row of 4 holding 01 02 and two erased FF bytes.
            Assert.Equal(0, Run("-d", "RX65x", "-t", "e2", "-p", "-data", "FFF00000", "00112233445566778899AABBCCDDEEFF0102").Code);

            var (code, output) = Run("-d", "RX65x", "-t", "e2", "-rv", "FFF00000", "20", "-view-size", "2");

            Assert.Equal(0, code);
            // Little endian (the default) shows the higher byte of each unit first.
            Assert.Contains("FFF00000 : 1100 3322 5544 7766 9988 BBAA DDCC FFEE\n" +
                            "FFF00010 : 0201 FFFF\n", output.Replace("\r", ""));
        }
    }
}
