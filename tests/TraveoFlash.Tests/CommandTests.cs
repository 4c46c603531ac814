/*
 * Exercises the AlgoIfnTraveoCommands calls and the MB client of AlgoIfnTraveo against a
 * VhdlMB3_V03Api device, whose memory, fuses and mailbox registers the tests seed directly and
 * read back. Connected creates the driver through DriverTests.NewDriver and runs power-up and the
 * first pre-region operation, so every test starts with a connected chip whose identity is already
 * in Data. Most tests then call one command, check the BriteroPsoc6ErrorCode it returns and
 * compare the device state it left behind. FaultyDevice and ParityDevice override MBWriteMemory or
 * MBReadMemory to inject register, SROM-call and parity failures, and leave the rest of the device
 * behaviour as it is.
 */
using System;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AlgoFoundation;
using AlgoIfnTraveo;
using AlgoPhy;
using AlgoSwdDesignIfnTraveo;
using ViperExceptions;
using Xunit;

namespace TraveoFlash.Tests
{
    /// <summary>A connected AlgoIfnTraveo driver on the device stand-in, as the first step of every flow leaves it.</summary>
    public class Connected
    {
        /// <summary>
        /// Device is kept so tests can seed and inspect memory and fuses behind the driver's back;
        /// Driver owns the parameter, data and command objects that the properties below forward
        /// to.
        /// </summary>
        public readonly VhdlMB3_V03Api Device;
        public readonly AlgoIfnTraveo.AlgoIfnTraveo Driver;
        public SwdIfnTraveoParameters P => Driver.SwdIfnTraveoParameters;
        public AlgoIfnTraveoData Data => Driver.IfnTraveoData;
        public AlgoIfnTraveoCommands Commands => Driver.IfnTraveoCommands;
        /// <summary>
        /// Created without arguments, so it shares nothing with Driver; it is passed to the
        /// commands that take a helper.
        /// </summary>
        public readonly AlgoIfnTraveoHelper Helper = new AlgoIfnTraveoHelper();

        /// <summary>
        /// Passing a device subclass lets a test inject failures, and null gives a plain device.
        /// PowerUp must run before the pre-region operation, and that operation throws
        /// ViperException when the chip does not answer as expected, which
        /// SiliconIdCheckReadsIdentityAndRejectsAnotherChip relies on.
        /// </summary>
        public Connected(VhdlMB3_V03Api device = null)
        {
            Device = device ?? new VhdlMB3_V03Api();
            Driver = DriverTests.NewDriver<AlgoIfnTraveo.AlgoIfnTraveo>(Device);
            Driver.PowerUp.Run();
            Driver.PreRegionOperationsSet2[0].Run();
        }

