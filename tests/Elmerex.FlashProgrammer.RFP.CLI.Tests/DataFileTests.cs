using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// Data files as the program loads and saves them, mostly on a simulated RX65x: code flash
    /// 0xFFF00000-0xFFFFFFFF, data flash 0x00100000-0x00107FFF with 0x40-byte erase blocks.
    /// </summary>
    public class DataFileTests : CliTestBase
    {
        private static readonly byte[] Counting = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();

        private string device = "RX65x";

        /// <summary>
        /// Runs on the test's device; the words are split on spaces, so paths must have none.
        /// </summary>
        private (int Code, string Output) Rx(string args) => Run($"-d {device} -t e2 -noprogress {args}".Split(' ', StringSplitOptions.RemoveEmptyEntries));

        private static string Ihex(int type, int offset, params byte[] data)
        {
            var bytes = new[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, (byte)type }.Concat(data).ToArray();
            return $":{Convert.ToHexString(bytes)}{(byte)-bytes.Sum(b => b):X2}";
        }

        private byte[] ReadBack(uint address, int size)
        {
            var result = Rx($"-rb {address:X} {size} {P("back.bin")}");
            Assert.True(result.Code == 0, result.Output);
            return File.ReadAllBytes(P("back.bin"));
        }

        [Fact]
        public void SrecAndIntelHexAreProgrammedAndReadBackAsEitherFormat()
        {
            // RH850/F1x has code flash from 0, so S1 and S2 records and a segment (02) base can
            // reach it; data flash is at 0xFF200000, reached by S3 and a linear (04) base.
            device = "RH850/F1x -osc 16";
            File.WriteAllLines(P("app.mot"), new[] { Srec(0, 0, 0x41), Srec(1, 0x8000, 9), Srec(2, 0x20000, 1, 2), Srec(3, 0xFF200000, Counting), Srec(5, 3), Srec(7, 0) });
            File.WriteAllLines(P("app.hex"), new[] { Ihex(2, 0, 0x10, 0x00), Ihex(0, 0x10, 0xA1, 0xA2), Ihex(4, 0, 0xFF, 0x20), Ihex(0, 0x7FFC, 0xB1, 0xB2, 0xB3, 0xB4), Ihex(5, 0, 0, 0, 0, 0), Ihex(1, 0) });
            AssertOk(Rx($"-a -file {P("app.hex")} -file {P("app.mot")}"));

            Assert.Equal(new byte[] { 9 }, ReadBack(0x8000, 1));
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0xFF }, ReadBack(0x10010, 3));
            Assert.Equal(new byte[] { 1, 2 }, ReadBack(0x20000, 2));
            Assert.Equal(Counting, ReadBack(0xFF200000, 16));
            Assert.Equal(new byte[] { 0xB1, 0xB2, 0xB3, 0xB4 }, ReadBack(0xFF207FFC, 4));

            // One 16-byte record, with checksums worked out by hand.
            AssertOk(Rx($"-r {P("out.hex")} -format hex -range FF200000,FF20000F"));
            Assert.Equal(new[] { ":02000004FF20DB", ":10000000000102030405060708090A0B0C0D0E0F78", ":00000001FF" }, File.ReadAllLines(P("out.hex")));
            AssertOk(Rx($"-r {P("out.mot")} -range FF200000,FF20000F"));
            var mot = File.ReadAllLines(P("out.mot"));
            Assert.StartsWith("S0", mot[0]);
            Assert.Equal(new[] { "S315FF200000000102030405060708090A0B0C0D0E0F53", "S70500000000FA" }, mot.Skip(1));
        }

        [Fact]
        public void BadRecordNamesFileAndLine()
        {
            var wrongSum = Srec(3, 0xFFF00000, 1, 2);
            File.WriteAllLines(P("sum.mot"), new[] { Srec(0, 0), Srec(3, 0xFFF00010, 3), wrongSum[..^2] + "00" });
            File.WriteAllLines(P("syntax.hex"), new[] { Ihex(0, 0, 1), ":10000000GG", Ihex(1, 0) });

            var sum = Rx($"-a -file {P("sum.mot")}");
            Assert.NotEqual(0, sum.Code);
            Assert.Contains("sum.mot, line 3", sum.Output);
            var syntax = Rx($"-a -file {P("syntax.hex")}");
            Assert.NotEqual(0, syntax.Code);
            Assert.Contains("syntax.hex, line 2", syntax.Output);
        }

        [Fact]
        public void ImageFileIsWrittenAndEncryptedCopyNeedsItsPassword()
        {
            File.WriteAllLines(P("app.mot"), new[] { Srec(3, 0xFFF00000, Counting), Srec(3, 0x100000, 0x5A) });
            AssertOk(Rx($"-file {P("app.mot")} -write-rpi {P("img.rpi")}"));
            var image = File.ReadAllLines(P("img.rpi"));
            Assert.Equal("ELMEREX-RPI 1", image[0]);
            Assert.Contains(Srec(3, 0x100000, 0x5A), image);

            // What `openssl enc -aes-256-cbc -pbkdf2 -iter 10000 -md sha256 -k pw` writes.
            var salt = RandomNumberGenerator.GetBytes(8);
            var keyAndIv = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes("pw"), salt, 10000, HashAlgorithmName.SHA256, 48);
            using (var aes = Aes.Create())
            {
                aes.Key = keyAndIv[..32];
                var cipher = aes.EncryptCbc(File.ReadAllBytes(P("img.rpi")), keyAndIv[32..], PaddingMode.PKCS7);
                File.WriteAllBytes(P("img.rpe"), Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(cipher).ToArray());
            }

            Assert.NotEqual(0, Rx($"-a -file {P("img.rpe")} -rpe-password bad").Code);
            Assert.NotEqual(0, Rx($"-a -file {P("img.rpe")}").Code);
            AssertOk(Rx($"-a -file {P("img.rpe")} -rpe-password pw"));
            Assert.Equal(Counting, ReadBack(0xFFF00000, 16));
            // An image file cannot be combined with a range.
            Assert.NotEqual(0, Rx($"-v -file {P("img.rpi")} -range FFF00000,FFF0000F").Code);
        }

        [Fact]
        public void BinaryKeepsEveryByteAndDataOverwritesIt()
        {
            File.WriteAllBytes(P("x.bin"), new byte[] { 0x11, 0xFF, 0x22, 0x33 });
            AssertOk(Rx($"-bin 100000 {P("x.bin")} -data 100002 AA -write-rpi {P("img.rpi")}"));
            // The 0xFF byte is data, so the four bytes stay one record.
            Assert.Contains(Srec(3, 0x100000, 0x11, 0xFF, 0xAA, 0x33), File.ReadAllLines(P("img.rpi")));

            AssertOk(Rx($"-a -bin 100000 {P("x.bin")} -data 100002 AA"));
            var view = Rx("-rv 100000 4 -view-size 4 -endian big");
            AssertOk(view);
            Assert.Contains("00100000 : 11FFAA33", view.Output);
        }

        [Fact]
        public void Write32AndWriteBitFollowEndianAndKeepTheRestOfTheBlock()
        {
            AssertOk(Rx("-a -data 100000 A5A5 -data 10003C 5A5A5A5A"));
            // Bits 7..4 of the word: the low byte in big endian, the first byte in little endian.
            AssertOk(Rx("-write32 100010 11223344 -writebit 100010 7 0000 -endian big"));
            AssertOk(Rx("-write32 100020 11223344 -writebit 100020 7 0000"));

            var block = ReadBack(0x100000, 0x40);
            Assert.Equal(new byte[] { 0xA5, 0xA5 }, block[..2]);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x04 }, block[0x10..0x14]);
            Assert.Equal(new byte[] { 0x04, 0x33, 0x22, 0x11 }, block[0x20..0x24]);
            Assert.Equal(new byte[] { 0x5A, 0x5A, 0x5A, 0x5A }, block[0x3C..]);
        }

        [Fact]
        public void RangesAreFilteredExcludedAndSplitByArea()
        {
            // The second range runs past the end of data flash and the part outside is dropped.
            AssertOk(Rx($"-r {P("out.mot")} -range 100000,10003F -range 107FF0,10800F -range FFFFFFF0,FFFFFFFF -range-exclude 100010,10001F"));
            var addresses = File.ReadAllLines(P("out.mot")).Where(l => l.StartsWith("S3")).Select(l => l.Substring(4, 8));
            Assert.Equal(new[] { "00100000", "00100020", "00100030", "00107FF0", "FFFFFFF0" }, addresses);
        }

        [Fact]
        public void FileChecksumMatchesDeviceOverAlignedRanges()
        {
            File.WriteAllLines(P("app.mot"), new[] { Srec(3, 0x100001, 1, 2, 3) });
            AssertOk(Rx($"-a -file {P("app.mot")}"));
            // The file's unwritten bytes count as 0xFF, like the erased device around the data.
            var result = Rx($"-c -cf -file {P("app.mot")} -range 100002,100002 -range FFF00000,FFF00000");
            AssertOk(result);
            var sums = result.Output.Split('\n').Select(l => l.Trim()).Where(l => System.Text.RegularExpressions.Regex.IsMatch(l, ": [0-9A-F]{8}$")).ToArray();
            Assert.Equal(4, sums.Length);
            Assert.Equal(sums[..2], sums[2..]);
        }
    }
}
