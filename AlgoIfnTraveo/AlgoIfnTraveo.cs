/*
 * Describes a flash-programming driver for one device part and builds the operations that program
 * it. The constructor fixes identity, memory geometry and IPC addresses and creates the data,
 * command and helper objects. Init turns those values into one shared SwdIfnTraveoParameters
 * object and creates the main flash, work flash and five supervisory-flash region operations, plus
 * power-up, power-down, a silicon-ID pre-region check and an erase operation.
 * ConstructOperationQueue then orders these for a run. Validate, ConstructOperationQueue and
 * Put("algo_read") read objects that Init creates, so Init must run first. The 0xFF job value set
 * by Put lasts until Validate resets it from JobProcessEnum.
 */
using AlgoBase;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlgoIfnTraveo
{
    /// <summary>
    /// CYT4DNJBHCQ1BZ-GS - MB3
    /// Silicon ID = 59416 (0x00E818)
    /// Family ID = 262 (0x0106)
    /// 
    /// CPUSS address space:
    ///   NAME    START ADR    #BYTES      NOTE
    /// FLASH->  0x10000000  4 MByte    Main flash
    /// WFLASH-> 0x14000000 128 KByte   Work flash
    /// SFlash-> 0x17000000 32 KByte    Supervisory flash
    /// </summary>
    public partial class AlgoIfnTraveo : AlgoBase.BaseAlgo, IDriverOperationQueue
    {
        #region Constructor

        /// <summary>
        /// Sets every fixed value the driver needs. Nothing here touches hardware; Init later reads
        /// these properties, so changing one after construction but before Init still takes effect,
        /// except DriverId, which is computed once at the end.
        /// </summary>
        public AlgoIfnTraveo() : base()
        {
            //-------------------------------------
            //Items shall not be changed
            FamilyFlag = DriverFamilyFlag.Traveo;
            ReleaseStatus = DriverReleaseStatus.Engineering;
            //-------------------------------------

            //-------------------------------------
            //Information on this Algo (Not selectable by the user)

            Name = "Traveo II support";
            DriverFeature = "Main Flash,Work Flash and Supervisory Flash";
            Keywords = "Traveo II";

            ///type (0: Debug SW) (Debug  = 0, Autonomous  = 1, Halted = 2, Unknown = 63)
            AlgoTypeVersion = 1;
            /// major.minor
            Version = 5;
            ///flavor
            AlgoFlavor = 0;

            /// ----- Used by Lumen-X for MFG ID
            Manufacturer = ManufacturerList.Infineon;
            // DeviceId is one of the four inputs to CalculateDriverId at the end of the
            // constructor, so changing it alters DriverId.
            DeviceId = 67786; // CYT4DNJBHCQ1BZ-GS

            /// ----- Used by Lumen-X to calculate Flash sizes 
            MemorySize = "4MByte";
            /// ----- Used by Lumen-X for computing VA
            SiliconId = 59416;
            FamilyId = 262;

            /// ----- Used for FlashMenu in Lumen-X
            DeviceMenuName = "CYT4DNJBHCQ1BZ-GS";         //Only Max 20 Characters/chunckwise possible.
            PartNamesString = "CYT4DNJBHCQ1BZ-GS";        //Only Max 20 Characters/chunckwise possible.
            DevicePackage = "FBGA327";                    //Only Max 20 Characters and one package per Algo.

            /// ----- This Id will be used to configure the flash algo with an adapter and doesn't matter for Lumen-X 
            /// Using FPGA ID for Board with FPGA.
            /// Using FPGA ID + ADAPTER ID for all other targets.
            AdapterListString = "210156";

            // These counts drive the derived sizes in Init. For main flash, 12672 rows × 0x200
            // bytes = 6,488,064 bytes, which equals 190 large sectors × 0x8000 plus 32 small
            // sectors × 0x2000 (6,225,920 + 262,144). For work flash, 32768 rows × 4 bytes =
            // 131,072 bytes, which equals 48 × 0x800 plus 256 × 0x80 (98,304 + 32,768). Keep each
            // row count consistent with its sector counts and sizes.
            MainFlashRowCount = 12672;
            MainFlashLargeSectorCount = 190;
            MainFlashSmallSectorCount = 32;
            WorkFlashRowCount = 32768;
            WorkFlashLargeSectorCount = 48;
            WorkFlashSmallSectorCount = 256;
            // This value and the four IPC addresses below are not used directly by this class;
            // Init passes all six, in this order, to IfnTraveoData.Init.
            DefaultSramScratchAddr = 0x28001000;
            IpcId = 3;

            AddressMemBaseIpc = 0x40220000;
            AddressVtBase = 0x402102B0;
            AddressIpcIntrStruct = 0x40221000;
            OffsetIpcStructLockStatus = 0x1C;

            // The pin filter depends on the adapter string. With "210156", which is assigned just
            // above, the shorter list without EX10 to EX14 is used.
            if (AdapterListString == "210156")
            {
                PinResourceFilter = new string[] { "EX1", "EX2", "EX5", "EX6", "EX9", "EX17" };
            }
            else
            {
                PinResourceFilter = new string[] { "EX1", "EX2", "EX5", "EX6", "EX9", "EX10", "EX11", "EX12", "EX13", "EX14", "EX17" };
            }
            //-------------------------------------

            IfnTraveoData = new AlgoIfnTraveoData(this);
            // The commands object is built around the data object, so IfnTraveoData must exist
            // before this line.
            IfnTraveoCommands = new AlgoIfnTraveoCommands(IfnTraveoData);
            IfnTraveoHelper = new AlgoIfnTraveoHelper();

            // ConstructOperationQueue turns these enums into integers. It treats job value 0 as
            // main flash and 1 as data flash, and it adds the erase step only when the erase
            // choice converts to 1.
            JobProcessEnum = JobProgVerifyProcess.Flash;         // JobProcess = Flash
            JobBceProcessEnum = JobBceProcessErase.EraseBeforeProg; // JobBceProcess = Erase before Program
            JobSecureProcessEnum = JobSecureProcess.ReadWrite;   // JobSecureProcess = Read and Write

            //-------------------------------------

            AlgoVersioning = new AlgoVersioning("MB_3_V03");

            /// Missing Algo specific features
            FootNotes = "This Algo supports\r\n" +
                        "  Flash:                        Offset in Memory Map \r\n" +
                        "- Main Flash (FLASH)            0x10000000\r\n" +
                        "- Work Flash (WFLASH)           0x14000000\r\n" +
                        "- Supervisory Flash (SFLASH)    0x17000000\r\n" +
                        "\r\n" +
                        "eFuse is currently not supported by this Algo.\r\n" +
                        "\r\n" +
                        "Erase will erase FLASH and WFLASH. \r\n" +
                        "Reading from erased WFLASH will return random data and onwards. \r\n" +
                        "Read only programmed data from WFLASH in 512Byte increments.\r\n" +
                        "Writing to SFLASH is done by Rows, writing to a row will erase and write it.";

            // Must stay last, because it combines DeviceId, Version, AlgoTypeVersion and
            // AlgoFlavor as they stand here; later changes to those properties do not update
            // DriverId.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
        }
        #endregion Constructor

        #region Properties
        /// parameters holding variables and arrays
        public SwdIfnTraveoParameters SwdIfnTraveoParameters { get; set; }
        /// data holding methods and calculations
        public AlgoIfnTraveoData IfnTraveoData { get; set; }
        /// handles reading and writing to CYT4DNJBHCQ1BZ-GS - MB3
        public AlgoIfnTraveoCommands IfnTraveoCommands { get; set; }
        /// helpers
        public AlgoIfnTraveoHelper IfnTraveoHelper { get; set; }
        /// operation Main FLASH
        [MemoryRegionAttribute("Traveo II")]
        public MainFlashOperation Flash { get; set; }
        /// operation Work FLASH
        [MemoryRegionAttribute("Traveo II")]
        public WorkFlashOperation Wflash { get; set; }

        /// operation Supervisory FLASH - User Area
        [MemoryRegionAttribute("Traveo II")]
        public SFlashOperation SflashUserArea { get; set; }

        /// operation Supervisory FLASH - ND AR
        [MemoryRegionAttribute("Traveo II")]
        public SFlashOperation SflashNdAr { get; set; }

        /// operation Supervisory FLASH - Public Key Region
        [MemoryRegionAttribute("Traveo II")]
        public SFlashOperation SflashPublicKey { get; set; }

        /// operation Supervisory FLASH - App Prot
        [MemoryRegionAttribute("Traveo II")]
        public SFlashOperation SflashAppProt { get; set; }

        /// operation Supervisory FLASH - TOC2
        [MemoryRegionAttribute("Traveo II")]
        public SFlashOperation SflashToc2 { get; set; }
        /// <Variable specific to Silicon/Family />
        /// Silicon ID read from device. DO NOT set anything under the MCU Configuration Category
        [ConfigurableAttribute(displayName: "Silicon ID ", access: ConfigurationAccess.ReadOnly,
                              description: "Defined by Algo in HEX", presentation: ConfigurationPresentation.ReadOnly)]
        public UInt32 SiliconId { get; set; }

        /// Family ID read from device. DO NOT set anything under the MCU Configuration Category
        [ConfigurableAttribute(displayName: "Family ID ", access: ConfigurationAccess.ReadOnly,
                              description: "Defined by Algo in HEX", presentation: ConfigurationPresentation.ReadOnly)]
        public UInt32 FamilyId { get; set; }

        /// Flash specific                    
        [ConfigurableAttribute(displayName: "Main Flash Row Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Rows in Main Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 MainFlashRowCount { get; set; }

        /// Large Sector Flash specific
        [ConfigurableAttribute(displayName: "Main Flash Large Sector Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Large Sectors in Main Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 MainFlashLargeSectorCount { get; set; }

        /// Small Sector Flash specific
        [ConfigurableAttribute(displayName: "Main Flash Small Sector Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Small Sectors in Main Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 MainFlashSmallSectorCount { get; set; }

        /// Flash specific
        [ConfigurableAttribute(displayName: "Work Flash Row Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Rows in Work Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 WorkFlashRowCount { get; set; }

        /// Large Sector Flash specific
        [ConfigurableAttribute(displayName: "Work Flash Large Sector Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Large Sectors in Work Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 WorkFlashLargeSectorCount { get; set; }

        /// Small Sector Flash specific
        [ConfigurableAttribute(displayName: "Work Flash Small Sector Count", access: ConfigurationAccess.ReadOnly,
                              description: "Number of Small Sectors in Work Flash", presentation: ConfigurationPresentation.IntegerNumber)]
        public UInt32 WorkFlashSmallSectorCount { get; set; }

        /// Ipc and StructAddr are max 32bit addresses
        /// default Ipc value: 0x40220000
        public UInt32 AddressMemBaseIpc { get; set; }
        /// <summary>
        /// The second argument passed to IfnTraveoData.Init during Init.
        /// </summary>
        public UInt32 AddressVtBase { get; set; }
        /// ipcInterruptStruct
        public UInt32 AddressIpcIntrStruct { get; set; }
        /// default: IPC_LOCK_STATUS_OFFSET 0x1CU
        public UInt32 OffsetIpcStructLockStatus { get; set; }
        /// default 0x28001000
        public UInt32 DefaultSramScratchAddr { get; set; }

        /// default 3
        public UInt32 IpcId { get; set; }


        #endregion Properties

        #region Methods
        /// <summary>
        /// Builds everything the run needs, in dependency order. It creates the adapter and part
        /// lists, the typed FPGA API, the IPC setup in IfnTraveoData, the shared parameter object,
        /// the memory regions, then power and pre-region steps and the erase step. The later steps
        /// all take the parameter object, so it must exist before any operation is created.
        /// </summary>
        public override void Init()
        {
            // Both lists are parsed from strings set in the constructor, so edits to those strings
            // must happen before Init.
            base.AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            base.PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // The "as" cast gives null when FpgaApi is not a VhdlMB3_V03Api. That null would then
            // reach the SWD design and every operation constructed below.
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // Must run before any operation is created, since each operation receives this same
            // IfnTraveoData instance.
            IfnTraveoData.Init(AddressMemBaseIpc, AddressVtBase, AddressIpcIntrStruct, OffsetIpcStructLockStatus, DefaultSramScratchAddr, IpcId);

            // One parameter object shared by every region, power-up check and erase operation, so
            // a change to it is seen by all of them. JobProcess is copied from the enum now and
            // refreshed by Validate. The derived sizes multiply the counts set in the constructor
            // by the fixed row sizes. SFlash is one 0x8000-byte sector made of 0x40 rows of 0x200
            // bytes.
            SwdIfnTraveoParameters = new SwdIfnTraveoParameters()
            {
                DutId = DutId,
                ApSelectInitVal = 0x00000000,
                ApCswInitValue = 0x03000040,
                NvicBaseAddress = 0xE000E000,
                DwtBaseAddress = 0xE0001000,
                FlashStartAddress = 0x10000000, //let this be an address in Main flash
                JobProcess = Convert.ToInt32(JobProcessEnum),
                AlgoSwdDesignTraveo = new AlgoSwdDesignIfnTraveo.AlgoSwdDesignTraveo(FpgaApiMb3V03),

                SiliconId = SiliconId,// 0x0000_E818
                FamilyId = FamilyId,  // 0x0106

                MainFlashStartAddress = 0x10000000,
                MainFlashLargeSectorSize = 0x8000,
                MainFlashSmallSectorSize = 0x2000,
                MainFlashRowSize = 0x200,
                MainFlashSize = MainFlashRowCount * 0x200,
                MainFlashLargeSectorCount = MainFlashLargeSectorCount,
                MainFlashSmallSectorCount = MainFlashSmallSectorCount,
                MainFlashRowCount = MainFlashRowCount,

                WorkFlashStartAddress = 0x14000000,
                WorkFlashLargeSectorSize = 0x800,
                WorkFlashSmallSectorSize = 0x80,
                WorkFlashSize = WorkFlashRowCount * 0x4,
                WorkFlashRowSize = 0x4,
                WorkFlashLargeSectorCount = WorkFlashLargeSectorCount,
                WorkFlashSmallSectorCount = WorkFlashSmallSectorCount,

                SFlashStartAddress = 0x17000000,
                SFlashSectorSize = 0x8000,
                SFlashSectorCount = 1,
                SFlashSize = 0x8000,
                SFlashRowSize = 0x200,
                SFlashRowCount = 0x40,

                AddressFlashCMainFlashSafety = 0x4024F400,
                AddressFlashCWorkFlashSafety = 0x4024F500,
                AddressChipUniqueId = 0x16000600,
                IfnTraveoCommands = IfnTraveoCommands,
            };

            ///IDictionary<string, string> for the flash operations 
            IDictionary<string, string> specificAttributes = new Dictionary<string, string>();
            // 1048576 bytes (1 MiB) is the per-transfer limit handed only to the main flash
            // region; the other regions get 32768.
            specificAttributes.Add("MaxDmaTransferSize", "1048576");

            // Main flash is addressed from 0x10000000 with one user page per row, so the region
            // spans 12672 × 0x200 bytes.
            Flash = new MainFlashOperation(name: "Main FLASH",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.MainFlashStartAddress,
                                              numUserPages: MainFlashRowCount,
                                              rowSize: this.SwdIfnTraveoParameters.MainFlashRowSize,
                                              regionFeature: specificAttributes,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData,
                                              posOffset: 0x00000000, negOffset: 0);
            /// 
            /// specific to add memory regions and pre/posst region operations 
            MemoryRegions.Add(Flash);

            ///IDictionary<string, string> for the flash operations 
            IDictionary<string, string> specificAttributes2 = new Dictionary<string, string>();
            // This dictionary is the same instance handed to the work flash region and to all five
            // supervisory-flash regions, so adding a key here affects all six.
            specificAttributes2.Add(MemoryRegionV4Features.BlankSpaceOptimizationDisabled, "true");
            specificAttributes2.Add("MaxDmaTransferSize", "32768");

            // Work flash uses 4-byte rows, so 32768 pages cover 0x20000 bytes from 0x14000000.
            Wflash = new WorkFlashOperation(name: "Work FLASH",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.WorkFlashStartAddress,
                                              numUserPages: WorkFlashRowCount,
                                              rowSize: this.SwdIfnTraveoParameters.WorkFlashRowSize,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData,
                                              posOffset: 0x00000000, 0);
            /// 
            /// specific to add memory regions and pre/posst region operations 
            MemoryRegions.Add(Wflash);

            // Each supervisory-flash region is a window of 0x200-byte rows at a fixed offset
            // inside the 0x8000-byte SFlash. This one covers 4 rows: 0x17000800 up to, but not
            // including, 0x17001000.
            SflashUserArea = new SFlashOperation(name: "Supervisory FLASH - User Area",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.SFlashStartAddress + 0x800U, 
                                              numUserPages: 0x4,
                                              rowSize: 0x200,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData);
            MemoryRegions.Add(SflashUserArea);

            // One row: 0x17001A00 up to, but not including, 0x17001C00.
            SflashNdAr = new SFlashOperation(name: "Supervisory FLASH - ND AR",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.SFlashStartAddress + 0x1A00U, 
                                              numUserPages: 0x1,
                                              rowSize: 0x200,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData);
            MemoryRegions.Add(SflashNdAr);

            // Six rows: 0x17006400 up to, but not including, 0x17007000.
            SflashPublicKey = new SFlashOperation(name: "Supervisory FLASH - Public Key ",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.SFlashStartAddress + 0x6400U, 
                                              numUserPages: 0x6,
                                              rowSize: 0x200,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData);
            MemoryRegions.Add(SflashPublicKey);

            // One row: 0x17007600 up to, but not including, 0x17007800. None of the five windows
            // overlap, and all of them end below 0x17008000.
            SflashAppProt = new SFlashOperation(name: "Supervisory FLASH - App Prot ",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.SFlashStartAddress + 0x7600U,
                                              numUserPages: 0x1,
                                              rowSize: 0x200,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData);
            MemoryRegions.Add(SflashAppProt);

            // The last window: one row at 0x17007C00 up to, but not including, 0x17007E00.
            SflashToc2 = new SFlashOperation(name: "Supervisory FLASH - TOC2 ",
                                              memoryMapOffset: this.SwdIfnTraveoParameters.SFlashStartAddress + 0x7C00U, 
                                              numUserPages: 0x1,
                                              rowSize: 0x200,
                                              regionFeature: specificAttributes2,
                                              api: FpgaApiMb3V03,
                                              parameters: SwdIfnTraveoParameters,
                                              ifnTraveoData: IfnTraveoData);
            MemoryRegions.Add(SflashToc2);

            // Power sequencing gets only the FPGA API, not the shared parameters.
            PowerUp = new AlgoIfnTraveoPowerUp(FpgaApiMb3V03);
            PowerDown = new AlgoIfnTraveoPowerDown(FpgaApiMb3V03);

            // ConstructOperationQueue reads PreRegionOperationsSet2[0] and expects this check at
            // that index. The final false argument is passed through unchanged. The same list is
            // also checked by Validate.
            PreRegionOperationsSet2.Add(new AlgoIfnTraveoInitCheckSiliconId(FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData, IfnTraveoCommands, false));

            // The single erase step that ConstructOperationQueue enqueues ahead of region
            // programming when erase before program is chosen.
            EraseOperation = new AlgoIfnTraveoEraseFlash(FpgaApiMb3V03, SwdIfnTraveoParameters, IfnTraveoData, IfnTraveoCommands);
        }


        /// To implement the methods of the BaseAlgo abstract class. Set the Algo DriverId 
        /// errors is set to null if no errors were found in validating the parameters
        ///Verify the mfg flash arguments and min utlity BIN file size Mismatch.
        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Returns true only when ValidateOperations accepts all four operation lists. The
            // errors collection is passed by reference to that call.
            bool ok = false;

            // Re-deriving JobProcess here also clears a 0xFF left by Put("algo_read"), so a
            // validated run goes back to the enum-selected flow.
            SwdIfnTraveoParameters.JobProcess = Convert.ToInt32(JobProcessEnum);
            if (ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2))
            {
                ok = true;
            }
            return ok;
        }

        ///<Summary>
        /// To collect device information and return it in Json serialized string format
        ///</Summary>
        public override string CollectDeviceInfo()
        {
            // Builds a JSON snapshot from values held in IfnTraveoData. The return code is fixed
            // at 0, and the envelope carries result 1 and a null Data field.
            int rc = 0;
            byte[] deviceUniqueId = IfnTraveoData.chipUniqueID;
            string cypressDeviceDescription = IfnTraveoData.BriteroPsoc6DeviceDescription;
            string cypressDeviceId = IfnTraveoData.BriteroPsoc6DeviceID;
            UInt32 siliconId = IfnTraveoData.chipSiliconID;
            byte[] chipSiliconIdHiLo = IfnTraveoData.chipSiliconIDHiLo;
            byte[] chipRevisionMajor = IfnTraveoData.chipRevisionMajor;
            byte[] chipRevisionMinor = IfnTraveoData.chipRevisionMinor;
            byte[] chipFamilyId = IfnTraveoData.chipFamilyID;


            // Byte arrays go through ConvertByteToString with a prefix. The 32-bit silicon ID is
            // formatted as unpadded uppercase hex, so 59416 becomes "0xE818". The anonymous member
            // names become the JSON property names, so renaming one changes the output.
            var info = new
            {
                ReturnCode = rc,
                ID = IfnTraveoData.ConvertByteToString(buffer: deviceUniqueId, prefix: true),
                CypressDeviceDescription = cypressDeviceDescription,
                CypressDeviceID = cypressDeviceId,
                UINT32_SILICON_ID = "0x" + siliconId.ToString("X"),
                SiliconID = IfnTraveoData.ConvertByteToString(buffer: chipSiliconIdHiLo, prefix: true),
                ChipRevisionMajor = IfnTraveoData.ConvertByteToString(buffer: chipRevisionMajor, prefix: true),
                ChipRevisionMinor = IfnTraveoData.ConvertByteToString(buffer: chipRevisionMinor, prefix: true),
                FamilyID = IfnTraveoData.ConvertByteToString(buffer: chipFamilyId, prefix: true)
            };
            byte[] data = null;
            // Newtonsoft.Json writes the null Data field as JSON null, because default settings do
            // not omit nulls.
            var deviceInfo = new { result = 1, info, Data = data };
            // Property names appear exactly as declared in the anonymous types, for example
            // result, info and Data.
            string returnString = Newtonsoft.Json.JsonConvert.SerializeObject(deviceInfo);
            return returnString;
        }

        /// <summary>
        /// Recognises only the exact, case-sensitive string "algo_read" and returns "ok" for it.
        /// Any other input, including null, returns "unknown command" and changes nothing. Every
        /// call is logged first.
        /// </summary>
        public override string Put(string cmd)
        {
            FpgaDesign.Logger.Info("Dut {0}: BasicAlgo --> Put(string cmd) is called with: '{1}'", DutId, cmd);
            string ret = "unknown command";

            if (cmd == "algo_read")
            {
                // 0xFF matches neither branch in ConstructOperationQueue. A Program flow therefore
                // gets only the silicon-ID pre-region step, with no erase and no region
                // programming, until Validate resets the value.
                SwdIfnTraveoParameters.JobProcess = 0xFF;
                ret = "ok";
            }
            return (ret);
        }
        /// <summary>
        /// Returns the ordered steps for one run. Program with job 0 and erase choice 1 gives
        /// PreRegion, Erase, RegionPreOperations, RegionOperations. Job 1 gives PreRegion,
        /// RegionOperations. Job 0xFF gives PreRegion alone. ChecksumCalc gives PreRegion, then
        /// RegionChecksumCalculation only if regions are enabled. Any other flow type returns an
        /// empty queue.
        /// </summary>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            Queue<DriverOperation> opQueue = new Queue<DriverOperation>();

            // These values come from the enums, except that the 0xFF which Put("algo_read") sets in
            // SwdIfnTraveoParameters.JobProcess until the next Validate takes the place of JobProcessEnum.
            int jobProcessValue = SwdIfnTraveoParameters.JobProcess == 0xFF ? 0xFF : Convert.ToInt32(JobProcessEnum);
            // Unlike the job value, this is always read from the enum, so Put has no effect on the
            // erase choice.
            int jobBceProcessValue = Convert.ToInt32(JobBceProcessEnum);
            if (type == ExecutionFlowType.Program)
            {
                // With enabledRegions set to null, the silicon-ID check is not tied to any region
                // selection, and it runs first in every Program flow.
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PreRegionOperationsSet2[0], enabledRegions: null));
                if (jobProcessValue == 0)                           // jobProcess is FLASH
                {
                    // With job 0 and an erase choice other than 1, the queue skips erasing and
                    // goes straight to region pre-operations and programming.
                    if (jobBceProcessValue == 1)                    // jobBceProcess is erase before program
                        opQueue.Enqueue(new DriverOperation(DriverOperationType.EraseOperation, EraseOperation, enabledRegions: null));
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.RegionPreOperations, null, enabledRegions));
                    // The regions chosen by the caller are passed unchanged to both region steps,
                    // so a null or empty selection is handled by whatever runs those steps.
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.RegionOperations, null, enabledRegions));
                }
                else if (jobProcessValue == 1)                      // jobProcess is DATA FLASH
                {
                    // The data-flash path has neither an erase step nor region pre-operations.
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.RegionOperations, null, enabledRegions));
                }
            }
            else if (type == ExecutionFlowType.ChecksumCalc)
            {
                opQueue.Enqueue(new DriverOperation(DriverOperationType.PreRegion, PreRegionOperationsSet2[0], enabledRegions: null));
                // A null or empty selection leaves only the silicon-ID check in the queue, so no
                // checksum step is requested.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    opQueue.Enqueue(new DriverOperation(DriverOperationType.RegionChecksumCalculation, null, enabledRegions));
                }
            }
            return (opQueue);
        }
        #endregion Methods
    }
}