        /// <summary>
        /// Encodes the JSON as unpadded base64url, the form the entrance-exam payloads take here.
        /// Example: "{}" is bytes 7B 7D, standard base64 "e30=", which is trimmed to "e30"; any '+'
        /// or '/' becomes '-' or '_'.
        /// </summary>
        public static string Base64Url(string json) =>
            Convert.ToBase64String(Encoding.ASCII.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Returns everything written to Console.Out while the action ran. The finally restores the
        /// previous writer even when the action throws, so later tests log normally; because
        /// Console.Out is process-wide, this relies on the assembly attribute that runs tests one
        /// at a time.
        /// </summary>
        public static string Captured(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); } finally { Console.SetOut(original); }
            return writer.ToString();
        }
    }

    /// <summary>AlgoIfnTraveoCommands and the MB client on the device stand-in.</summary>
    public class CommandTests
    {
        [Fact]
        public void SiliconIdCheckReadsIdentityAndRejectsAnotherChip()
        {
            // Construction alone has read the identity: silicon ID, family, silicon ID bytes,
            // revision and unique ID are all in Data without any further call.
            var c = new Connected();
            Assert.Equal(0xE8182200u, c.Data.chipSiliconID);
            Assert.Equal(new byte[] { 0x01, 0x06 }, c.Data.chipFamilyID);
            Assert.Equal(new byte[] { 0xE8, 0x18 }, c.Data.chipSiliconIDHiLo);
            Assert.Equal(2, c.Data.chipRevisionMajor[0]);
            Assert.Equal(c.Device.UniqueId, c.Data.chipUniqueID);
            Assert.StartsWith("CYT4DNJBHSQ1BZ-GS", c.Data.BriteroPsoc6DeviceDescription);

            // A device reporting a different silicon ID makes the connect step throw, and the
            // message carries all four result layers with only level 2 set, to the silicon-ID
            // check.
            var other = new VhdlMB3_V03Api { SiliconId = 0xEA0A };
            var e = Assert.Throws<ViperException>(() => new Connected(other));
            Assert.Equal(ErrorCodes.InitConSwdFail, e.Code);
            Assert.Contains("Application level-1 error: ERROR_OK, Application level-2 error: ERROR_CHECK_SILICON_ID, " +
                            "Application level-3 error: ERROR_OK, Application level-4 error: ERROR_OK", e.Message);
        }

        [Fact]
        public void EFuseReadCheckProgramAndVerify()
        {
            // Fuse 70 lies in the customer data section, which the read returns from fuse 64
            // onward, so it appears at index 70 - 64 = 6.
            var c = new Connected();
            c.Device.Fuses[70] = 0x5A;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ReadFuseByte(c.P, c.Data, 70, out byte fuse, out _));
            Assert.Equal(0x5A, fuse);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ReadFuseCustomerDataSection(c.P, c.Data, out byte[] customer, out _));
            Assert.Equal(0x5A, customer[70 - 64]);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.CheckeFuseIsEmpty(c.P, c.Data, out _));
            // A single nonzero byte at fuse 40 is enough to make the empty check fail, with the
            // dead access-restrict code.
            c.Device.Fuses[40] = 0x80;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_EFUSE_DEAD_ACCESS_RESTRICT_ISNOT_EMPTY, c.Commands.CheckeFuseIsEmpty(c.P, c.Data, out _));

            // A fresh connection is needed because fuse 40 is now set. Programming puts the hash
            // in fuses 20..35 and the zero count 0x3C in fuse 38, and copies hex-file bytes 39,
            // 42, 43 and 127; fuses 40 and 41 read 0 afterwards.
            c = new Connected();
            c.Data.secureHash = Enumerable.Range(1, 16).Select(i => (byte)(i * 7)).ToArray();
            c.Data.hashZeros = 0x3C;
            c.Data.eFuseSectionFromHexFileInBytes[39] = 0x11;
            c.Data.eFuseSectionFromHexFileInBytes[42] = 0x22;
            c.Data.eFuseSectionFromHexFileInBytes[43] = 0x09;
            c.Data.eFuseSectionFromHexFileInBytes[127] = 0xC3;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ProgramEFuseSecurityData(c.P, c.Data, out _));
            Assert.Equal(c.Data.secureHash, c.Device.Fuses.Skip(20).Take(16));
            Assert.Equal(new byte[] { 0x3C, 0x11, 0x00, 0x00, 0x22, 0x09 }, c.Device.Fuses.Skip(38).Take(6));
            Assert.Equal(0xC3, c.Device.Fuses[127]);
            // Verification passes right after programming, and the written hash fuses now make the
            // empty check fail with the secure-hash code.
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ReadVerifyEfuses(c.P, c.Data, c.Helper, out _));
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_ISNOT_EMPTY, c.Commands.CheckeFuseIsEmpty(c.P, c.Data, out _));
            // Index 100 lies in the customer area (64 and up) and was not programmed, so a file
            // byte there that differs from the fuse fails verification with the customer-data
            // code.
            c.Data.eFuseSectionFromHexFileInBytes[100] = 1;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_CUSTOMER_DATA, c.Commands.ReadVerifyEfuses(c.P, c.Data, c.Helper, out _));

            // Bits are stored one per byte, least significant first: 0x05 = 00000101 gives
            // 1,0,1,0,0,0,0,0 for its eight bits, and converting three bytes' worth back returns
            // the original bytes.
            byte[] bytes = { 0x05, 0xA0, 0xFF };
            c.Commands.FuseBytesToBits(bytes, bytes.Length, out byte[] bits);
            Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0 }, bits.Take(8));
            c.Commands.FuseBitsToBytes(bits, bytes.Length, out byte[] back);
            Assert.Equal(bytes, back);
        }

        [Fact]
        public void EntranceExamSetsScratchComparesReadsAndSendsHashes()
        {
            var c = new Connected();
            // The payload sets the SRAM scratch window, the IPC structure address, one masked
            // register read and one region hash. Values are parsed as hex, so
            // parameter_region_size "800" becomes 0x800.
            string exam = Connected.Base64Url("{\"type\":\"ENTRANCE_EXAM\",\"parameter_region\":\"0x28002000\",\"parameter_region_size\":\"800\"," +
                                              "\"ipc_address\":\"0x40220060\",\"ahb_reads\":[{\"address\":\"0x40001000\",\"mask\":\"0xFF00\",\"value\":\"0x5600\"}]," +
                                              "\"region_hashes\":[{\"address\":\"0x17000000\",\"size\":\"0x200\",\"hash_id\":\"1\",\"value\":\"2\"}]}");
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.GetPartialContentsOfEntranceExam(c.P, c.Data, c.Helper, exam));
            Assert.Equal(0x28002000u, c.Data.BriteroPsoc6EntranceExamSramScratchAddress);
            Assert.Equal(0x800u, c.Data.BriteroPsoc6EntranceExamSramScratchAddressSize);
            Assert.Equal(0x40220060u, c.Data.BriteroPsoc6IpcStructureAddress);

            // Worked case: 0x12345678 & 0xFF00 = 0x5600 matches the expected value, so the exam
            // passes and only the top four bits of the status are checked. After the second write,
            // 0x12340078 & 0xFF00 = 0x0000 does not match, which gives ERROR_VERIFYING_AHBREADS.
            c.Commands.WriteIO(c.P, 0x40001000, 0x12345678);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ProcessEntranceExam(c.P, c.Data, c.Helper, exam, out uint status));
            Assert.Equal(0xA0000000u, status & 0xF0000000u);
            c.Commands.WriteIO(c.P, 0x40001000, 0x12340078);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_VERIFYING_AHBREADS, c.Commands.ProcessEntranceExam(c.P, c.Data, c.Helper, exam, out _));

            (string json, BriteroPsoc6ErrorCode code, bool partial)[] missing =
            {
                ("{}", BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT, true),
                ("{\"type\":\"OTHER\"}", BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT, true),
                ("{\"type\":\"ENTRANCE_EXAM\"}", BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_ABSENT, true),
                ("{\"type\":\"ENTRANCE_EXAM\",\"parameter_region\":\"1\"}", BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_SIZE_ABSENT, true),
                ("{\"type\":\"ENTRANCE_EXAM\",\"ahb_reads\":[{\"mask\":\"1\",\"value\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_AHBREADS_ADDRESS_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"ahb_reads\":[{\"address\":\"1\",\"value\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_AHBREADS_MASK_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"ahb_reads\":[{\"address\":\"1\",\"mask\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_AHBREADS_VALUE_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"region_hashes\":[{\"size\":\"1\",\"hash_id\":\"1\",\"value\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_REGIONHASH_ADDRESS_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"region_hashes\":[{\"address\":\"1\",\"hash_id\":\"1\",\"value\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_REGIONHASH_SIZE_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"region_hashes\":[{\"address\":\"1\",\"size\":\"1\",\"value\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_REGIONHASH_HASHID_NULL, false),
                ("{\"type\":\"ENTRANCE_EXAM\",\"region_hashes\":[{\"address\":\"1\",\"size\":\"1\",\"hash_id\":\"1\"}]}", BriteroPsoc6ErrorCode.ERROR_REGIONHASH_VALUE_NULL, false),
            };
            // Each payload lacks one field. Entries marked partial test the header fields through
            // GetPartialContentsOfEntranceExam; the others test fields inside ahb_reads or
            // region_hashes entries through ProcessEntranceExam.
            foreach (var (json, code, partial) in missing)
            {
                string payload = Connected.Base64Url(json);
                Assert.Equal(code, partial ? c.Commands.GetPartialContentsOfEntranceExam(c.P, c.Data, c.Helper, payload)
                                           : c.Commands.ProcessEntranceExam(c.P, c.Data, c.Helper, payload, out _));
            }
        }

        [Fact]
        public void FlashRegionHashesAreReadBackFromScratch()
        {
            var c = new Connected();
            // Writes 0x400 bytes of i*13 mod 256 at 0x17000000. sflash snapshots the whole
            // 0x8000-byte area that the generated hash is expected to cover.
            byte[] content = Enumerable.Range(0, 0x400).Select(i => (byte)(i * 13)).ToArray();
            c.Device.WriteBytes(0x17000000, content);
            byte[] sflash = c.Device.ReadBytes(0x17000000, 0x8000);

            // The secure hash is the first 16 bytes of SHA-256 over all 0x8000 bytes. hashZeros
            // counts the zero bits in those 16 bytes, which is 128 minus their set bits.
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.GenerateHashOfFlashRegion(c.P, c.Data, out _));
            byte[] expected = SHA256.HashData(sflash)[..16];
            Assert.Equal(expected, c.Data.secureHash);
            Assert.Equal(expected.Sum(b => 8 - System.Numerics.BitOperations.PopCount(b)), c.Data.hashZeros);

            // SendRegionHash over just 0x400 bytes from 0x17000000 returns the full 32-byte
            // SHA-256 of exactly the written content.
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.SendRegionHash(c.P, c.Data, 0x17000000, 0x31000200, 0x400, out byte[] hash, out _));
            Assert.Equal(SHA256.HashData(content), hash);
        }

        [Fact]
        public void SromRowIsProgrammedComparedReadAndErased()
        {
            var c = new Connected();
            // A 1024-byte row of i XOR 0x5A. The call must report status 0xA0000000, with nothing
            // in the low bits.
            byte[] row = Enumerable.Range(0, 1024).Select(i => (byte)(i ^ 0x5A)).ToArray();
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ProgramFlash(c.P, c.Data, 0x10000200, 1, row, 0x06000100, out uint result));
            Assert.Equal(0xA0000000u, result);

            // Reading 512 bytes at 0x10000200 returns the second half of the row, row[512..].
            // VerifyFlash compares a buffer against flash there, so flipping byte 300 yields
            // ERROR_VERIFY_FLASH.
            byte[] read = new byte[512];
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ReadFlash(c.P, 0x10000200, 0, read));
            Assert.Equal(row[512..], read);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.VerifyFlash(c.P, 0x10000200, read));
            read[300] ^= 0xFF;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH, c.Commands.VerifyFlash(c.P, 0x10000200, read));

            // After the sector erase, the same 512 bytes read back as 0xFF.
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.EraseFlashBySector(c.P, c.Data, 0x8000, 0x200, 0x40, out _));
            c.Commands.ReadFlash(c.P, 0x10000200, 0, read);
            Assert.All(read, b => Assert.Equal(0xFF, b));
        }

        /// <summary>A register that keeps one value whatever is written, or an SROM call in SRAM that fails; the rest is the stand-in.</summary>
        private class FaultyDevice : VhdlMB3_V03Api
        {
            /// <summary>
            /// StuckRegister starts at uint.MaxValue, so it matches only a write-IO whose parameter
            /// A is 0xFFFFFFFF. FailingSromCall is compared with the first word at the SRAM scratch
            /// address.
            /// </summary>
            public uint StuckRegister = uint.MaxValue, StuckValue, FailingSromCall;

            /// <summary>
            /// Both failures are set up before the command word reaches the base device. For a
            /// write-IO command whose parameter A is StuckRegister, parameter B is replaced by
            /// StuckValue, so the register ends up holding StuckValue whatever the driver asked
            /// for. For an SROM call whose first scratch word equals FailingSromCall, that word is
            /// overwritten with 0xFF000000 before the call runs.
            /// </summary>
            public override void MBWriteMemory(uint value, uint address)
            {
                if (address == AlgoSwdDesignTraveo.MbRegister.MB_COMMAND_WORD && value == AlgoSwdDesignTraveo.MbCommands.SWD_WRITE_IO_BRITERO_PSOC6 &&
                    MBReadMemory(AlgoSwdDesignTraveo.MbRegister.MB_PARAM_A) == StuckRegister)
                    base.MBWriteMemory(StuckValue, AlgoSwdDesignTraveo.MbRegister.MB_PARAM_B);
                uint scratch = MBReadMemory(AlgoSwdDesignTraveo.MbRegister.MB_SRAM_SCRATCH_ADDR);
                if (address == AlgoSwdDesignTraveo.MbRegister.MB_COMMAND_WORD && value == AlgoSwdDesignTraveo.MbCommands.SWD_CALL_SROM_API &&
                    BitConverter.ToUInt32(ReadBytes(scratch, 4)) == FailingSromCall)
                    WriteBytes(scratch, BitConverter.GetBytes(0xFF000000u));
                base.MBWriteMemory(value, address);
            }
        }

        [Fact]
        public void EraseFailsWhenWriteEnableDoesNotHoldOrASectorEraseFails()
        {
            // With the safety register held at 0, EnableWrite reports an error; held at 1,
            // DisableWrite does.
            var device = new FaultyDevice();
            var c = new Connected(device);
            device.StuckRegister = c.P.AddressFlashCMainFlashSafety;
            Assert.NotEqual(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.EnableWrite(c.P));
            device.StuckValue = 1;
            Assert.NotEqual(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.DisableWrite(c.P));

            // The register failure is switched off and one SROM call is made to fail. The erase
            // operation turns the failed sector erase into a ViperException with the erase-all
            // code, while EraseWorkFlashBySector returns the same level-2 code directly.
            device.StuckRegister = uint.MaxValue;
            device.FailingSromCall = 0x14000100;
            var e = Assert.Throws<ViperException>(() => c.Driver.EraseOperation.Run());
            Assert.Equal(ErrorCodes.NVM_ERASE_ALL_FAILED, e.Code);
            Assert.Contains("Application level-2 error: ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE", e.Message);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE, c.Commands.EraseWorkFlashBySector(c.P, c.Data, out _));
        }

        [Fact]
        public void ProtectionStageIsTheDevicesValue()
        {
            // The stage is read from the register written at 0x402C082B, so writing NORMAL there
            // reads back as NORMAL.
            var c = new Connected();
            c.Commands.WriteIO(c.P, 0x402C082B, (uint)BriteroPsoc6ProtectionState.NORMAL);
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.ReadProtectionStage(c.P, out uint state));
            Assert.Equal((uint)BriteroPsoc6ProtectionState.NORMAL, state);
        }

        /// <summary>Answers a parity status to the first commands of one kind; the rest of the device is the stand-in.</summary>
        private class ParityDevice : VhdlMB3_V03Api
        {
            /// <summary>
            /// FailCommand selects which command word fails. Failures is how many of its next sends
            /// fail, and Attempts counts every send of it.
            /// </summary>
            public uint FailCommand;
            public int Failures, Attempts;
            private bool _parity;

            /// <summary>
            /// Records the command only after the base device has run it. Failures-- &gt; 0 tests
            /// before decrementing: with Failures 2, the first two sends set the parity flag, the
            /// third clears it, and Failures ends at -1.
            /// </summary>
            public override void MBWriteMemory(uint value, uint address)
            {
                base.MBWriteMemory(value, address);
                if (address != AlgoSwdDesignTraveo.MbRegister.MB_COMMAND_WORD || value != FailCommand) return;
                Attempts++;
                _parity = Failures-- > 0;
            }

            /// <summary>
            /// While the flag is set, every read of the status word answers 0x5 whatever the
            /// command left there. The flag stays set until the next send of FailCommand.
            /// </summary>
            public override uint MBReadMemory(uint address, bool debug = false) =>
                _parity && address == AlgoSwdDesignTraveo.MbRegister.MB_STATUS_WORD ? 0x5 : base.MBReadMemory(address, debug);
        }

        [Fact]
        public void LinkLayerRetriesParityThreeTimesAndMapsCodes()
        {
            var device = new ParityDevice();
            var c = new Connected(device);
            // 0xCAFE is stored first, so the value returned by a read that succeeds after retries
            // can be checked.
            c.Commands.WriteIO(c.P, 0x40001000, 0xCAFE);

            // Two parity failures are followed by a success: ReadIO returns 0 and the data after
            // the third send, so the driver retries.
            device.FailCommand = AlgoSwdDesignTraveo.MbCommands.SWD_READ_IO_BRITERO_PSOC6;
            device.Failures = 2;
            device.Attempts = 0;
            Assert.Equal(0u, c.Commands.ReadIO(c.P, 0x40001000, out uint data));
            Assert.Equal((0xCAFEu, 3), (data, device.Attempts));

            // Five pending failures use up the retries after three sends, and the parity code is
            // returned. Failures is then 2, so it is reset to 1 to get one failure followed by a
            // success on the retry.
            device.FailCommand = AlgoSwdDesignTraveo.MbCommands.SWD_CALL_SROM_API;
            device.Failures = 5;
            device.Attempts = 0;
            Assert.Equal(BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT, c.Commands.CallSromApi(c.P, 0x101, 0x28001000, false, out _));
            Assert.Equal(3, device.Attempts);
            device.Failures = 1;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_OK, c.Commands.CallSromApi(c.P, 0x101, 0x28001000, false, out uint silicon));
            Assert.Equal(0xA000E818u, silicon);

            Assert.Equal(BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_WAIT, c.Commands.GetLevel1ErrorCode(0x1));
            Assert.Equal(BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNEXPECTED_ID, c.Commands.GetLevel1ErrorCode(0xE));
            Assert.Equal(BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNPROCESSED, c.Commands.GetLevel1ErrorCode(0xE000));
            Assert.Equal(BriteroPsoc6ErrorCode.L1_ERROR_UNKNOWN, c.Commands.GetLevel1ErrorCode(0x0));
        }

        [Fact]
        public void MbClientReadsWritesSwdCrcAndLogs()
        {
            var c = new Connected();
            var mb = c.P.AlgoSwdDesignTraveo;
            // A fresh MB client reports 256 zero bytes as its byte code.
            Assert.Equal(new byte[256], mb.GetByteCode());

            // A value written with SWD_Write32 comes back unchanged from SWD_Read32 with the
            // selectors used here; both return 0 on success.
            Assert.Equal(0u, mb.SWD_Write32(0xA3, 0x23000052));
            Assert.Equal(0u, mb.SWD_Read32(0x87, out uint csw));
            Assert.Equal(0x23000052u, csw);

            // Only 8 of the 16 bytes are seeded. The FPGA CRC is compared with System.IO.Hashing's
            // CRC-32 over whatever the 16-byte block read returned, including the unseeded bytes.
            c.Device.WriteBytes(0x10000000, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            byte[] data = new byte[16];
            Assert.Equal(0u, mb.SWD_ReadBlockBriteroPsoc6Dma(0x10000000, 16, data));
            Assert.Equal(Crc32.HashToUInt32(data), mb.GetCrc32ValueFromFpga());

            // Both newline-separated lines of the buffer appear in the console output.
            string log = Connected.Captured(() => mb.WriteBufferToLogFile(Encoding.ASCII.GetBytes("first line\nsecond line\n")));
            Assert.Contains("first line", log);
            Assert.Contains("second line", log);
        }

        [Fact]
        public void HelpersCompareRotateSplitDecodeAndConvert()
        {
            var h = new AlgoIfnTraveoHelper();
            // a and b differ at index 0 and in length but share 2,3,4 from index 1, which the
            // extra arguments select in the one true case.
            byte[] a = { 1, 2, 3, 4 }, b = { 9, 2, 3, 4, 5 };
            Assert.False(h.CompareArrays(a, b));
            Assert.True(h.CompareArrays(a, new byte[] { 1, 2, 3, 4 }));
            Assert.False(h.CompareArrays(a, b, 2));
            Assert.True(h.CompareArrays(a, b, 1, 1, 3));
            Assert.False(h.CompareArrays(a, b, 1, 1, 4));
            Assert.False(h.CompareArrays(a, b, 4, 0, 1));
            // Rotations carry the bit shifted out to the other end: 0x80000001 rotated left by 1
            // is 0x00000003, and rotated right by 1 is 0xC0000000.
            Assert.Equal(0x00000003u, h.RotateLeft(0x80000001, 1));
            Assert.Equal(0xC0000000u, h.RotateRight(0x80000001, 1));
            // Two adjacent separators give an empty piece between them.
            Assert.Equal(new[] { new byte[] { 1 }, new byte[0], new byte[] { 2 } }, h.SplitByteArray(0, new byte[] { 1, 0, 0, 2 }));
            // '-' and '_' stand for 62 and 63, so "-_8" decodes to 0xFB 0xFF. A 5-character input,
            // one more than a multiple of four, throws a plain Exception.
            Assert.Equal(new byte[] { 0xFB, 0xFF }, h.base64urldecode("-_8"));
            Assert.Throws<Exception>(() => h.base64urldecode("abcde"));
            // The int property 7 comes back as a long under its property name.
            Assert.Equal(7L, h.ToDictionary<long>(new { Size = 7 })["Size"]);
            h.StartTimer();
            h.StopTimer();
            Assert.True(h.GetElapsedTime() >= 0);

            // ConvertByteToString puts a space before each uppercase hex byte by default and none
            // when passed false, and returns null for null.
            var data = new AlgoIfnTraveoData(null);
            Assert.Equal(" 1A 02", data.ConvertByteToString(new byte[] { 0x1A, 0x02 }));
            Assert.Equal("1A02", data.ConvertByteToString(new byte[] { 0x1A, 0x02 }, false));
            Assert.Null(data.ConvertByteToString(null));
            // The 130 characters are split after 128, and the remaining two appear after ": " on
            // the next line.
            string log = Connected.Captured(() => data.WriteStringToLogFile("head", new string('x', 130)));
            Assert.Contains(new string('x', 128) + Environment.NewLine, log);
            Assert.Contains(": xx" + Environment.NewLine, log);
            // The prefix is followed by the bytes as space-separated uppercase hex.
            log = Connected.Captured(() => data.WriteBufferToLogFile("bytes: ", new byte[] { 0xAB, 0x01 }));
            Assert.Contains("bytes: AB 01", log);
        }
    }
}
