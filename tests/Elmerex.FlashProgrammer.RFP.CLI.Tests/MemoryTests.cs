/*
 * Exercises flash operations on the simulated devices through full program runs. Each Go call is a
 * separate run, and the device state stays in the test's own folder, so one run can program and a
 * later run can read back. ReadBack does that read-back through -rb and a binary file. Mot writes
 * S3 files with the base class's Srec, and ReadHex turns the program's Intel HEX output into an
 * address-to-byte map. Tests check printed progress and error lines together with the bytes left
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Elmerex.FlashProgrammer.RFP.CLI.Tests
{
    /// <summary>
    /// The simulated device's memory as a user meets it, mostly on RX65x: code flash
    /// 0xFFF00000-0xFFFFFFFF in 32 KB blocks, data flash 0x00100000-0x00107FFF in 64-byte blocks.
    /// Each run is a new connection, so what one run leaves in the device the next one finds.
    /// </summary>
    public class MemoryTests : CliTestBase
    {
        /// <summary>
        /// The 32 bytes 0x10 to 0x2F; a nonzero first byte matters to the program-without-erase
        /// test, where 0x10 AND 0x0F gives 0x00.
        /// </summary>
        private static readonly byte[] Counting = Enumerable.Range(0x10, 32).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Runs with the words of args (split at spaces, so paths must have none).
        /// </summary>
        private (int Code, string Output) Go(string args)
        {
            // RemoveEmptyEntries drops the empty words made by doubled or trailing spaces, such as
            // the empty crc argument in the checksum test.
            return Run(("-nologo -noprogress " + args).Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        private (int Code, string Output) Rx(string args) => Go("-d RX65x -t e2 " + args);

        /// <summary>
        /// An S-record file of S3 records, one per (address, data) pair.
        /// </summary>
        private string Mot(string name, params (uint Address, byte[] Data)[] records)
        {
            // Srec's length byte counts 4 address bytes, the data and 1 checksum byte, so each
            // record's data must stay at or below 250 bytes.
            File.WriteAllLines(P(name), records.Select(r => Srec(3, r.Address, r.Data)));
            return P(name);
        }

        private byte[] ReadBack(uint address, int size)
        {
            AssertOk(Rx($"-rb {address:X} {size} {P("back.bin")}"));
            return File.ReadAllBytes(P("back.bin"));
        }

        /// <summary>
        /// Bytes of an Intel HEX file by address (record types 00 and 04 only).
        /// </summary>
        private static Dictionary<uint, byte> ReadHex(string path)
        {
            // Each line loses its leading colon and is decoded as hex. Byte 0 is the count, bytes
            // 1 and 2 the offset, and byte 3 the type. A type 04 record with data FF F0 sets upper
            // to 0xFFF00000, so a later data byte at offset 0x0010 maps to 0xFFF00010. Other types
            // and checksums are ignored, and a repeated address keeps the last byte.
            var bytes = new Dictionary<uint, byte>();
            uint upper = 0;
            foreach (var record in File.ReadAllLines(path).Select(l => Convert.FromHexString(l[1..])))
            {
                var offset = (uint)(record[1] << 8 | record[2]);
                if (record[3] == 4)
                {
                    upper = (uint)(record[4] << 24 | record[5] << 16);
                }
                for (var i = 0; record[3] == 0 && i < record[0]; i++)
                {
                    bytes[upper + offset + (uint)i] = record[4 + i];
                }
            }
            return bytes;
        }

        [Fact]
        public void Auto_ErasesProgramsVerifies_AndANewRunReadsTheSameBytes()
        {
            var app = Mot("app.mot", (0xFFF00000, Counting), (0x00100000, new byte[] { 0xA5, 0x5A }));
            var auto = Rx("-a -file " + app);

            AssertOk(auto);
            Assert.True(auto.Output.IndexOf("Erasing") < auto.Output.IndexOf("Programming") && auto.Output.IndexOf("Programming") < auto.Output.IndexOf("Verifying"), auto.Output);

            // Blank 256-byte blocks are left out, so only the two blocks with data are read.
            AssertOk(Rx($"-r {P("out.hex")} -format hex -skip-blankread"));
            var read = ReadHex(P("out.hex"));
            // 0x200 is the two 256-byte blocks holding data, at 0xFFF00000 and 0x100000; every
            // other block is blank and left out.
            Assert.Equal(0x200, read.Count);
            Assert.Equal(Counting, Enumerable.Range(0, 32).Select(i => read[0xFFF00000 + (uint)i]));
            Assert.Equal(new byte[] { 0xA5, 0x5A, 0xFF }, new[] { read[0x100000], read[0x100001], read[0x100002] });
            Assert.All(read.Where(kv => kv.Key > 0xFFF0001F), kv => Assert.Equal(0xFF, kv.Value));
        }

        [Theory]
        [InlineData("-p -v -noerase", "Verify error at address FFF00000 (device 00, data 0F)")]
        [InlineData("-v", "Verify error at address FFF00000 (device 10, data 0F)")]
        public void ProgrammingCanOnlyClearBits_SoUnerasedDataFailsItsVerify(string args, string error)
        {
            AssertOk(Rx("-a -file " + Mot("app.mot", (0xFFF00000, Counting))));

            // The first run left 0x10 at FFF00000, and the second asks for 0x0F there. Programming
            // without erase leaves 0x00 in the device, while a bare verify leaves 0x10 untouched;
            // either way the mismatch is reported.
            var result = Rx($"{args} -file {Mot("other.mot", (0xFFF00000, new byte[] { 0x0F }))}");

            Assert.Equal(1, result.Code);
            Assert.Contains("Error: " + error, result.Output);
            // 0x10 AND 0x0F leaves 0x00 when programmed without an erase.
            Assert.Equal(args.Contains("-p") ? 0x00 : 0x10, ReadBack(0xFFF00000, 1)[0]);
        }

        [Fact]
        public void Write_ErasesTheBlocksItTouches_FillTouchesTheWholeArea()
        {
            // Zeros go into the code block starting at FFF10000 and the second 64-byte data block
            // at 0x100040. The later runs touch only the first block of each area.
            AssertOk(Rx("-a -data FFF10000 0000 -data 100040 00"));
            var app = Mot("app.mot", (0xFFF00000, Counting), (0x00100000, new byte[] { 0xA5 }));

            AssertOk(Rx("-p -file " + app));
            Assert.Equal(new byte[] { 0, 0 }, ReadBack(0xFFF10000, 2));

            // Filled code flash is written whole, so its other blocks are erased; data flash is not.
            AssertOk(Rx("-p -v -fill code -file " + app));
            Assert.Equal(new byte[] { 0xFF, 0xFF }, ReadBack(0xFFF10000, 2));
            Assert.Equal(new byte[] { 0xA5 }, ReadBack(0x100000, 1));
            Assert.Equal(new byte[] { 0x00 }, ReadBack(0x100040, 1));
        }

        [Fact]
        public void Program_WithARange_LeavesTheFileBytesAroundItInTheWriteUnitErased()
        {
            AssertOk(Rx($"-a -file {Mot("app.mot", (0xFFF00000, Counting))} -range FFF00004,FFF0000B"));

            // The range covers 8 bytes, Counting[4..12]. The file's bytes at FFF00003 and FFF0000C
            // must read back erased, so 10 bytes are read: 1 + 8 + 1.
            Assert.Equal(new byte[] { 0xFF }.Concat(Counting[4..12]).Append((byte)0xFF), ReadBack(0xFFF00003, 10));
        }

        [Fact]
        public void Erase_OfARange_ClearsWholeBlocks_EraseChipClearsAll()
        {
            AssertOk(Rx("-a -data FFF07FFF 00 -data FFF08000 00 -data 100000 00"));

            // A one-byte range in the first 32 KB code block erases that whole block. FFF07FFF
            // becomes FF while FFF08000, in the next block, keeps its 00.
            AssertOk(Rx("-e -range FFF00010,FFF00010"));
            Assert.Equal(new byte[] { 0xFF, 0x00 }, ReadBack(0xFFF07FFF, 2));

            var chip = Rx("-erase-chip");
            AssertOk(chip);
            Assert.Contains("Erasing", chip.Output);
            Assert.Equal(new byte[] { 0xFF }, ReadBack(0xFFF08000, 1));
            Assert.Equal(new byte[] { 0xFF }, ReadBack(0x100000, 1));
        }

        [Theory]
        [InlineData(false, "Error: Specified file exceeds the flash memory size of target device")]
        [InlineData(true, "Warning: Specified file exceeds the flash memory size of target device")]
        public void DataOutsideTheDevice_IsRefusedOrLeftOut(bool noCheck, string line)
        {
            // 0x00200000 lies past data flash end 0x00107FFF and below code flash. Because each
            // test uses a new folder, reading 0xFF means nothing was written.
            var file = Mot("over.mot", (0xFFF00000, new byte[] { 1 }), (0x00200000, new byte[] { 2 }));

            var result = Rx($"-a -file {file}{(noCheck ? " -nocheck-range" : "")}");

            Assert.Equal(noCheck ? 0 : 1, result.Code);
            Assert.Contains(line, result.Output);
            Assert.Equal(noCheck ? 1 : 0xFF, ReadBack(0xFFF00000, 1)[0]);
        }

        [Theory]
        [InlineData("RX65x -t e2", "FFF00000", "Code Flash: Not Blank", "Data Flash: Blank")]
        [InlineData("RH850/F1x -t e2 -osc 16", "0", "Code Flash (00000000-000FFFFF): Not Blank", "Data Flash (FF200000-FF207FFF): Blank")]
        public void BlankCheck_ByAreaOrByRange(string device, string address, string code, string data)
        {
            AssertOk(Go($"-d {device} -p -data {address} 00"));

            var result = Go($"-d {device} -blankcheck");

            AssertOk(result);
            Assert.Contains(code, result.Output);
            Assert.Contains(data, result.Output);
        }

        [Theory]
        [InlineData(false, "notblank")]
        [InlineData(true, "blank")]
        public void BlankCheckMode_StopsBeforeAnyErase(bool programmed, string mode)
        {
            if (programmed)
            {
                AssertOk(Rx("-p -data 100000 00"));
            }

            // Each case picks a mode the device contradicts: a fresh device is blank where
            // notblank is asked, and a programmed byte is not blank where blank is asked.
            var result = Rx($"-blankcheck -blankcheck-mode {mode} -e");

            Assert.Equal(1, result.Code);
            Assert.Contains("Error: Blank check results do not match", result.Output);
            Assert.DoesNotContain("Erasing", result.Output);
        }

        [Theory]
        [InlineData("", "(32-bit sum)", "Code Flash: 03FBF188")]
        [InlineData("-crc", "(CRC-16/CCITT)", "Code Flash (00000000-0003FFFF): ")]
        public void Checksum_OfDeviceAndFileAgree_ByAreaOrByRange(string crc, string type, string line)
        {
            // Sum32 over the code flash: 0x3FFF0 bytes of 0xFF and 0x10..0x1F.
            var app = Mot("rl.mot", (0x100, Counting[..16]), (0xF1000, new byte[] { 1, 2, 3, 4 }));

            var result = Go($"-d RL78/G23 -port /dev/ttyS0 -a -c -cf {crc} -file {app}");

            AssertOk(result);
            // Device sums first, then the file's: the same two lines.
            var sums = result.Output.Replace("\r", "").Split('\n').Where(l => l.Contains("Flash") && l.Contains(": ")).ToArray();
            // The type label must appear exactly twice, once for each group of sums.
            Assert.Equal(2, result.Output.Split(type).Length - 1);
            // Four lines: two flash areas, each summed once on the device and once from the file.
            Assert.Equal(4, sums.Length);
            Assert.Equal(sums[..2], sums[2..]);
            Assert.StartsWith(line, sums[0]);
        }

        [Theory]
        [InlineData("RH850/K2L(16bit) -t e2 -osc 8 -c", "Check sum")]
        [InlineData("RH850/K2L(16bit) -t e2 -osc 8 -blankcheck", "Blank check")]
        [InlineData("RL78/G23 -port /dev/ttyS0 -write32 100 12345678", "Read memory")]
        public void FunctionsTheDeviceLacks_AreRefused(string args, string function)
        {
            var result = Go("-d " + args);

            Assert.Equal(1, result.Code);
            // The write32 case expects the refusal to name Read memory, not the option given.
            Assert.Contains($"Error: {function} is not supported by the target device", result.Output);
        }
    }
}
