// Stand-in for the host programmer framework: the types and members the drivers call, written from
// how the drivers use them. The host itself (its loader and flow runner) is the example program.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoBase
{
    /// <summary>
    /// Declares the driver-side contract. It holds option enums, an exception carrying an
    /// ErrorCodes value and the operation interfaces: IRun for whole operations, slice-based
    /// consume, repeat and produce interfaces, and IDriverOperationQueue, which builds a flow's
    /// queue of DriverOperation steps. MemoryRegionV4 holds a region's geometry, feature strings
    /// and operation lists. BaseAlgo carries identity, power and region-operation properties. Its
    /// helpers pack a driver ID into bit fields, split comma lists into adapter IDs or part names,
    /// and validate operation lists by counting added errors. MicroBlazeHandler holds the
    /// MicroBlaze in reset while it loads a design's byte code.
    /// </summary>
    [Flags]
    public enum DriverFamilyFlag { Traveo = 1, Psoc6 = 2, ProgFlash = 4, EmbFlash = 8 }

    public enum DriverReleaseStatus { Engineering, Release, Official }

    public enum ManufacturerList { Infineon }

    /// <summary>Job process setting: 0 programs; the drivers name that value in three ways.</summary>
    public enum JobProgVerifyProcess { Program = 0, Flash = 0, ProgMode = 0 }

    /// <summary>Erase setting: 1 erases before programming.</summary>
    public enum JobBceProcessErase { EraseBeforeProg = 1, PreErase = 1 }

    /// <summary>Erase/blank-check setting 0..3; 1 erases.</summary>
    public enum JobBceProcessEraseBlankCheck { Erase = 1 }

    public enum JobSecureProcess { ReadWrite, SecExecStopCyclePreProgram, SecureMode }

    public class AlgoVersioning
    {
        public AlgoVersioning(string driverCoreVersion)
        {
        }
    }

    public abstract class BaseAlgo
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public DriverFamilyFlag FamilyFlag { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public string[] PinResourceFilter { get; set; }
        public JobProgVerifyProcess JobProcessEnum { get; set; }
        public Enum JobBceProcessEnum { get; set; }
        public JobSecureProcess JobSecureProcessEnum { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public string FootNotes { get; set; }
        public long DriverId { get; set; }
        public List<int> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }
        public int DutId { get; set; }
        public IAlgoFpgaApi FpgaApi { get; set; }
        public VhdlMB3_V03Api FpgaApiMb3V03 { get; set; }
        public List<DataIO.Viper.DriverBase.Driver.MemoryRegionV4> MemoryRegions { get; } = new();
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }
        public List<IRun> PreRegionOperations { get; } = new();
        public List<IRun> PreRegionOperationsSet2 { get; } = new();
        public List<IRun> PostRegionOperations { get; } = new();
        public List<IRun> PostRegionOperationsSet2 { get; } = new();

        public abstract void Init();
        public abstract bool Validate(ref Collection<DriverValidationError> errors);
        public abstract string CollectDeviceInfo();
        public abstract string Put(string cmd);

        /// <summary>Packs the device ID (bits 24 up), version (16-23), type (8-15) and flavor (0-7).</summary>
        public long CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return ((long)deviceId << 24) | ((long)(version & 0xFF) << 16) | ((long)(algoTypeVersion & 0xFF) << 8) | (long)(algoFlavor & 0xFF);
        }

        public List<int> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters).Select(int.Parse).ToList();
        }

        public List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames).ToList();
        }

        /// <summary>Validates every operation of the lists; true when none added an error.</summary>
        public bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] lists)
        {
            errors ??= new Collection<DriverValidationError>();
            int before = errors.Count;
            foreach (var operation in lists.SelectMany(list => list))
                operation.Validate(errors);
            return errors.Count == before;
        }

        private static IEnumerable<string> SplitList(string list)
        {
            return (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}

namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        InitConSwdFail,
        PowerCycleFail,
        NVM_ERASE_ALL_FAILED,
        NVM_PROGRAM_FAILED,
        NVM_READ_PAGE_FAILED,
        AlgoFlashErrorXEnd,
        FlashProgramFail,
        FlashBlankCheckFail
    }
}

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ViperException(AlgoFoundation.ErrorCodes code, string message) : base(message)
        {
            Code = code;
        }

        public AlgoFoundation.ErrorCodes Code { get; }
    }
}

namespace DataIO.Viper.DriverInterface.Driver
{
    public class DriverValidationError
    {
    }

