/*
 * Runs the command-line program in-process through Go, which adds fixed options, splits the
 * argument text and hands it with typed input to RunWithInput. The printed text is then cut into
 * lines, or into the items under a list heading, and checked against what a user would see. Exit
 * code 0 means success and 1 an error. Connection details are checked as hex frames in the trace,
 * shown with -showtrace or written with -tracelog.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// The simulated tools and the connection as a user meets them: tool, port and speed lists,
    /// the signature, the tool's serial, power, mode pins, the trace, the main clock and the speed.
    /// Trace frames are: command byte, address and length (4 bytes each, big endian), data.
    /// </summary>
    public class ConnectTests : CliTestBase
    {
        /// <summary>
        /// Runs with the words of args (split at spaces) and the typed input.
        /// </summary>
        private (int Code, string Output) Go(string args, string input = "")
        {
            // Every run gets these two options first. The text is split at each space, so no
            // single argument can hold a space; RemoveEmptyEntries lets doubled spaces pass.
            return RunWithInput(input, ("-nologo -noprogress " + args).Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        private static string[] Lines(string output)
        {
            // Removing carriage returns first makes CRLF and LF output split alike; output ending
            // in a line end leaves a last empty entry.
            return output.Replace("\r", "").Split('\n');
        }

        /// <summary>
        /// The lines under a list heading, up to the blank line that ends the list.
        /// </summary>
        private static string[] List(string output, string heading)
        {
            // SkipWhile stops at the exact heading line, Skip(1) drops the heading, and TakeWhile
            // stops at the first blank line. For "[Speed]", "9600", "19200", "" this gives
            // {"9600", "19200"}. A missing heading gives an empty array.
            return Lines(output).SkipWhile(l => l != heading).Skip(1).TakeWhile(l => l != "").ToArray();
        }

        [Fact]
        public void ListTools_ShowsTheSimulatedToolOfEachEmulatorKind()
        {
            var result = Go("-lt -d RX65x");

            // Each emulator kind is followed by its indented serial line, in the order of the
            // expected array.
            AssertOk(result);
            // The serial port of RX65x's list is left to -lp.
            Assert.Equal(new[] { "e1       E1 emulator", "  SIM0001", "e2       E2 emulator", "  SIM0001", "e2l      E2 emulator Lite", "  SIM0001", "usb      USB direct", "  SIM0001" },
                List(result.Output, "[Tool]"));
        }

        [Fact]
        public void ListPorts_ShowsOnlyPortNames()
        {
            var result = Go("-lp -d RX65x");

            AssertOk(result);
            Assert.Contains("[Port]", result.Output);
            // No port line may carry the simulated tool's serial.
            Assert.All(List(result.Output, "[Port]"), p => Assert.DoesNotContain("SIM0001", p));
        }

        [Theory]
        [InlineData("-d RX65x -t e2", "250000 500000 750000 1000000 1500000 2000000")]
        [InlineData("-d RL78/G23 -port /dev/ttyS0", "9600 19200 38400 57600 115200 250000 500000 1000000 1500000 2000000")]
        [InlineData("-d RH850/F1x -t e2 -if csi -osc 16", "500000 1000000 2000000")]
        [InlineData("-d RA6M4 -t usb", "")]
        public void ListSpeeds_ShowsTheSpeedsOfTheInterface(string args, string speeds)
        {
            var result = Go("-ls " + args);

            AssertOk(result);
            // The expected text is split the same way as in Go, so the empty RA6M4 row expects no
            // items. That row also passes when the heading is absent.
            Assert.Equal(speeds.Split(' ', StringSplitOptions.RemoveEmptyEntries), List(result.Output, "[Speed]"));
        }

        [Fact]
        public void Signature_ShowsToolConnectionAndEveryArea()
        {
            var result = Go("-sig -d RX65x -t e2");

            AssertOk(result);
            var expected = new[]
            {
                "Tool: E2 emulator (SIM0001)", "Interface: FINE", "Tool Firmware Version: V3.11.00", "Emulator power supply: OFF",
                "Connecting (E2 emulator)", "Main Clock: 12 MHz", "Speed: 1,500,000 bps", "Connected to SIM-RX65N",
                "Device: SIM-RX65N", "Firmware Version: V2.10", "Unique ID: 53494D0001020304", "Device Code: 3F6500", "Memory Info:",
                "FFF00000 - FFFFFFFF: Code Flash (Block Size: 32 KB)", "00100000 - 00107FFF: Data Flash (Block Size: 64 bytes)", "Operation successful",
            };
            var lines = Lines(result.Output).ToList();
            // IndexOf finds the first match of each expected line; other lines may appear in
            // between.
            var positions = expected.Select(e => lines.IndexOf(e)).ToArray();
            Assert.DoesNotContain(-1, positions);
            // Sorted positions equal to the found ones prove the lines came in the listed order.
            Assert.Equal(positions.OrderBy(p => p), positions);
        }

        [Theory]
        [InlineData("e2:SIM0001", 0, "Tool: E2 emulator (SIM0001)")]
        [InlineData("e2:NOPE", 1, "Error: Tool not found: E2 emulator (NOPE)")]
        public void ToolSerial_SelectsTheSimulatedToolOrNone(string tool, int code, string line)
        {
            var result = Go("-sig -d RX65x -t " + tool);

            // An unknown serial after the colon must fail the run with exit code 1 rather than
            // fall back to another tool.
            Assert.Equal(code, result.Code);
            Assert.Contains(line, Lines(result.Output));
        }

        [Theory]
        [InlineData("e2 -vo 3.3", "Emulator power supply: 3.3V")]
        [InlineData("e2 -vo 9", "Error: The E2 emulator cannot supply 9.0V")]
        [InlineData("e2l -vo 5", "Error: The E2 emulator Lite cannot supply 5.0V")]
        [InlineData("e1 -vo 5", "Emulator power supply: 5.0V")]
        public void Voltage_IsSuppliedWithinWhatTheToolCan(string tool, string line)
        {
            var result = Go("-sig -d RX65x -t " + tool);

            // The expected exit code is taken from whether the expected line is an error.
            Assert.Equal(line.StartsWith("Error") ? 1 : 0, result.Code);
            Assert.Contains(line, Lines(result.Output));
        }

        [Theory]
        [InlineData("-io0 low -io5 high", true)]
        [InlineData("-io0 low -iomode manual", false)]
        public void ModePins_AreSetBeforeConnectingUnlessManual(string args, bool sent)
        {
            var result = Go("-sig -d RX65x -t e2 -showtrace " + args);

            AssertOk(result);
            // Command 06 with the six levels: low = 1, high = 0, not given = Hiz (2).
            Assert.Equal(sent, result.Output.Contains("060000000000000006010202020200"));
            // Even when manual mode keeps the pin command out of the trace, the connection must
            // still succeed.
            Assert.Contains("Connected to SIM-RX65N", result.Output);
        }

        [Fact]
        public void ResetLinesWideVoltageEndianAndRun_AreSentInTheTrace()
        {
            var result = Go("-sig -d RX65x -t e2 -run -dtr -rts-inv -wv -endian big -showtrace");

            AssertOk(result);
            // Open: tool E2, interface FINE, DTR reset | RTS reset inverted; Connect: pin entry,
            // wide voltage | big endian; then run and close with reset.
            Assert.Contains("010000000200000003030009", result.Output);
            Assert.Contains("1000000000000000020203", result.Output);
            Assert.Contains("030000000000000000\n", result.Output.Replace("\r", ""));
            // Each expected frame is searched anywhere in the output, so the test does not depend
            // on the other trace lines around it.
            Assert.Contains("02000000000000000101", result.Output);
        }

        [Fact]
        public void TraceLogAndTime_WriteTheTraceToTheFileOnly()
        {
            var result = Go($"-sig -d RX65x -t e2 -time -tracelog {P("trace.log")}");

            AssertOk(result);
            Assert.Contains("Time: ", result.Output);
            // Without -showtrace the open frame must not reach the screen; it differs from the
            // earlier test's frame only in its last byte, as no reset line options are given here.
            Assert.DoesNotContain("010000000200000003030000", result.Output);
            var trace = File.ReadAllText(P("trace.log"));
            // In the file each frame follows a bracketed prefix, so the match includes "] " to tie
            // it to a trace line.
            Assert.Contains("] 010000000200000003030000", trace);
            Assert.Contains("53494D2D525836354E", trace);
        }

        [Theory]
        [InlineData("RX65x -t e2", "", 0, "Main Clock: 12 MHz")]
        [InlineData("RX65x -t e2 -osc 16", "", 1, "Error: Main clock 16 MHz is out of range (12 - 12 MHz)")]
        [InlineData("RH850/F1x -t e2 -osc 16", "", 0, "Main Clock: 16 MHz")]
        [InlineData("RH850/F1x -t e2 -osc 30", "", 1, "Error: Main clock 30 MHz is out of range (8 - 24 MHz)")]
        [InlineData("RH850/K2L(16bit) -t e2", "20\n8\n", 0, "Main clock [MHz] (8.0 - 16.0): ")]
        [InlineData("RA6M4 -t e2", "", 0, "Connected to SIM-RA6M4")]
        public void MainClock_IsFixedRangedOrNotNeeded(string device, string input, int code, string line)
        {
            // For the K2L row, "20" lies outside 8.0 - 16.0 and is asked for again, then "8" fits.
            // That makes two typed lines and two prompts.
            var result = Go("-sig -d " + device, input);

            Assert.Equal(code, result.Code);
            Assert.Contains(line, Lines(result.Output));
            // Only a ranged clock without -osc is asked for, once per typed line until it fits.
            Assert.Equal(input.Count(c => c == '\n'), Lines(result.Output).Count(l => l.StartsWith("Main clock [MHz]")));
            // Only RA6M4 prints no Main Clock line; every other device row must print one.
            Assert.Equal(device.StartsWith("RA6M4"), !result.Output.Contains("Main Clock"));
        }

        [Theory]
        [InlineData("RX65x -t e2 -s 12345", 1, "Error: Speed 12345 bps is not supported by FINE", "00003039")]
        [InlineData("RL78/G23 -port /dev/ttyS0 -s 500K", 0, "Speed: 500,000 bps", "0007A120")]
        [InlineData("RL78/G23 -port /dev/ttyS0", 0, "Speed: 115,200 bps", "0001C200")]
        public void Speed_IsSetWhenTheInterfaceHasIt(string device, int code, string line, string speed)
        {
            // In the second column the expected speed is 8 hex digits, the same big-endian address
            // field the trace frames use.
            var result = Go("-sig -showtrace -d " + device);

            Assert.Equal(code, result.Code);
            // The RL78 row without -s expects 115,200 bps, so that is the speed used when none is
            // given.
            Assert.Contains(line, Lines(result.Output));
            // The speed setup (12) carries the speed, unless it is refused; RL78 connects (10) at
            // that speed first.
            Assert.Equal(code == 0, result.Output.Contains("12" + speed + "00000000"));
            // The connect frame, command 10 with the speed and a length of 2, appears only for
            // RL78 devices.
            Assert.Equal(device.StartsWith("RL78"), result.Output.Contains("10" + speed + "00000002"));
        }
    }
}
