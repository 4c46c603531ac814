/*
 * Checks the three driver classes as a host uses them: Init builds each one's memory regions,
 * Validate accepts the result, ConstructOperationQueue yields the operations a flow runs, and Put
 * handles a text command. NewDriver is also the factory CommandTests uses, so both files create
 * and initialise drivers the same way. Regions and Queue flatten driver state into strings, so a
 * whole layout or queue is compared in one assertion. ErrorCodeTests splits layered
 * BriteroPsoc6ErrorCode values with the threshold masks. The assembly attribute runs every test in
 * the assembly one at a time, which the tests that redirect Console.Out rely on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoBase;
using AlgoIfnTraveo;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TraveoFlash.Tests
{
    /// <summary>Init, Validate, queues and Put of the three drivers, as a host uses them.</summary>
    public class DriverTests
    {
        /// <summary>
        /// The initializer sets FpgaApi and DutId before Init runs, so Init sees the device; a
        /// caller may pass a device subclass that injects failures.
        /// </summary>
        internal static T NewDriver<T>(VhdlMB3_V03Api device = null) where T : AlgoIfnTraveo.AlgoIfnTraveo, new()
        {
            var driver = new T { FpgaApi = device ?? new VhdlMB3_V03Api(), DutId = 1 };
            driver.Init();
            return driver;
        }

        /// <summary>
        /// Renders each region as name@offset in hex, then x and the user-page count, joined by
        /// '|'. For example, the work flash of AlgoIfnTraveo reads "Work FLASH@14000000x32768".
        /// </summary>
        private static string Regions(AlgoIfnTraveo.AlgoIfnTraveo driver) =>
            string.Join("|", driver.MemoryRegions.Select(r => $"{r.Name.Trim()}@{r.MemoryMapOffset:X}x{r.NumUserPages}"));

        /// <summary>
        /// Each queued entry prints as its type, then the operation name in parentheses when it has
        /// one, then the enabled regions in brackets when they are set, for example
        /// "RegionOperations[0,1]".
        /// </summary>
        private static string Queue(AlgoIfnTraveo.AlgoIfnTraveo driver, ExecutionFlowType flow, params int[] regions) =>
            string.Join(" ", ((IDriverOperationQueue)driver).ConstructOperationQueue(flow, regions).Select(op =>
                op.Type + (op.Operation != null ? "(" + op.Operation.Name + ")" : "") +
                (op.EnabledRegions != null ? "[" + string.Join(",", op.EnabledRegions) + "]" : "")));

        /// <summary>
        /// The supervisory flash windows shared by AlgoIfnTraveo and AlgoIfnTraveoRenritec;
        /// AlgoIfnTraveoTalvenor ends with a single supervisory region instead.
        /// </summary>
        private const string SFlashWindows = "Supervisory FLASH - User Area@17000800x4|Supervisory FLASH - ND AR@17001A00x1|" +
            "Supervisory FLASH - Public Key@17006400x6|Supervisory FLASH - App Prot@17007600x1|Supervisory FLASH - TOC2@17007C00x1";

        [Fact]
        public void InitBuildsEachDriversRegionsAndValidates()
        {
            var traveo = NewDriver<AlgoIfnTraveo.AlgoIfnTraveo>();
            Assert.Equal("Main FLASH@10000000x12672|Work FLASH@14000000x32768|" + SFlashWindows, Regions(traveo));

            // Renritec splits main flash into large and small sectors, so its region indexes are 0
            // large, 1 small and 2 work flash, which the queue tests rely on.
            var renritec = NewDriver<AlgoIfnTraveoRenritec>();
            Assert.Equal("Main FLASH - Large Sectors@10000000x4032|Main FLASH - Small Sectors@103F0000x128|Work FLASH@14000000x32768|" + SFlashWindows,
                Regions(renritec));

            var talvenor = NewDriver<AlgoIfnTraveoTalvenor>();
            Assert.StartsWith("Main FLASH@10000000x8320|Work FLASH@14008000", Regions(talvenor));
            Assert.EndsWith("|Supervisory FLASH@17000000x64", Regions(talvenor));
            Assert.Equal(new[] { "CYT3BB8CEBQ0AESGS", "CYT3BB8CEBR0AESGS" }, talvenor.PartNames);

            // All three layouts pass Validate with an empty error list.
            foreach (var driver in new AlgoIfnTraveo.AlgoIfnTraveo[] { traveo, renritec, talvenor })
            {
                var errors = new Collection<DriverValidationError>();
                Assert.True(driver.Validate(ref errors));
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void AlgoIfnTraveoQueuesProgramAndChecksumFlows()
        {
            var driver = NewDriver<AlgoIfnTraveo.AlgoIfnTraveo>();
            // A Program flow with regions 0 and 1 erases once before the per-region steps. A
            // checksum flow with no regions keeps only the silicon ID read.
            Assert.Equal("PreRegion(Read Silicon ID) EraseOperation(Erase Flash) RegionPreOperations[0,1] RegionOperations[0,1]",
                Queue(driver, ExecutionFlowType.Program, 0, 1));
            Assert.Equal("PreRegion(Read Silicon ID) RegionChecksumCalculation[0]", Queue(driver, ExecutionFlowType.ChecksumCalc, 0));
            Assert.Equal("PreRegion(Read Silicon ID)", Queue(driver, ExecutionFlowType.ChecksumCalc));

            // Setting JobBceProcessEnum to 0 drops the erase step, and setting JobProcessEnum to 1
            // then drops the region pre-operations as well.
            driver.JobBceProcessEnum = (JobBceProcessErase)0;
            Assert.Equal("PreRegion(Read Silicon ID) RegionPreOperations[0] RegionOperations[0]", Queue(driver, ExecutionFlowType.Program, 0));
            driver.JobProcessEnum = (JobProgVerifyProcess)1;
            Assert.Equal("PreRegion(Read Silicon ID) RegionOperations[0]", Queue(driver, ExecutionFlowType.Program, 0));
        }

        [Fact]
        public void RenritecQueuesBankBOnlyForMainFlashRegions()
        {
            var driver = NewDriver<AlgoIfnTraveoRenritec>();
            // Region 0 is main flash, so it is programmed and verified again after switching to
            // bank B, and the queue ends back on bank A. Region 2, work flash, gets only the bank
            // A passes.
            Assert.Equal("Operation(Read Silicon ID) Erase(Erase Flash) Operation(Set Target: Bank A) Program[0,2] " +
                         "Operation(Set Target: Bank B) Program[0] Operation(Set Target: Bank A) Verify[0,2] " +
                         "Operation(Set Target: Bank B) Verify[0] Operation(Set Target: Bank A)",
                Queue(driver, ExecutionFlowType.ProgVerifyErase, 0, 2));
            Assert.Equal("Operation(Read Silicon ID) Erase(Erase Flash) Operation(Set Target: Bank A) Program[2] " +
                         "Operation(Set Target: Bank A) Verify[2] Operation(Set Target: Bank A)",
                Queue(driver, ExecutionFlowType.ProgVerifyErase, 2));
            // The Secure flow queues only internal data preparation for the given region.
            Assert.Equal("Operation(Read Silicon ID) InternalDataPreparation[1]", Queue(driver, ExecutionFlowType.Secure, 1));

            // With JobProcessEnum 1, only the verify passes remain, still on both banks for region
            // 1, the small-sector main flash.
            driver.JobProcessEnum = (JobProgVerifyProcess)1;
            Assert.Equal("Operation(Read Silicon ID) Operation(Set Target: Bank A) Verify[1] Operation(Set Target: Bank B) Verify[1] " +
                         "Operation(Set Target: Bank A)", Queue(driver, ExecutionFlowType.ProgVerifyErase, 1));
        }

        [Fact]
        public void TalvenorQueuesEraseAndPreparationBySetting()
        {
            var driver = NewDriver<AlgoIfnTraveoTalvenor>();
            // By default ERS erases, programs and verifies. JobBceProcessEnum 3 adds data
            // preparation before programming, and 2 leaves out the erase.
            Assert.Equal("Run(Read Silicon ID) Erase(Erase Flash) Programming[0,2] Verify[0,2]", Queue(driver, ExecutionFlowType.ERS, 0, 2));
            driver.JobBceProcessEnum = (JobBceProcessEraseBlankCheck)3;
            Assert.Equal("Run(Read Silicon ID) Erase(Erase Flash) DataPreparation[0] Programming[0] Verify[0]", Queue(driver, ExecutionFlowType.ERS, 0));
            driver.JobBceProcessEnum = (JobBceProcessEraseBlankCheck)2;
            Assert.Equal("Run(Read Silicon ID) Programming[2] Verify[2]", Queue(driver, ExecutionFlowType.ERS, 2));
            // The EU flow queues the unlock step for the given region, and nothing after the read
            // when no region is given.
            Assert.Equal("Run(Read Silicon ID) EnsureUnlock[1]", Queue(driver, ExecutionFlowType.EU, 1));
            Assert.Equal("Run(Read Silicon ID)", Queue(driver, ExecutionFlowType.EU));
        }

        [Fact]
        public void PutAnswersOnlyAlgoRead()
        {
            foreach (var (driver, flow) in new (AlgoIfnTraveo.AlgoIfnTraveo, ExecutionFlowType)[] { (NewDriver<AlgoIfnTraveo.AlgoIfnTraveo>(), ExecutionFlowType.Program),
                         (NewDriver<AlgoIfnTraveoRenritec>(), ExecutionFlowType.ProgVerifyErase), (NewDriver<AlgoIfnTraveoTalvenor>(), ExecutionFlowType.ERS) })
            {
                // Put matches its command case-sensitively. The upper-case form is unknown and
                // leaves JobProcess at 0, while "algo_read" sets it to 0xFF and cuts the queue
                // down to the silicon ID read alone.
                Assert.Equal("unknown command", driver.Put("ALGO_READ"));
                Assert.Equal(0, driver.SwdIfnTraveoParameters.JobProcess);
                Assert.Equal("ok", driver.Put("algo_read"));
                Assert.Equal(0xFF, driver.SwdIfnTraveoParameters.JobProcess);
                Assert.Matches("^[A-Za-z]+\\(Read Silicon ID\\)$", Queue(driver, flow, 0));
                // Validate sets JobProcess back to 0, so it must run after the queue check above.
                var errors = new Collection<DriverValidationError>();
                driver.Validate(ref errors);
                Assert.Equal(0, driver.SwdIfnTraveoParameters.JobProcess);
            }
        }
    }

    /// <summary>Layered result codes and their split by the threshold masks.</summary>
    public class ErrorCodeTests
    {
        /// <summary>
        /// The masks in L1 to L4 order; ANDing a combined code with one of them recovers that
        /// layer.
        /// </summary>
        private static readonly uint[] Masks = { (uint)BriteroPsoc6ErrorCodesThreshold.L1, (uint)BriteroPsoc6ErrorCodesThreshold.L2,
                                                  (uint)BriteroPsoc6ErrorCodesThreshold.L3, (uint)BriteroPsoc6ErrorCodesThreshold.L4 };

        [Fact]
        public void LayeredCodeSplitsBackIntoItsLayers()
        {
            // Combines a top-level, a level-3 and an SWD code by OR. Masks[0] recovers the
            // top-level code, Masks[1] finds nothing, Masks[2] the level-3 code, and Masks[3] the
            // code GetLevel1ErrorCode gives for 0x2.
            var commands = new AlgoIfnTraveoCommands(null);
            var code = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREHASH | BriteroPsoc6ErrorCode.L3_ERROR_READ_EFUSE_BYTE |
                       commands.GetLevel1ErrorCode(0x2);
            var layers = Masks.Select(m => (BriteroPsoc6ErrorCode)((uint)code & m)).ToArray();
            Assert.Equal(new[] { BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREHASH, BriteroPsoc6ErrorCode.ERROR_OK,
                                 BriteroPsoc6ErrorCode.L3_ERROR_READ_EFUSE_BYTE, BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_FAULT }, layers);

            // ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE lies in the bits of Masks[1], so it is what
            // that mask extracts from this pair.
            code = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_CUSTOMER_DATA_SECTION | BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE;
            Assert.Equal(BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE, (BriteroPsoc6ErrorCode)((uint)code & Masks[1]));
        }

        [Fact]
        public void EveryCodeButOkAndUnprocessedLiesInExactlyOneLayer()
        {
            foreach (var code in Enum.GetValues<BriteroPsoc6ErrorCode>())
            {
                // Every other code must fit wholly inside exactly one mask, so no code spans two
                // layers.
                if (code is BriteroPsoc6ErrorCode.ERROR_OK or BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNPROCESSED) continue;
                Assert.Single(Masks, m => ((uint)code & m) == (uint)code);
            }
        }
    }
}