    public interface IOperation
    {
        string Name { get; }
        bool Validate(Collection<DriverValidationError> errors);
        string Put(string cmd);
    }

    public interface IRun : IOperation
    {
        void Run();
    }

    public interface IMemoryRegion
    {
    }

    public interface IMultiSlice
    {
        long SliceOffset { get; }
        long Length { get; }
        byte[] Data { get; }
    }

    public interface ISliceOperationV3 : IOperation
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void EndRange();
    }

    public interface IProduceDataV3 : IOperation
    {
        void Read(IMultiSlice slice);
    }

    public interface IConsumeDataV3 : IOperation
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange(int[] rangeCrcs);
    }

    public interface IRepeatDataV3 : IConsumeDataV3
    {
        byte[] RepeatData { get; }
    }

    public enum ExecutionFlowType { Program, ChecksumCalc, ProgVerifyErase, Secure, ERS, EU }

    public enum DriverOperationType
    {
        PreRegion, Operation, Run, EraseOperation, Erase, RegionPreOperations, RegionOperations, Program, Programming,
        Verify, RegionChecksumCalculation, DataPreparation, InternalDataPreparation, EnsureUnlock
    }

    public class DriverOperation
    {
        public DriverOperation(DriverOperationType type, IRun operation, int[] enabledRegions = null)
        {
            Type = type;
            Operation = operation;
            EnabledRegions = enabledRegions;
        }

        public DriverOperationType Type { get; }
        public IRun Operation { get; }
        public int[] EnabledRegions { get; }
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public static class MemoryRegionV4Features
    {
        public const string BlankSpaceOptimizationDisabled = "BlankSpaceOptimizationDisabled";
    }

    public enum PropertyType { Repair }
    public enum ConfigurationAccess { ReadOnly }
    public enum ConfigurationPresentation { ReadOnly, IntegerNumber }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string group) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string displayName, ConfigurationAccess access, string description, ConfigurationPresentation presentation)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ViperMethodAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ViperDataDrivenPropertyAttribute : Attribute
    {
        public string Label { get; set; }
        public PropertyType Type { get; set; }
    }
}

namespace DataIO.Viper.DriverBase.Driver
{
    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long numUserPages, long rowSize, long firstUserPage, byte blankValue, long writeUnit,
            bool readOnly, long memoryMapOffset, IDictionary<string, string> regionFeature)
        {
            Name = name;
            NumUserPages = numUserPages;
            RowSize = rowSize;
            BlankValue = blankValue;
            MemoryMapOffset = memoryMapOffset;
            RegionFeature = regionFeature;
        }

        public string Name { get; }
        public long NumUserPages { get; }
        public long RowSize { get; }
        public byte BlankValue { get; }
        public long MemoryMapOffset { get; }
        public IDictionary<string, string> RegionFeature { get; }
        /// <summary>Index 0 program, 1 read, 2 verify.</summary>
        public List<IOperation> Operations { get; } = new();
        public List<IRepeatDataV3> BlankCheckOperation { get; } = new();
    }
}

namespace AlgoSwd
{
    [Serializable]
    public class SwdParameters
    {
        public int DutId;
        public uint ApSelectInitVal;
        public uint ApCswInitValue;
        public uint NvicBaseAddress;
        public uint DwtBaseAddress;
        public uint FlashStartAddress;
        public int JobProcess;
    }

    /// <summary>ARM SWD request: start, APnDP, RnW, A[3:2], parity, stop, park.</summary>
    public static class SwdCommand
    {
        public const uint SWD_AP_CSW_WR = 0xA3;
    }

    /// <summary>AP CSW fields: Size (bits 0-2), AddrInc (bits 4-5).</summary>
    public static class SwdRegisterBits
    {
        public const uint SWD_AP_CSW_32BIT = 0x2;
        public const uint SWD_AP_CSW_ADDRINC = 0x10;
    }
}

namespace AlgoPhy
{
    public interface IAlgoFpgaApi
    {
    }

    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }

    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }

    public enum MBControlE { MB_RESET }

    public static class FpgaDesign
    {
        public static readonly DAIOLogger Logger = new DAIOLogger("FpgaDesign");
    }

    public static class MicroBlazeHandler
    {
        /// <summary>Holds the MB in reset, loads the image the design hands over, releases reset.</summary>
        public static void LoadByteCode(IMicroBlaze design, VhdlMB3_V03Api api)
        {
            api.MBControl(MBControlE.MB_RESET, true);
            api.LoadProgram(design.GetByteCode());
            api.MBControl(MBControlE.MB_RESET, false);
        }
    }
}
