/*
 * These xUnit tests drive a Host built around a named Traveo driver and a simulated device. They
 * run execution flows and region reads, then check three kinds of result: the text the host
 * prints, the bytes left in the device's memory, and the ViperException codes and messages raised
 * on failure. Bytes supplies repeatable payloads and NewHost captures the printed output. Each
 * test builds its own host, so no device state carries over between tests. The last test goes
 * through Program.Main with command-line arguments instead of calling Host directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlgoBase;
using AlgoFoundation;
using AlgoIfnTraveo;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json.Linq;
using TraveoHost;
using ViperExceptions;
using Xunit;

namespace TraveoFlash.Tests
{
    /// <summary>The drivers' flows run by the example's host part on the device stand-in.</summary>
    public class HostTests
    {
        /// <summary>
        /// Byte i is (i * 31 + seed) truncated to 8 bits; for example i = 2 and seed = 1 give 63.
        /// Different seeds give each region its own pattern, so a region written to the wrong place
        /// would not match.
        /// </summary>
        private static byte[] Bytes(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 31 + seed)).ToArray();

        /// <summary>
        /// Output goes to a StringWriter so tests can search the whole log afterwards. A null
        /// siliconId is passed through unchanged to the Host.
        /// </summary>
        private static (Host host, StringWriter output) NewHost(string driver, uint? siliconId = null)
        {
            var output = new StringWriter();
            return (new Host(driver, output, siliconId: siliconId), output);
        }

        [Fact]
        public void HostPrintsIdentityRegionsAndPowerAroundTheFlow()
        {
            var (host, output) = NewHost("AlgoIfnTraveo");
            host.RunFlow(ExecutionFlowType.ChecksumCalc, new Dictionary<int, byte[]> { [0] = new byte[] { 1, 2, 3 } });
            string text = output.ToString();
            Assert.Contains("Part CYT4DNJBHCQ1BZ-GS, package FBGA327, adapters 210156, part names CYT4DNJBHCQ1BZ-GS, DriverId 0x108CA050100", text);
            Assert.Contains("Region 6: Supervisory FLASH - TOC2 at 0x17007C00, 1 rows of 0x200", text);
            Assert.Contains("Validate: True", text);
            Assert.Contains("Power up: Vcc 3.3 V, Vio 3.3 V, MB reset True", text);
            Assert.Contains("Main FLASH: CRC-32 0x55BC801D", text);
            // After the flow, both supplies read zero and the EX pins are low, so power-down runs
            // once the flow ends.
            Assert.Equal((0f, 0f), (host.Device.VccVolts, host.Device.VioVolts));
            Assert.All(new[] { "EX1", "EX2", "EX9", "EX17" }, pin => Assert.False(host.Device.Pins[pin]));
        }

        [Fact]
        public void DeviceInfoHasEachDriversJsonShape()
        {
            // Each driver uses its own property names for the info object, the description and the
            // silicon ID, so the same check is looked up per driver.
            var shapes = new Dictionary<string, (string Info, string Description, string Silicon)>
            {
                ["AlgoIfnTraveo"] = ("info", "CypressDeviceDescription", "UINT32_SILICON_ID"),
                ["AlgoIfnTraveoRenritec"] = ("Data", "DeviceDescription", "SiliconID"),
                ["AlgoIfnTraveoTalvenor"] = ("DeviceInfo", "DeviceDescription", "SiliconId"),
            };
            var expected = new Dictionary<string, (string, string)>
            {
                ["AlgoIfnTraveo"] = ("0xE8182200", "CYT4DNJBHSQ1BZ-GS"),
                ["AlgoIfnTraveoRenritec"] = ("0xEA0A1100", "CYT2BL8CAAQ1AZ-GS"),
                ["AlgoIfnTraveoTalvenor"] = ("0xE91B1200", "CYT3BB8CEBQ0AE-GS"),
            };
            foreach (var (driver, shape) in shapes)
            {
                var (host, _) = NewHost(driver);
                // An empty list of region indices is read before CollectDeviceInfo, so the info is
                // checked without any flow having run.
                host.ReadRegions(Array.Empty<int>());
                var info = JObject.Parse(host.Driver.CollectDeviceInfo())[shape.Info];
                Assert.Equal(expected[driver].Item1, (string)info[shape.Silicon]);
                // StartsWith is used because the description may carry text after the part name.
                Assert.StartsWith(expected[driver].Item2, (string)info[shape.Description]);
            }
        }

        [Fact]
        public void ProgramFlowErasesProgramsAllFlashesAndReadsBack()
        {
            var (host, output) = NewHost("AlgoIfnTraveo");
            // Zeros are written at both addresses first so that an erase becomes visible.
            // 0x10100000 lies inside region 0's payload (0x100100 bytes from 0x10000000), so it is
            // overwritten and checked by the region 0 readback below.
            host.Device.WriteBytes(0x10100000, new byte[16]);
            host.Device.WriteBytes(0x14010000, new byte[16]);
            var data = new Dictionary<int, byte[]> { [0] = Bytes(0x100100, 1), [1] = Bytes(700, 2), [2] = Bytes(600, 3) };

            host.RunFlow(ExecutionFlowType.Program, data);

            // Removing carriage returns makes the "\n"-joined expectations hold whatever line
            // ending the writer uses.
            Assert.Contains("Step PreRegion: Read Silicon ID\n", output.ToString().Replace("\r", ""));
            // This asserts the order: erase first, then pre-operations on regions 0, 1 and 2, then
            // their operations.
            Assert.Contains("Step EraseOperation: Erase Flash\nStep RegionPreOperations [0,1,2]\nStep RegionOperations [0,1,2]\n",
                output.ToString().Replace("\r", ""));
            // 0x14010000 lies beyond region 1's 700 bytes, so it stays at the erased value 0xFF.
            Assert.Equal(Bytes(16, 0).Select(_ => (byte)0xFF), host.Device.ReadBytes(0x14010000, 16));
            Assert.Equal(data[1], host.Device.ReadBytes(0x14000000, 700));
            Assert.Equal(data[2], host.Device.ReadBytes(0x17000800, 600));
            Assert.Equal(0u, BitConverter.ToUInt32(host.Device.ReadBytes(0x4024F400, 4)));

            byte[] main = host.ReadRegions(new[] { 0 })[0];
            // Region 0 reads back in full: 12672 rows of 0x200 bytes, which is 6,488,064 bytes.
            // Only the first 0x100100 bytes are payload; everything after them must still be 0xFF.
            Assert.Equal(12672 * 0x200, main.Length);
            Assert.Equal(data[0], main[..data[0].Length]);
            Assert.All(main[data[0].Length..], b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void BlankCheckPassesOnErasedAndFailsOnProgrammedFlash()
        {
            var (host, _) = NewHost("AlgoIfnTraveo");
            var data = new Dictionary<int, byte[]> { [0] = Bytes(0x400, 4) };
            host.RunFlow(ExecutionFlowType.Program, data);

            host.Driver.JobBceProcessEnum = (JobBceProcessErase)0;
            // The flash was already programmed by the first run, so the blank check fails at the
            // first payload address.
            var e = Assert.Throws<ViperException>(() => host.RunFlow(ExecutionFlowType.Program, data));
            Assert.Equal(ErrorCodes.FlashBlankCheckFail, e.Code);
            Assert.Contains("Address:0x10000000", e.Message);
            // Power is also removed when the flow throws.
            Assert.Equal(0f, host.Device.VccVolts);
        }

        [Fact]
        public void TalvenorVerifyPassesOnProgrammedDataAndFailsOnOther()
        {
            var (host, output) = NewHost("AlgoIfnTraveoTalvenor");
            var data = new Dictionary<int, byte[]> { [0] = Bytes(0x1000, 5), [1] = Bytes(0x100, 6), [2] = Bytes(0x200, 7) };
            host.RunFlow(ExecutionFlowType.ERS, data);
            Assert.Contains("Step Run: Read Silicon ID\nStep Erase: Erase Flash\n" +
                            "Step Programming [0,1,2]\nStep Verify [0,1,2]\n", output.ToString().Replace("\r", ""));
            Assert.Equal(data[1], host.Device.ReadBytes(0x14008000, 0x100));

            // With this setting, a second run over unchanged data still passes.
            host.Driver.JobProcessEnum = (JobProgVerifyProcess)1;
            host.RunFlow(ExecutionFlowType.ERS, data);
            // Flipping bit 6 of byte 0x123 makes region 0 differ from the flash.
            data[0][0x123] ^= 0x40;
            var e = Assert.Throws<ViperException>(() => host.RunFlow(ExecutionFlowType.ERS, data));
            Assert.Equal(ErrorCodes.NVM_READ_PAGE_FAILED, e.Code);
            // Byte 0x123 is at offset 3 of the word at 0x120. Read with BitConverter on a
            // little-endian host, that is the top byte, so 0x40 there shows up as 0x40000000 in
            // the word.
            uint expected = BitConverter.ToUInt32(data[0], 0x120), actual = expected ^ 0x40000000;
            Assert.Contains($"Expected:0x{expected:X8}, Actual:0x{actual:X8}, Address:0x10000120", e.Message);
        }

        [Fact]
        public void RenritecProgramsBankBAtHalfTheSectorsAndRestoresBankA()
        {
            var (host, _) = NewHost("AlgoIfnTraveoRenritec");
            // Region 2 is left out while region 3 is included, so the indices need not be
            // contiguous.
            var data = new Dictionary<int, byte[]> { [0] = Bytes(0x800, 8), [1] = Bytes(0x400, 9), [3] = Bytes(0x200, 10) };
            host.RunFlow(ExecutionFlowType.ProgVerifyErase, data);

            Assert.Equal(data[0], host.Device.ReadBytes(0x10000000, 0x800));
            // Region 0's payload is also found 63 * 0x8000 bytes above its base. Region 1's is
            // likewise found 8 * 0x2000 bytes above 0x103F0000.
            Assert.Equal(data[0], host.Device.ReadBytes(0x10000000 + 63 * 0x8000, 0x800));
            Assert.Equal(data[1], host.Device.ReadBytes(0x103F0000, 0x400));
            Assert.Equal(data[1], host.Device.ReadBytes(0x103F0000 + 8 * 0x2000, 0x400));
            Assert.Equal(data[3], host.Device.ReadBytes(0x17000800, 0x200));
            // After the flow, the first write operation of regions 0 and 1 is back at PosOffset 0.
            Assert.All(host.Driver.MemoryRegions.Take(2).SelectMany(r => r.Operations.Take(1)),
                op => Assert.Equal(0u, ((FlashWriteOperation)op).PosOffset));
            Assert.Equal(data[0], host.ReadRegions(new[] { 0 })[0][..0x800]);
        }

        [Fact]
        public void CommandLineProgramsReadsBackAndFailsOnAnotherChip()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "in.bin"), Bytes(0x300, 11));
            string[] args = { "--driver", "AlgoIfnTraveo", "--flow", "Program", "--region", "2=" + Path.Combine(dir, "in.bin"),
                              "--read", "2=" + Path.Combine(dir, "out.bin"), "--put", "algo_read" };
            // Captured runs the call and returns what it printed. Exit code 0 means success.
            string output = Connected.Captured(() => Assert.Equal(0, Program.Main(args)));
            // Only the first 0x300 bytes are compared, because out.bin may hold more than the
            // input.
            Assert.Equal(Bytes(0x300, 11), File.ReadAllBytes(Path.Combine(dir, "out.bin"))[..0x300]);
            Assert.Contains("Put 'algo_read': ok", output);

            // Adding --silicon-id 0xEA0A to the same arguments changes the exit code to 1, and the
            // printed error names the silicon ID check.
            output = Connected.Captured(() => Assert.Equal(1, Program.Main(args.Concat(new[] { "--silicon-id", "0xEA0A" }).ToArray())));
            Assert.Contains("FAILED: ViperException:", output);
            Assert.Contains("Application level-2 error: ERROR_CHECK_SILICON_ID", output);
        }
    }
}
