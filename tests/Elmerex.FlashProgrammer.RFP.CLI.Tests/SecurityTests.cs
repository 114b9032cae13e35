/*
 * Drives the programmer's command line against the security features of several device families,
 * one scenario per test. Every run goes through Dev, which adds the device and the e2 tool
 * arguments and returns the exit code with the text output. Many tests chain runs on one device: a
 * write run (for example -p -fo) comes first and a later -rfo or -sig run is searched for the
 * result, so the order of the Dev calls inside a test matters. The Id and Key constants are
 * shared: KeyFile stores Key as raw bytes, so a key injected from that file can later be matched
 * by passing Key as hex text.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// The device's security side as a user meets it: flash options, the ID guard, the TrustZone
    /// lifecycle, user keys, swas-recover and the SVR data.
    /// </summary>
    public class SecurityTests : CliTestBase
    {
        /// <summary>
        /// Thirty-two hex digits, 16 bytes, which is the size named in the "ID code (16 Bytes)"
        /// prompt; the lifecycle test also passes it as a seckey that does not match the injected
        /// key.
        /// </summary>
        private const string Id = "00112233445566778899AABBCCDDEEFF";
        /// <summary>
        /// The same 16 bytes that KeyFile writes, so passing it with -auth seckey matches a key
        /// injected from that file, and a memory view of it starts with A0 A1 A2 A3.
        /// </summary>
        private const string Key = "A0A1A2A3A4A5A6A7A8A9AAABACADAEAF";

        /// <summary>
        /// Runs against a device through the E2 emulator; args is split at spaces. RH850 parts
        /// need their main clock.
        /// </summary>
        private (int Code, string Output) Dev(string device, string args, string input = "")
        {
            // StartsWith covers both "RH850/F1x" and "RH850/K2L(16bit)". The clock goes after the
            // test's own arguments, so "-lfo" becomes "-lfo -osc 16".
            var osc = device.StartsWith("RH850") ? " -osc 16" : "";
            // The split is at single spaces, so an argument that holds a space, such as a path,
            // would arrive as two arguments.
            return RunWithInput(input, new[] { "-d", device, "-t", "e2" }.Concat((args + osc).Split(' ')).ToArray());
        }

        /// <summary>
        /// Decodes Key into 16 raw bytes and rewrites the named file on each call, then returns the
        /// same path that was written.
        /// </summary>
        private string KeyFile(string name)
        {
            File.WriteAllBytes(P(name), System.Convert.FromHexString(Key));
            return P(name);
        }

        private string AppFile()
        {
            // A two-record Motorola S-record image with one S1 data record and an S9 end record,
            // rewritten on each call.
            File.WriteAllLines(P("app.mot"), new[] { "S1130000000102030405060708090A0B0C0D0E0F74", "S9030000FC" });
            return P("app.mot");
        }

        [Theory]
        [InlineData("RL78/G23", "Protect flags|ID code")]
        [InlineData("RX65x", "Access window|Access window flags|ID code|Extra option|Extra option flags")]
        [InlineData("RH850/F1x", "Option bytes|Extended option bytes|ID code|Protect flags|Code flash password|Data flash password|Lock bits|OTP areas|Read protection area|Read protection flags")]
        [InlineData("RH850/K2L(16bit)", "Option bytes|ID code")]
        [InlineData("RA6M4", "Lifecycle state|TrustZone boundary|Secure debug key|Non-secure debug key|RMA key")]
        public void ListAndReadFlashOptions_NameEverySupportedOption(string device, string names)
        {
            var list = Dev(device, "-lfo");
            var read = Dev(device, "-rfo");

            Assert.Equal(0, list.Code);
            Assert.Equal(0, read.Code);
            var expected = names.Split('|');
            // The count of "-fo " lines must match exactly, so a device that lists an extra
            // option, or leaves one out, fails even when every expected name is present.
            Assert.Equal(expected.Length, list.Output.Split('\n').Count(l => l.StartsWith("-fo ")));
            Assert.All(expected, n => Assert.Contains(": " + n, list.Output));
            Assert.All(expected, n => Assert.Contains(n + ": ", read.Output));
        }

        /// <summary>
        /// An option that was never written reads as all ones in its own format: FFFFFFFF hex words
        /// for the RH850 part, and 4294967295 (2^32 - 1) for each decimal RA6M4 boundary.
        /// </summary>
        [Theory]
        [InlineData("RH850/F1x", "Option bytes: FFFFFFFF,FFFFFFFF,FFFFFFFF,FFFFFFFF,FFFFFFFF,FFFFFFFF,FFFFFFFF,FFFFFFFF|Protect flags: none|ID code: FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF")]
        [InlineData("RA6M4", "Lifecycle state: SSD|TrustZone boundary: 4294967295,4294967295,4294967295,4294967295,4294967295")]
        public void ReadFlashOptions_NeverWritten_ReadBlank(string device, string lines)
        {
            var read = Dev(device, "-rfo");

            Assert.All(lines.Split('|'), l => Assert.Contains(l, read.Output));
        }

        /// <summary>
        /// Read-back is normalised, not echoed: "0x1" is shown as 00000001, an eight-digit hex
        /// word.
        /// </summary>
        [Theory]
        [InlineData("RH850/F1x", "-fo opbt 0x1,0x2,0x3,0x4,0x5,0x6,0x7,0x8", "Option bytes: 00000001,00000002,00000003,00000004,00000005,00000006,00000007,00000008")]
        [InlineData("RA6M4", "-fo boundary 1,2,3,4,5", "TrustZone boundary: 1,2,3,4,5")]
        [InlineData("RL78/G23", "-fo flags e,p", "Protect flags: e,p")]
        [InlineData("RX65x", "-fo aw 0xFFF00000,0xFFF0FFFF -fo aw-flags protect,inside", "Access window: FFF00000,FFF0FFFF|Access window flags: protect,inside")]
        [InlineData("RX65x", "-fo ex 0102030405060708090A0B0C0D -fo ex-flags protect", "Extra option: 0102030405060708090A0B0C0D|Extra option flags: protect")]
        public void FlashOption_IsWrittenVerifiedAndReadBack(string device, string options, string lines)
        {
            var write = Dev(device, "-p -v " + options);
            var read = Dev(device, "-rfo");

            Assert.Equal(0, write.Code);
            // Passing -v together with -fo makes the write run print a "Verifying" step.
            Assert.Contains("Verifying", write.Output);
            Assert.All(lines.Split('|'), l => Assert.Contains(l, read.Output));
        }

        /// <summary>
        /// Each value is one short of the count accepted in the write test: seven option bytes
        /// instead of eight, four boundaries instead of five, and 12 extra-option bytes instead of
        /// 13.
        /// </summary>
        [Theory]
        [InlineData("opbt 0x1,0x2,0x3,0x4,0x5,0x6,0x7")]
        [InlineData("boundary 1,2,3,4")]
        [InlineData("ex 0102030405060708090A0B0C")]
        public void FlashOption_WrongCount_IsRefused(string option)
        {
            Assert.NotEqual(0, Dev("RH850/F1x", "-p -fo " + option).Code);
        }

        [Fact]
        public void FlashOption_NotSupportedByDevice_IsRefused()
        {
            // RL78/G23 lists only Protect flags and ID code, so a correctly sized extra option is
            // still refused, and the output must contain "Error".
            var write = Dev("RL78/G23", "-p -fo ex 0102030405060708090A0B0C0D");

            Assert.NotEqual(0, write.Code);
            Assert.Contains("Error", write.Output);
        }

        [Fact]
        public void NoVerifyFo_ProgramsWithoutVerifying()
        {
            // -noverify-fo removes the Verifying step even though -v is given, and the read-back
            // shows the flag was still written.
            var write = Dev("RH850/F1x", "-p -v -fo flags e -noverify-fo");

            Assert.Equal(0, write.Code);
            Assert.DoesNotContain("Verifying", write.Output);
            Assert.Contains("Protect flags: e", Dev("RH850/F1x", "-rfo").Output);
        }

        /// <summary>
        /// Each case first sets Id on RX65x. The correct ID typed at the prompt connects, a short
        /// one fails authentication, an empty line cancels, -noquery cancels without asking even
        /// with the right ID on stdin, and -auth id supplies the ID with no prompt.
        /// </summary>
        [Theory]
        [InlineData(Id + "\n", "-sig", true, "ID code (16 Bytes)")]
        [InlineData("0011\n", "-sig", false, "Authentication failure")]
        [InlineData("\n", "-sig", false, "User Cancelled")]
        [InlineData(Id + "\n", "-sig -noquery", false, "User Cancelled")]
        [InlineData("", "-sig -auth id " + Id, true, "Signature")]
        public void IdWritten_GuardsTheNextConnection(string input, string args, bool connects, string text)
        {
            Assert.Equal(0, Dev("RX65x", "-p -fo id " + Id).Code);

            var run = Dev("RX65x", args, input);

            Assert.Equal(connects, run.Code == 0);
            Assert.Contains(text, run.Output);
            // Only a run without -auth id and without -noquery asks, and only once.
            Assert.Equal(args == "-sig" ? 1 : 0, run.Output.Split("ID code (16 Bytes)").Length - 1);
        }

        [Fact]
        public void AuthId_OnDeviceWithoutId_Warns()
        {
            // The device has no ID set, so -auth id is accepted with a warning and the run still
            // exits with 0.
            var run = Dev("RX65x", "-sig -auth id " + Id);

            Assert.Equal(0, run.Code);
            Assert.Contains("Warning: ID Authentication is disabled", run.Output);
        }

        [Fact]
        public void NoVerifyId_LeavesTheIdOutOfTheVerify()
        {
            Dev("RX65x", "-p -fo id " + Id);
            // The verify compares against a different ID than the one written, so the run fails
            // unless -noverify-id leaves the ID out of the verify; -auth id uses the stored value
            // to connect.
            var other = "-v -fo id FFEEDDCCBBAA99887766554433221100 -auth id " + Id;

            Assert.NotEqual(0, Dev("RX65x", other).Code);
            Assert.Equal(0, Dev("RX65x", other + " -noverify-id").Code);
        }

        [Fact]
        public void Signature_ShowsStateAndKeyInjection()
        {
            // A fresh RA6M4 reports SSD with no keys injected; after seckey is written from the
            // key file, the SECDBG injection line reads Yes.
            var before = Dev("RA6M4", "-sig");
            Dev("RA6M4", "-p -fo seckey " + KeyFile("k.key"));
            var after = Dev("RA6M4", "-sig");

            Assert.Contains("Current state: SSD", before.Output);
            Assert.Contains("SECDBG Key Injection: No", before.Output);
            Assert.Contains("NONSECDBG Key Injection: No", before.Output);
            Assert.Contains("RMA Key Injection: No", before.Output);
            Assert.Contains("SECDBG Key Injection: Yes", after.Output);
        }

        [Fact]
        public void Dlm_MovesForward_AndBackOnlyWithTheInjectedKey()
        {
            Dev("RA6M4", "-p -fo seckey " + KeyFile("k.key"));

            // Moving forward to NSECSD needs no key. Moving back to SSD fails without -auth, fails
            // with Id as a wrong key, and succeeds only with Key, the bytes injected from the
            // file.
            Assert.Equal(0, Dev("RA6M4", "-dlm nsecsd").Code);
            Assert.Contains("Current state: NSECSD", Dev("RA6M4", "-sig").Output);
            Assert.NotEqual(0, Dev("RA6M4", "-dlm ssd").Code);
            Assert.NotEqual(0, Dev("RA6M4", "-dlm ssd -auth seckey " + Id).Code);
            Assert.Equal(0, Dev("RA6M4", "-dlm ssd -auth seckey " + Key).Code);
            Assert.Contains("Current state: SSD", Dev("RA6M4", "-sig").Output);
        }

        [Theory]
        [InlineData("blank")]
        [InlineData("rma_ack")]
        public void Dlm_StateNotReachable_IsRefused(string state)
        {
            // From SSD, neither blank nor rma_ack is reachable, and the refused run leaves the
            // state at SSD.
            Assert.NotEqual(0, Dev("RA6M4", "-dlm " + state).Code);
            Assert.Contains("Current state: SSD", Dev("RA6M4", "-sig").Output);
        }

        [Fact]
        public void Dlm_RmaRequestThenAcknowledge()
        {
            // rma_ack is accepted only after rma_req, in this order.
            Assert.Equal(0, Dev("RA6M4", "-dlm rma_req").Code);
            Assert.Equal(0, Dev("RA6M4", "-dlm rma_ack").Code);
            Assert.Contains("Current state: RMA_ACK", Dev("RA6M4", "-sig").Output);
        }

        [Fact]
        public void StateOption_IsCheckedFirst_ThenMade()
        {
            // The state option is checked before programming; moving to DPL with an image
            // succeeds, and the later step back to NSECSD is refused, leaving DPL in place.
            var forward = Dev("RA6M4", "-p -fo state dpl -file " + AppFile());
            var back = Dev("RA6M4", "-p -fo state nsecsd");

            Assert.Equal(0, forward.Code);
            Assert.Contains("Checking whether the state transition is possible: OK", forward.Output);
            Assert.NotEqual(0, back.Code);
            Assert.Contains("Current state: DPL", Dev("RA6M4", "-sig").Output);
        }

        [Fact]
        public void Auto_InSsd_WorksThroughTheDlmStep()
        {
            // Auto mode on a fresh SSD device with an image must finish with exit code 0.
            Assert.Equal(0, Dev("RA6M4", "-a -file " + AppFile()).Code);
        }

        [Fact]
        public void UserKey_IsWrittenIntoMemoryAtItsAddress()
        {
            // The key file's 16 bytes land at the given address, so a 16-byte view there starts
            // with Key's first bytes.
            var write = Dev("RA6M4", "-userkey 0x08000000 " + KeyFile("uk.bin") + " -p");
            var view = Dev("RA6M4", "-rv 0x08000000 16");

            Assert.Equal(0, write.Code);
            Assert.Contains("A0 A1 A2 A3", view.Output);
        }

        [Theory]
        [InlineData("RA6M4", "0x20000000", false)]
        [InlineData("RX65x", "0x00100000", true)]
        public void UserKey_OutsideMemoryOrOnOtherDevices(string device, string address, bool succeeds)
        {
            // Only the exit code is checked: the RA6M4 address is refused and the RX65x address is
            // accepted.
            var write = Dev(device, "-userkey " + address + " " + KeyFile("uk.bin") + " -p");

            Assert.Equal(succeeds, write.Code == 0);
        }

        [Fact]
        public void SwasRecover_PutsExtraOptionBackToBlank()
        {
            Dev("RX65x", "-p -fo ex 0102030405060708090A0B0C0D -fo ex-flags protect");

            // After recovery the extra option reads back as 13 bytes of FF and its flags as none.
            Assert.Equal(0, Dev("RX65x", "-swas-recover").Code);
            var read = Dev("RX65x", "-rfo").Output;
            Assert.Contains("Extra option: FFFFFFFFFFFFFFFFFFFFFFFFFF", read);
            Assert.Contains("Extra option flags: none", read);
        }

        [Fact]
        public void SwasRecover_OnDeviceWithout_IsRefused()
        {
            Assert.NotEqual(0, Dev("RH850/F1x", "-swas-recover").Code);
        }

        [Theory]
        [InlineData("-svr-data 0011", "020011")]
        [InlineData("-svr-off", "04FFFFFFFF")]
        public void SvrData_ConnectsAndIsSentInTheTrace(string svr, string bytes)
        {
            // With -showtrace the output must contain the given hex string as it is sent to the
            // device.
            var run = Dev("RX65x", svr + " -sig -showtrace");

            Assert.Equal(0, run.Code);
            Assert.Contains(bytes, run.Output);
        }
    }
}
