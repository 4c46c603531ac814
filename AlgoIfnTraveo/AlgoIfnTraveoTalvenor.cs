/*
 * Describes one flash-programming driver reached through an FPGA API. The constructor fixes device
 * identity, flash geometry and IPC addresses. Init turns these into one shared parameter object,
 * three memory-region operations and a silicon-id check, and ConstructOperationQueue orders the
 * steps a job runs from them. Init must run before the other methods, because they read
 * SwdIfnTraveoParameters, IfnTraveoData and PreRegionOperationsSet2, which Init fills. Put can
 * switch the ERS flow so that it queues only the check, and CollectDeviceInfo reports values
 * cached in IfnTraveoData as JSON.
 */
using AlgoBase;
using AlgoPhy;
using Newtonsoft.Json;
using DataIO.Viper.DriverInterface.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlgoIfnTraveo
{
    public class AlgoIfnTraveoTalvenor : AlgoIfnTraveo, IDriverOperationQueue
    {
        //Begin Driver properties

        public AlgoIfnTraveoTalvenor()
        {
            FamilyFlag = DriverFamilyFlag.ProgFlash | DriverFamilyFlag.EmbFlash; //no Ram Programming. 
            ReleaseStatus = DriverReleaseStatus.Official;
            Name = "Traveo II support";
            DriverFeature = "Main Flash,Work Flash and Supervisory Flash";
            Keywords = "Traveo II";
            AlgoTypeVersion = 2;
            Version = 1;
            AlgoFlavor = 0;
            Manufacturer = ManufacturerList.Infineon;
            DeviceId = 41765;
            MemorySize = "4MByte";
            DeviceMenuName = "CYT3BB8CEBQ0AESGS";
            PartNamesString = "CYT3BB8CEBQ0AESGS,CYT3BB8CEBR0AESGS";  
            DevicePackage = "TEQFP176";
            AdapterListString = "140134";
            SiliconId = 59675;
            FamilyId = 263;
            MainFlashRowCount = 8320;
            MainFlashLargeSectorCount = 126;
            MainFlashSmallSectorCount = 16;
            WorkFlashLargeSectorCount = 80;
            WorkFlashSmallSectorCount = 512;
            DefaultSramScratchAddr = 0x28003000;
            IpcId = 3; 
            // This must follow the four assignments it reads; placed above them, the id would be
            // computed from default values.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            AddressMemBaseIpc = 0x40220000;
            AddressVtBase = 0x402102B0;
            AddressIpcIntrStruct = 0x40221000;
            OffsetIpcStructLockStatus = 0x1C;

            PinResourceFilter = new string[] { "EX1", "EX2", "EX5", "EX6", "EX9",
                                               "EX10", "EX11", "EX12", "EX13", "EX14", "EX17"
                                              };

            // Data is built first because Commands takes it, so both share one data object; the
            // data object also receives this driver instance.
            IfnTraveoData = new AlgoIfnTraveoData(this);
            IfnTraveoCommands = new AlgoIfnTraveoCommands(IfnTraveoData);
            IfnTraveoHelper = new AlgoIfnTraveoHelper();

            JobProcessEnum = JobProgVerifyProcess.ProgMode;
            JobBceProcessEnum = JobBceProcessEraseBlankCheck.Erase;
            JobSecureProcessEnum = JobSecureProcess.SecureMode; 
            AlgoVersioning = new AlgoVersioning("MB_3_V03");
            // Text shown to users; no code in this class reads it, so the ranges it lists do not
            // drive any operation here.
            FootNotes = @"This Algo supports
  Flash:                        Offset in Memory Map 
- Main Flash (FLASH)            0x10000000
- Work Flash (WFLASH)           0x14000000
- Supervisory Flash (SFLASH)    0x17000000

eFuse is currently not supported by this Algo.

Erase will erase FLASH and WFLASH. 
Reading from erased WFLASH will return random data and onwards. 
Read only programmed data from WFLASH.
Writing to SFLASH is done by Rows, writing to a row will erase and write it.

Custom:
MainFlash: 
   Program and Verify is skipped on the following ranges:
    - 0x10038000 - 0x1003800F
    - 0x100C0000 - 0x100C000F
   BlankCheck, Erase and Read operations are performed on the entire Main Flash.
Work Flash:
    - All operations are done only on the following range:
    - 0x14008000 - 0x1400FFFF
SFlash:
   Only the data from the HEX file will be written.
";
        }
        //End Driver properties


 
        [MemoryRegion("Traveo II")]
        public SFlashOperation Sflash { get; set; }

        public override void Init()
        {
            // Turns the strings set in the constructor into lists, so any change to those strings
            // must happen before Init runs.
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);

            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // Create an instance of the FPGA API
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // Hands the IPC addresses, lock-status offset, SRAM scratch address and IPC id from
            // the constructor to the shared data object before any operation below receives that
            // object.
            IfnTraveoData.Init(AddressMemBaseIpc, AddressVtBase, AddressIpcIntrStruct, OffsetIpcStructLockStatus, DefaultSramScratchAddr, IpcId);

            // One parameter object is shared by the region operations, the silicon-id check and
            // erase. MainFlashSize works out to 8320 rows × 512 = 4,259,840 bytes, which equals
            // 126 large sectors × 32768 plus 16 small sectors × 8192.
            SwdIfnTraveoParameters = new SwdIfnTraveoParameters()
            {
                DutId = DutId,
                ApSelectInitVal = 0x0,
                ApCswInitValue = 0x3000040,
                NvicBaseAddress = 0xE000E000,
                DwtBaseAddress = 0xE0001000,
                FlashStartAddress = 0x10000000,
                JobProcess = Convert.ToInt32(JobProcessEnum),
                AlgoSwdDesignTraveo = new AlgoSwdDesignIfnTraveo.AlgoSwdDesignTraveo(FpgaApiMb3V03),
                SiliconId = SiliconId,
                FamilyId = FamilyId,

                // Configuration of MainFlash
                MainFlashStartAddress = 0x10000000,
                MainFlashLargeSectorSize = 32768,
                MainFlashSmallSectorSize = 8192,
                MainFlashRowSize = 512,
                MainFlashSize = MainFlashRowCount * 512,
                MainFlashLargeSectorCount = MainFlashLargeSectorCount,
                MainFlashSmallSectorCount = MainFlashSmallSectorCount,
                MainFlashRowCount = MainFlashRowCount,

                // Configuration of WFLASH
                WorkFlashStartAddress = 0x14008000,
                WorkFlashLargeSectorSize = 2048,
                WorkFlashSmallSectorSize = 128,
                WorkFlashSize = WorkFlashRowCount * 4,
                WorkFlashRowSize = 4,
                WorkFlashLargeSectorCount = WorkFlashLargeSectorCount,
                WorkFlashSmallSectorCount = WorkFlashSmallSectorCount,

                // Configuration of SFlash
                SFlashStartAddress = 0x17000000,
                SFlashSectorSize = 32768,
                SFlashSectorCount = 1,
                SFlashSize = 32768,
                SFlashRowSize = 512,
                SFlashRowCount = 64,

                // Information related to ChipScoped
                AddressFlashCMainFlashSafety = 0x4024F400,
                AddressFlashCWorkFlashSafety = 0x4024F500,
                AddressChipUniqueId = 0x16000600,

                IfnTraveoCommands = IfnTraveoCommands,
            };

            IDictionary<string, string> mflashOptions = new Dictionary<string, string>();
            mflashOptions.Add("MaxDmaTransferSize", "1048576"); // 1MB

            // Built from the main-flash start, row count and row size set above; it gets the same
            // parameter, FPGA and data objects as the other regions.
            Flash = new MainFlashOperation("Main FLASH", SwdIfnTraveoParameters.MainFlashStartAddress, MainFlashRowCount, SwdIfnTraveoParameters.MainFlashRowSize, mflashOptions, FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData);
            // Regions are added in the order main, work, supervisory. enabledRegions in
            // ConstructOperationQueue holds indexes, and its data preparation step names index 0.
            MemoryRegions.Add(Flash);

            // Work flash gets its own options: blank-space optimization off and a DMA cap of 32768
            // bytes, one thirty-second of the main-flash cap.
            IDictionary<string, string> wflashOptions = new Dictionary<string, string>();
            wflashOptions.Add(MemoryRegionV4Features.BlankSpaceOptimizationDisabled, "true");
            wflashOptions.Add("MaxDmaTransferSize", "32768"); // 32 KB

            Wflash = new WorkFlashOperation("Work FLASH", SwdIfnTraveoParameters.WorkFlashStartAddress, WorkFlashRowCount, SwdIfnTraveoParameters.WorkFlashRowSize, wflashOptions, FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData);
            MemoryRegions.Add(Wflash);

            // Geometry is passed as literals: 64 rows × 512 bytes = 32768 bytes, matching
            // SFlashSize and the single 32768-byte sector in the parameters.
            Sflash = new SFlashOperation("Supervisory FLASH", SwdIfnTraveoParameters.SFlashStartAddress, 64, 512, wflashOptions, FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData);

            MemoryRegions.Add(Sflash);

            // Power up
            PowerUp = new AlgoIfnTraveoPowerUp(FpgaApiMb3V03);
            PowerDown = new AlgoIfnTraveoPowerDown(FpgaApiMb3V03);

            // ConstructOperationQueue reads PreRegionOperationsSet2[0], so this check must stay
            // the first entry; every ERS and EU queue starts by running it.
            PreRegionOperationsSet2.Add(new AlgoIfnTraveoInitCheckSiliconId(FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData, IfnTraveoCommands, true));

            // Erase
            EraseOperation = new AlgoIfnTraveoEraseFlash(FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData, IfnTraveoCommands);
        }

        /// <summary>
        /// Builds the JSON from whatever IfnTraveoData holds when called. Index is always 0, and
        /// RawData is null, which Json.NET writes as "RawData":null by default. Byte arrays go
        /// through ConvertByteToString with true, and the silicon id is written as uppercase hex
        /// without padding, so 59675 would appear as "0xE91B".
        /// </summary>
        public override string CollectDeviceInfo()
        {
            int index = 0;
            byte[] chipUniqueId = IfnTraveoData.chipUniqueID;
            string deviceDescription = IfnTraveoData.BriteroPsoc6DeviceDescription;
            string deviceId = IfnTraveoData.BriteroPsoc6DeviceID;
            uint siliconId = IfnTraveoData.chipSiliconID;
            byte[] siliconIdHiLo = IfnTraveoData.chipSiliconIDHiLo;
            byte[] revisionMajor = IfnTraveoData.chipRevisionMajor;
            byte[] revisionMinor = IfnTraveoData.chipRevisionMinor;
            byte[] familyId = IfnTraveoData.chipFamilyID;

            var deviceInfo = new
            {
                Index = index,
                ChipUniqueId = IfnTraveoData.ConvertByteToString(chipUniqueId, true),
                DeviceDescription = deviceDescription,
                DeviceId = deviceId,
                SiliconId = "0x" + siliconId.ToString("X"),
                SiliconIdHiLo = IfnTraveoData.ConvertByteToString(siliconIdHiLo, true),
                RevisionMajor = IfnTraveoData.ConvertByteToString(revisionMajor, true),
                RevisionMinor = IfnTraveoData.ConvertByteToString(revisionMinor, true),
                FamilyId = IfnTraveoData.ConvertByteToString(familyId, true)
            };

            byte[] rawData = null;
            var info = new
            {
                Version = 1,
                DeviceInfo = deviceInfo,
                RawData = rawData
            };

            string result = JsonConvert.SerializeObject(info);
            return result;
        }

        /// <summary>
        /// Only the exact, case-sensitive string algo_read is recognised; any other command changes
        /// nothing and returns "unknown command".
        /// </summary>
        public override string Put(string cmd)
        {
            Logger.Info("Dut {0}: BasicAlgo --> Put(string cmd) is called with: '{1}'", DutId, cmd);

            string result = "unknown command";


            if (cmd == "algo_read")
            {
                // With 0xFF, neither the ProgMode branch nor the VerifyMode branch matches in the
                // ERS flow, so that queue holds only the silicon-id check run.
                SwdIfnTraveoParameters.JobProcess = 0xFF;
                result = "ok";
            }


            return result;

        }

        /// <summary>
        /// Construct an pre-ordered queue of driver operations under the current job process configuration.
        /// </summary>
        /// <param name="type">Execution flow type, <see cref="ExecutionFlowType"/></param>
        /// <param name="enabledRegions"></param>
        /// <returns>A queue of driver operations</returns>
        public new Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            // A flow type other than ERS or EU returns this queue empty.
            Queue<DriverOperation> queue = new Queue<DriverOperation>();

            // 0xFF, set by Put("algo_read") until the next Validate, takes the place of JobProcessEnum.
            int jobProcess = SwdIfnTraveoParameters.JobProcess == 0xFF ? 0xFF : Convert.ToInt32(JobProcessEnum);
            // A value of 1 or 3 enqueues erase and a value of 2 or 3 enqueues data preparation, so
            // 3 yields erase followed by data preparation; any other value yields neither.
            int jobBceProcess = Convert.ToInt32(JobBceProcessEnum);

            if (type == ExecutionFlowType.ERS)
            {
                queue.Enqueue(new DriverOperation(DriverOperationType.Run, PreRegionOperationsSet2[0]));

                // Programming then verify are queued for the enabled regions even when
                // enabledRegions is null, which is passed through unchanged.
                if (jobProcess == 0) // ProgMode
                {
                    if (jobBceProcess == 1 || jobBceProcess == 3)
                        queue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation));

                    if (jobBceProcess == 2 || jobBceProcess == 3)
                        if (enabledRegions != null && enabledRegions.Contains(0))
                            queue.Enqueue(new DriverOperation(DriverOperationType.DataPreparation, null, new int[] { 0 }));

                    queue.Enqueue(new DriverOperation(DriverOperationType.Programming, null, enabledRegions));
                    queue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
                else if (jobProcess == 1) // VerifyMode
                {
                    // Verify mode skips erase, data preparation and programming, and checks the
                    // enabled regions only.
                    queue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                }
            }
            else if (type == ExecutionFlowType.EU)
            {
                queue.Enqueue(new DriverOperation(DriverOperationType.Run, PreRegionOperationsSet2[0]));

                // EnsureUnlock is skipped for a null or empty region list, leaving just the check
                // run in the queue.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.EnsureUnlock, null, enabledRegions));
                }
            }
            return queue;
        }
    }
}
