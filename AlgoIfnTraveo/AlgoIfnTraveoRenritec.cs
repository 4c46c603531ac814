/*
 * Configures a driver for one Traveo II part. The constructor fixes identity, flash geometry and
 * IPC addresses. Init turns them into an SWD parameter set, memory regions and the power, check,
 * bank-select and erase operations. ConstructOperationQueue then orders those pieces into a run.
 * Main flash is split into a large-sector and a small-sector region, and program or verify on
 * those two is repeated after selecting bank B, then bank A is restored. Put("algo_read") sets
 * JobProcess to 0xFF until Validate overwrites it from JobProcessEnum.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoBase;
using AlgoPhy;
using AlgoSwdDesignIfnTraveo;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoIfnTraveo;

public class AlgoIfnTraveoRenritec : AlgoIfnTraveo, IDriverOperationQueue
{
    #region ctor

    /// <summary>
    /// Init reads the values set here, including IfnTraveoData and the flash counts, so it must run
    /// after construction.
    /// </summary>
    public AlgoIfnTraveoRenritec()
    {
        this.FamilyFlag = DriverFamilyFlag.Psoc6;
        this.ReleaseStatus = DriverReleaseStatus.Release;
        this.Name = "Traveo II support";

        this.DriverFeature = "Main Flash,Work Flash and Supervisory Flash - Dual Boot Region";
        this.Keywords = "Traveo II - Renritec Special";

        this.AlgoTypeVersion = 2;
        this.Version = 2;
        this.AlgoFlavor = 101;

        this.Manufacturer = ManufacturerList.Infineon;
        this.DeviceId = 0xB3CB;

        this.MemorySize = "4MByte";
        this.DeviceMenuName = "CYT2BL8CAAQ1AZSGS";
        this.PartNamesString = "CYT2BL8CAAQ1AZSGS";
        this.DevicePackage = "LQFP176";

        this.AdapterListString = "140132";
            
        this.SiliconId = 0xEA0A;
        this.FamilyId = 0x108;
        // 0x208 * (2048 / 128) = 520 * 16 = 8320 rows; Init pairs this with 0x200-byte rows,
        // giving MainFlashSize 8320 * 512 = 4,259,840 bytes.
        this.MainFlashRowCount = 0x208 * (2048 / 128);
        this.MainFlashLargeSectorCount = 0x7E;
        this.MainFlashSmallSectorCount = 16;
        // 0x8 * 4096 = 32768 rows; Init uses 4-byte rows, so WorkFlashSize is 131,072 bytes.
        this.WorkFlashRowCount = 0x8 * 4096;
        this.WorkFlashLargeSectorCount = 48;
        this.WorkFlashSmallSectorCount = 256;
        this.DefaultSramScratchAddr = 0x08003000;
            
        this.IpcId = 2;
        // Derived from DeviceId, Version, AlgoTypeVersion and AlgoFlavor, so it must stay after
        // all four are assigned.
        this.DriverId = CalculateDriverId(this.DeviceId, this.Version, this.AlgoTypeVersion, this.AlgoFlavor);


        // IPC Algo specific
        this.AddressMemBaseIpc = 0x40220000;
        //master vector table beginning
        this.AddressVtBase = 0x402102B0;
        // IPC2 with Access Structs
        this.AddressIpcIntrStruct = 0x40221000;
        //IPC2 Struct offset, lockstatus
        this.OffsetIpcStructLockStatus = 0x1C;

        // Includes every pin that the power-up and power-down operations drive (EX1, EX2, EX9,
        // EX17).
        this.PinResourceFilter = new string[]
            { "EX1", "EX2", "EX5", "EX6", "EX9", "EX10", "EX11", "EX12", "EX13", "EX14", "EX17" };

        // The commands object is built on this same data instance, and the bank-select operations
        // later reach the memory regions through this object's Ref.
        this.IfnTraveoData = new AlgoIfnTraveoData(this);
            this.IfnTraveoCommands = new AlgoIfnTraveoCommands(this.IfnTraveoData);
            this.IfnTraveoHelper = new AlgoIfnTraveoHelper();
        // ConstructOperationQueue converts the first two of these to integers to choose the job
        // branch and whether to pre-erase.
        this.JobProcessEnum = JobProgVerifyProcess.Program;
        this.JobBceProcessEnum = JobBceProcessErase.PreErase;
        this.JobSecureProcessEnum = JobSecureProcess.SecExecStopCyclePreProgram;

        // Versioning Info
        this.AlgoVersioning = new AlgoVersioning(driverCoreVersion: "MB_3_V03");

        this.FootNotes = "This Algo supports\r\n" +
                         "  Flash:                        Offset in Memory Map \r\n" +
                         "- Main Flash (FLASH)            0x10000000\r\n" +
                         "- Work Flash (WFLASH)           0x14000000\r\n" +
                         "- Supervisory Flash (SFLASH)    0x17000000\r\n\r\n" +
                         "Data for the Flash areas can be loaded in the following way:\r\n" +
                         "- Single Bank Mode Bank A.\r\n" +
                         "Any data from Bank A will be copied to Bank B.\r\n\r\n" +
                         "eFuse is currently not supported by this Algo.\r\n\r\n" +
                         "Erase will erase FLASH and WFLASH. \r\n" +
                         "Reading from erased WFLASH will return random data and onwards. \r\n" +
                         "Read only programmed data from WFLASH in 512Byte increments.\r\n" +
                         "Writing to SFLASH is done by Rows, writing to a row will erase and write it.";
    }


    #endregion

    [MemoryRegion("Traveo II")] public MainFlashOperation FlashBankLargeA { get; set; }
    [MemoryRegion("Traveo II")] public MainFlashOperation FlashBankSmallA { get; set; }
    public uint MainFlashSmallSectorOffset { get; set; }
    public uint MainFlashLargeSize { get; set; }
    public uint MainFlashSmallSize { get; set; }

    /// <summary>
    /// FpgaApiMb3V03 comes from an as-cast of FpgaApi and is null when FpgaApi is not a
    /// VhdlMB3_V03Api. Every region and operation built below receives that reference, so FpgaApi
    /// must be set before Init.
    /// </summary>
    public override void Init()
    {
        this.AdapterIds = this.CreateAdapterListFromAdapterString(this.AdapterListString);
        this.PartNames = this.CreatePartNamesListFromPartNamesString(this.PartNamesString);

        this.FpgaApiMb3V03 = this.FpgaApi as VhdlMB3_V03Api;


        // Passes the IPC and scratch SRAM addresses fixed in the constructor.
        this.IfnTraveoData.Init(AddressMemBaseIpc, AddressVtBase, AddressIpcIntrStruct, OffsetIpcStructLockStatus,
            DefaultSramScratchAddr, IpcId);

        // The region sizes below are read back from this object, so it must be built before any
        // region.
        this.SwdIfnTraveoParameters = new SwdIfnTraveoParameters
        {
            DutId = this.DutId,
            ApSelectInitVal = 0x00_00_00_00,
            ApCswInitValue = 0x03_00_00_40,
            NvicBaseAddress = 0xE0_00_E0_00,
            DwtBaseAddress = 0xE0_00_10_00,
            FlashStartAddress = 0x10000000,
            JobProcess = Convert.ToInt32(this.JobProcessEnum),
            // Parameters that will not be known before open of flow
            AlgoSwdDesignTraveo = new AlgoSwdDesignTraveo(this.FpgaApiMb3V03),

            SiliconId = SiliconId,
            FamilyId = FamilyId,

            // Main Flash
            MainFlashStartAddress = 0x10000000,
            MainFlashLargeSectorSize = 0x8000,
            MainFlashSmallSectorSize = 0x2000,
            MainFlashRowSize = 0x200,
            MainFlashSize = MainFlashRowCount * 0x200,

            MainFlashLargeSectorCount = MainFlashLargeSectorCount,
            MainFlashSmallSectorCount = MainFlashSmallSectorCount,
            MainFlashRowCount = MainFlashRowCount,

            //WorkFlash
            WorkFlashStartAddress = 0x14000000,
            WorkFlashLargeSectorSize = 0x800,
            WorkFlashSmallSectorSize = 0x80,
            WorkFlashSize = WorkFlashRowCount * 4,
            WorkFlashRowSize = 4,
            WorkFlashLargeSectorCount = WorkFlashLargeSectorCount,
            WorkFlashSmallSectorCount = WorkFlashSmallSectorCount,

            // SFlash
            SFlashStartAddress = 0x17000000,
            SFlashSectorSize = 0x8000,
            SFlashSectorCount = 0x1,
            SFlashSize = 0x8000,
            SFlashRowSize = 0x200,
            SFlashRowCount = 64,

            //Protection Rows
            AddressFlashCMainFlashSafety = 0x4024F400,
            AddressFlashCWorkFlashSafety = 0x4024F500,
            AddressChipUniqueId = 0x16000600,
            IfnTraveoCommands = this.IfnTraveoCommands
        };

        // With 0x7E = 126 large sectors of 0x8000 bytes, small sectors start at 126 * 32768 =
        // 4,128,768 = 0x3F0000. Each region spans half its sector count: 63 * 0x8000 = 2,064,384
        // bytes large and 8 * 0x2000 = 65,536 bytes small. Integer division drops a remainder for
        // odd counts.
        MainFlashSmallSectorOffset = MainFlashLargeSectorCount * this.SwdIfnTraveoParameters.MainFlashLargeSectorSize;
        MainFlashLargeSize = (MainFlashLargeSectorCount / 2) * this.SwdIfnTraveoParameters.MainFlashLargeSectorSize;
        MainFlashSmallSize = (MainFlashSmallSectorCount / 2) * this.SwdIfnTraveoParameters.MainFlashSmallSectorSize;


        // Both main flash regions share this dictionary, allowing 1,048,576-byte DMA transfers.
        var mainFlashAdditionalData = new Dictionary<string, string>
        {
            { "MaxDmaTransferSize", "1048576" },
        };

        // 2,064,384 / 0x200 = 4032 rows starting at 0x10000000.
        this.FlashBankLargeA = new MainFlashOperation("Main FLASH - Large Sectors",
            this.SwdIfnTraveoParameters.MainFlashStartAddress, MainFlashLargeSize / this.SwdIfnTraveoParameters.MainFlashRowSize,
            this.SwdIfnTraveoParameters.MainFlashRowSize, mainFlashAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        // These are the first two regions added here. AlgoSetBankA and AlgoSetBankB address
        // MemoryRegions[0] and [1], and the queue gives indices 0 and 1 the bank B pass, so
        // inserting a region before them shifts that mapping.
        this.MemoryRegions.Add(this.FlashBankLargeA);

        // Starts at 0x10000000 + 0x3F0000 = 0x103F0000 with 65,536 / 0x200 = 128 rows.
        this.FlashBankSmallA = new MainFlashOperation("Main FLASH - Small Sectors",
            (this.SwdIfnTraveoParameters.MainFlashStartAddress + MainFlashSmallSectorOffset),
            MainFlashSmallSize / this.SwdIfnTraveoParameters.MainFlashRowSize,
            this.SwdIfnTraveoParameters.MainFlashRowSize, mainFlashAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.FlashBankSmallA);


        // Work flash and every supervisory flash region share this dictionary: 32,768-byte
        // transfers and blank-space optimization disabled.
        var otherRegionsAdditionalData = new Dictionary<string, string>
        {
            { MemoryRegionV4Features.BlankSpaceOptimizationDisabled, "true" },
            { "MaxDmaTransferSize", "32768" }
        };

        // Uses the full 32768 rows of 4 bytes, not a halved size as main flash does.
        this.Wflash = new WorkFlashOperation("Work FLASH",
            this.SwdIfnTraveoParameters.WorkFlashStartAddress, this.WorkFlashRowCount,
            this.SwdIfnTraveoParameters.WorkFlashRowSize, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.Wflash);

        // Sflash specific rows
        this.SflashUserArea = new SFlashOperation("Supervisory FLASH - User Area",
            (this.SwdIfnTraveoParameters.SFlashStartAddress + 0x0800), 4,
            0x200, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        // User Area covers 4 rows of 0x200 bytes, so 0x800 bytes from 0x17000800.
        this.MemoryRegions.Add(this.SflashUserArea);

        // One row at 0x17001A00.
        this.SflashNdAr = new SFlashOperation("Supervisory FLASH - ND AR",
            (this.SwdIfnTraveoParameters.SFlashStartAddress + 0x1A00), 1,
            0x200, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.SflashNdAr);

        // Six rows, 0xC00 bytes, at 0x17006400.
        this.SflashPublicKey = new SFlashOperation("Supervisory FLASH - Public Key ",
            (this.SwdIfnTraveoParameters.SFlashStartAddress + 0x6400), 6,
            0x200, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.SflashPublicKey);

        // One row at 0x17007600.
        this.SflashAppProt = new SFlashOperation("Supervisory FLASH - App Prot ",
            (this.SwdIfnTraveoParameters.SFlashStartAddress + 0x7600), 1,
            0x200, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.SflashAppProt);

        // One row at 0x17007C00, ending at 0x17007E00, inside the 0x8000-byte SFLASH.
        this.SflashToc2 = new SFlashOperation("Supervisory FLASH - TOC2 ",
            (this.SwdIfnTraveoParameters.SFlashStartAddress + 0x7C00), 1,
            0x200, otherRegionsAdditionalData, this.FpgaApiMb3V03,
            this.SwdIfnTraveoParameters, this.IfnTraveoData);
        this.MemoryRegions.Add(this.SflashToc2);


        this.PowerUp = new AlgoIfnTraveoPowerUp(this.FpgaApiMb3V03);
            this.PowerDown = new AlgoIfnTraveoPowerDown(this.FpgaApiMb3V03);

            // Both the ProgVerifyErase and Secure flows start with PreRegionOperationsSet2[0],
            // which is expected to be this silicon ID check.
            this.PreRegionOperationsSet2.Add(new AlgoIfnTraveoInitCheckSiliconId(this.FpgaApiMb3V03,
                this.SwdIfnTraveoParameters, this.IfnTraveoData, this.IfnTraveoCommands, false));
        // Index order matters: the queue uses PostRegionOperations[0] as bank A and [1] as bank B.
        this.PostRegionOperations.Add(new AlgoSetBankA(this.IfnTraveoData));
        this.PostRegionOperations.Add(new AlgoSetBankB(this.IfnTraveoData));

        // Queued only in the program job when pre-erase is selected.
        this.EraseOperation = new AlgoIfnTraveoEraseFlash(this.FpgaApiMb3V03, this.SwdIfnTraveoParameters,
            this.IfnTraveoData, this.IfnTraveoCommands);
    }

    #region Methods

    /// <summary>
    /// Returns true only if ValidateOperations passes over all four operation lists.
    /// </summary>
    public override bool Validate(ref Collection<DriverValidationError> errors)
    {
        bool result = false;

        // Overwrites any 0xFF left by Put("algo_read"), so a read request must come after Validate
        // to take effect in the queue.
        this.SwdIfnTraveoParameters.JobProcess = Convert.ToInt32(this.JobProcessEnum);

        if (this.ValidateOperations(ref errors, this.PreRegionOperations, this.PreRegionOperationsSet2,
                this.PostRegionOperations, this.PostRegionOperationsSet2))
            result = true;

        return result;
    }

    /// <summary>
    /// Builds JSON only from values already stored in IfnTraveoData, so the result reflects what
    /// was last read into it. Result is always 0 and ByteArray always null. A chipSiliconID of
    /// 60426 appears as "0xEA0A".
    /// </summary>
    public override string CollectDeviceInfo()
    {
        int result = 0;
        

        byte[] chipUniqueID = this.IfnTraveoData.chipUniqueID;
        string deviceDesc = this.IfnTraveoData.BriteroPsoc6DeviceDescription;
        string deviceID = this.IfnTraveoData.BriteroPsoc6DeviceID;
        uint chipSiliconID = this.IfnTraveoData.chipSiliconID;
        byte[] chipSiliconIDHiLo = this.IfnTraveoData.chipSiliconIDHiLo;
        byte[] chipRevisionMajor = this.IfnTraveoData.chipRevisionMajor;
        byte[] chipRevisionMinor = this.IfnTraveoData.chipRevisionMinor;       
        byte[] chipFamilyID = this.IfnTraveoData.chipFamilyID;

        var anonData = new
        {
            Result = result,
            ChipUniqueID = IfnTraveoData.ConvertByteToString(chipUniqueID, true),
            DeviceDescription = deviceDesc,
            DeviceID = deviceID,
            SiliconID = $"0x{chipSiliconID:X}",
            SiliconIDHiLo = IfnTraveoData.ConvertByteToString(chipSiliconIDHiLo, true),
            RevisionMajor = IfnTraveoData.ConvertByteToString(chipRevisionMajor, true),
            RevisionMinor = IfnTraveoData.ConvertByteToString(chipRevisionMinor, true),
            FamilyID = IfnTraveoData.ConvertByteToString(chipFamilyID, true)
        };
        
        byte[] byteArray = null;
        var response = new
        {
            Format = 1,
            Data = anonData,
            ByteArray = byteArray
        };
                
        // Produces an object of the form {"Format":1,"Data":{...},"ByteArray":null}.
        string jsonResponse = Newtonsoft.Json.JsonConvert.SerializeObject(response);               
                
        return jsonResponse;
    }

    /// <summary>
    /// Recognizes only "algo_read", which returns "ok". Any other text returns "unknown command"
    /// and changes nothing, and the base Put is not called.
    /// </summary>
    public override string Put(string cmd)
    {
        FpgaDesign.Logger.Info("Dut {0}: BasicAlgo --> Put(string cmd) is called with: '{1}'", this.DutId, cmd);

        string result = "unknown command";

        switch (cmd)
        {
            case "algo_read":
                this.SwdIfnTraveoParameters.JobProcess = 0xFF;
                result = "ok";
                break;
        }

        return result;
    }

    /// <summary>
    /// Builds the ordered run for a flow type; any type other than ProgVerifyErase or Secure yields
    /// an empty queue. jobProcess 0 programs and verifies, 1 only verifies, and any other value,
    /// including 0xFF, adds nothing after the silicon check.
    /// </summary>
    public new Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
    {
        Queue<DriverOperation> operations = new Queue<DriverOperation>();
            // 0xFF, set by Put("algo_read") until the next Validate, takes the place of JobProcessEnum.
            int jobProcess = this.SwdIfnTraveoParameters.JobProcess == 0xFF ? 0xFF : Convert.ToInt32(this.JobProcessEnum);
            // Only the value 1 adds the erase step.
            int jobBceProcess = Convert.ToInt32(this.JobBceProcessEnum);

            if (type == ExecutionFlowType.ProgVerifyErase)
            {
                // For enabledRegions {0, 2} with pre-erase, job 0 queues: check, erase, bank A,
                // program {0,2}, bank B, program {0}, bank A, verify {0,2}, bank B, verify {0},
                // bank A.
                operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PreRegionOperationsSet2[0]));

                if (jobProcess == 0) // job erase program verify process
                {
                    // if pre-erase is enabled, do the erase
                    if (jobBceProcess == 1)
                        operations.Enqueue(new DriverOperation(DriverOperationType.Erase, this.EraseOperation));

                    // Bank A is selected before the all-region pass, so regions 0 and 1 are
                    // written to bank A first.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[0]));

                    // program operation
                    operations.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                    // With null enabledRegions, the program step still receives null and the bank
                    // B pass is skipped.
                    if (enabledRegions != null && (enabledRegions.Contains(0) || enabledRegions.Contains(1)))
                    {
                        operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[1]));
                        if (enabledRegions.Contains(0))
                            operations.Enqueue(new DriverOperation(DriverOperationType.Program, null, new int[] { 0 }));
                        if (enabledRegions.Contains(1))
                            operations.Enqueue(new DriverOperation(DriverOperationType.Program, null, new int[] { 1 }));
                    }
                    // Restores bank A so that the verify half starts from the same bank as
                    // programming.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[0]));

                    // verify operation
                    operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                    // Same shape as the program half, so verify reads back both banks of regions 0
                    // and 1.
                    if (enabledRegions != null && (enabledRegions.Contains(0) || enabledRegions.Contains(1)))
                    {
                        operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[1]));
                        if (enabledRegions.Contains(0))
                            operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
                        if (enabledRegions.Contains(1))
                            operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 1 }));
                    }
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[0]));
                }
                else if (jobProcess == 1) // job read process
                {
                    // The read job mirrors the verify half of job 0 without erase or program.
                    operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[0]));
                    operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                    if (enabledRegions != null)
                    {
                        if(enabledRegions.Contains(0) || enabledRegions.Contains(1))
                        {
                            operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[1]));

                            if (enabledRegions.Contains(0))
                                operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
                            if (enabledRegions.Contains(1))
                                operations.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 1 }));

                            operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PostRegionOperations[0]));
                        }
                    }
                }
            }
            else if (type == ExecutionFlowType.Secure)
            {
                operations.Enqueue(new DriverOperation(DriverOperationType.Operation, this.PreRegionOperationsSet2[0]));

                // Data preparation is added only when at least one region is enabled.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.InternalDataPreparation, null, enabledRegions));
                }
            }


            return operations;
    }


    #endregion
}
