/*
 * Defines the flash memory regions and the per-slice operations attached to them. Each region
 * class passes its geometry to MemoryRegionV4 and registers write, read and verify operations;
 * main flash also adds a blank check, and main and work flash pass bank offsets to their
 * operations. FlashWriteOperation programs a slice with a DMA block write that carries the
 * program-row opcode and the IPC settings from AlgoIfnTraveoData. FlashVerifyOperation checks
 * slices through the commands object in row or double-word mode. BeginRange and EndRange wrap the
 * slice work: for programming they turn flash writes on and off, and for verify they set and
 * restore the access-port control word.
 */
using ViperExceptions;
using AlgoFoundation;
using AlgoSwd;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.Generic;
using AlgoPhy;

namespace AlgoIfnTraveo
{
    /// <summary>
    /// The main flash region registers write, read and verify operations plus a blank check. Each
    /// gets the same posOffset and negOffset, so all of them address the same bank.
    /// </summary>
    public class MainFlashOperation : MemoryRegionV4
    {
        public MainFlashOperation(string name, long memoryMapOffset, long numUserPages, long rowSize,
            IDictionary<string, string> regionFeature, IAlgoFpgaApi api,
            SwdIfnTraveoParameters parameters, AlgoIfnTraveoData ifnTraveoData, uint posOffset = 0, uint negOffset = 0)
            : base(name, numUserPages, rowSize, 0, 0xFF, AlgoIfnTraveoConstants.ROW_SIZE, false, memoryMapOffset, regionFeature)
        {
            // Detailed ops
            Operations.Add(new FlashWriteOperation(api, parameters, ifnTraveoData, name, posOffset, negOffset));
            // rowSize and memoryMapOffset are cast from long to uint, so only their low 32 bits
            // reach the operations.
            Operations.Add(new FlashReadOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, posOffset,
                negOffset));
            // Verify type 0 selects row-mode verification with an auto-incrementing access-port
            // address.
            Operations.Add(new FlashVerifyOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, 0,
                posOffset, negOffset));

            // Simple ops
            BlankCheckOperation.Add(new FlashBlankCheckOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset,
                name, posOffset, negOffset));
        }
    }

    /// <summary>
    /// The work flash region is laid out like main flash, but it has its own write operation, uses
    /// verify type 1 and has no blank check.
    /// </summary>
    public class WorkFlashOperation : MemoryRegionV4
    {
        public WorkFlashOperation(string name, long memoryMapOffset, long numUserPages, long rowSize,
            IDictionary<string, string> regionFeature, IAlgoFpgaApi api,
            SwdIfnTraveoParameters parameters, AlgoIfnTraveoData ifnTraveoData, uint posOffset = 0, uint negOffset = 0)
            : base(name, numUserPages, rowSize, 0, 0xFF, AlgoIfnTraveoConstants.ROW_SIZE, false, memoryMapOffset, regionFeature)
        {
            // Detailed ops
            Operations.Add(new WorkFlashWriteOperation(api, parameters, ifnTraveoData, name, posOffset, negOffset));
            Operations.Add(new FlashReadOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, posOffset,
                negOffset));
            // Verify type 1 selects VerifyFlashDmaDword with a fixed access-port address.
            Operations.Add(new FlashVerifyOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, 1,
                posOffset, negOffset));
        }
    }

    /// <summary>
    /// The SFlash region has no bank offsets: its read and verify operations get 0 for both, and
    /// its write operation takes none.
    /// </summary>
    public class SFlashOperation : MemoryRegionV4
    {
        public SFlashOperation(string name, long memoryMapOffset, long numUserPages, long rowSize,
             IDictionary<string, string> regionFeature, IAlgoFpgaApi api,
             SwdIfnTraveoParameters parameters, AlgoIfnTraveoData ifnTraveoData)
             : base(name, numUserPages, rowSize, 0, 0xFF, AlgoIfnTraveoConstants.ROW_SIZE, false, memoryMapOffset, regionFeature)
        {
            // Detailed ops
            Operations.Add(new SFlashWriteOperation(api, parameters, ifnTraveoData, name));
            Operations.Add(new FlashReadOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, 0,
                0));
            Operations.Add(new FlashVerifyOperation(api, parameters, (uint)rowSize, (uint)memoryMapOffset, name, 0,
                0, 0));
        }
    }

    /// <summary>
    /// Programs one slice per BeginWrite with a DMA block write, and turns flash writes on and off
    /// around the whole range.
    /// </summary>
    [System.Serializable]
    public class FlashWriteOperation : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly System.Diagnostics.Stopwatch _timer;
        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private AlgoIfnTraveoData _ifnTraveoData;
        private IAlgoFpgaApi _api;
        /// <summary>
        /// These are public so that Put and the region constructors can move the target bank. Each
        /// slice starts at slice index × SliceSize + PosOffset − NegOffset.
        /// </summary>
        public uint PosOffset;
        public uint NegOffset;
        private bool _enabled = true;

        public FlashWriteOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters, AlgoIfnTraveoData ifnTraveoData, string name, uint posOffset = 0, uint negOffset = 0)
        {
            _params = parameters;
            _ifnTraveoData = ifnTraveoData;
            _api = api;
            _timer = new System.Diagnostics.Stopwatch();
            // The slice size comes from the parameters' main flash row size, not from the rowSize
            // the region was given, and BeginWrite's address math uses it.
            SliceSize = _params.MainFlashRowSize;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
            PosOffset = posOffset;
            NegOffset = negOffset;
        }
        #region Operation members

        public long SliceSize { get; set; }
        public bool Optional
        {
            get { return true; }
        }

        public bool Enabled
        {
            get { return _enabled; }

            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Program"; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        [ViperMethod(Label = "Program Slice")]
        public void BeginWrite(IMultiSlice slice)
        {
            // SliceOffset is used as a slice index: with index 3, SliceSize 0x200, PosOffset
            // 0x8000 and NegOffset 0, the address is 0x600 + 0x8000 = 0x8600.
            uint addr = (uint)slice.SliceOffset;
            addr *= (uint)SliceSize;
            // Select the bank for write
            addr += PosOffset;
            addr -= NegOffset;

            // Takes the scratch address and the four IPC values from AlgoIfnTraveoData, so Init
            // must have run first. The program-row opcode and the slice length go with them.
            var response = _params.AlgoSwdDesignTraveo.SWD_WriteBlockBriteroPsoc6DmaMflash(addr, (uint)slice.Length,
                AlgoIfnTraveoConstants.MXS40_SROMAPI_PROGRAMROW_CODE, _ifnTraveoData.BriteroPsoc6EntranceExamSramScratchAddress,
                _ifnTraveoData.AddressMemBaseIpc, _ifnTraveoData.AddressIpcIntrStruct, _ifnTraveoData.OffsetIpcStructLockStatus, _ifnTraveoData.IpcId);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.NVM_PROGRAM_FAILED, response.ResponseString);
            }
        }

        [ViperMethod(Label = "End Slice")]
        public void EndWrite(IMultiSlice slice)
        {
            // A failing SWD_WaitBlockDma response gets the same error code as a failed write.
            var response = _params.AlgoSwdDesignTraveo.SWD_WaitBlockDma();
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.NVM_PROGRAM_FAILED, response.ResponseString);
            }
        }

        // Enable write to flash
        [ViperMethod(Label = "Begin Range")]
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // Turns flash writes on once for the whole range. A failure throws a fixed message
            // with no status code.
            var status = _ifnTraveoCommands.EnableWrite(_params);
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.NVM_PROGRAM_FAILED, "Write: Failed to set Write Enable Bit");
            }
        }

        // Disable flash write
        [ViperMethod(Label = "End Range")]
        public void EndRange(int[] rangeCrcs)
        {
            // Turns flash writes back off; rangeCrcs is not used.
            var status = _ifnTraveoCommands.DisableWrite(_params);
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.NVM_PROGRAM_FAILED, "Write: Failed to reset Write Enable Bit");
            }
        }

        /// <summary>
        /// This overload is empty; only the int[] overload turns flash writes off.
        /// </summary>
        [ViperMethod(Label = "End Range")]
        public void EndRange()
        {
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        #endregion

        #region IDriver member

        [ViperDataDrivenProperty(Label = "Operation Test", Type = PropertyType.Repair)]
        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }
        #endregion

        #region Unimplemented Methods

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            // Bank A sets PosOffset to 0. Bank B sets it to half the sector count times the sector
            // size, e.g. 8 sectors of 0x8000 bytes give 8 / 2 × 0x8000 = 0x20000. The division is
            // integer, so 7 sectors count as 3. Other commands leave PosOffset as it is, NegOffset
            // never changes, and null is always returned.
            if (cmd == "SelectBankALarge")
                PosOffset = 0;

            if (cmd == "SelectBankBLarge")
            {
                var bankOffset = _params.MainFlashLargeSectorCount / 2 * _params.MainFlashLargeSectorSize;
                PosOffset = bankOffset;
            }
            if (cmd == "SelectBankASmall")
                PosOffset = 0;

            if (cmd == "SelectBankBSmall")
            {
                var bankOffset = _params.MainFlashSmallSectorCount / 2 * _params.MainFlashSmallSectorSize;
                PosOffset = bankOffset;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Verifies one slice per BeginWrite through the commands object, in one of two modes chosen by
    /// verifyType.
    /// </summary>
    [System.Serializable]
    public class FlashVerifyOperation : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private long _pageSize;
        private uint _flashOffset;
        private string _flashName;
        private IAlgoFpgaApi _api;
        /// <summary>
        /// 0 selects VerifyFlashDma; any other value selects VerifyFlashDmaDword and the matching
        /// access-port setup.
        /// </summary>
        private uint _verifyType;
        public uint PosOffset;
        public uint NegOffset;
        private bool _enabled = true;

        public FlashVerifyOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters, uint pageSize, uint flashOffset, string name, uint verifyType, uint posOffset = 0, uint negOffset = 0)
        {
            _params = parameters;
            _api = api;
            SliceSize = pageSize;
            _flashOffset = flashOffset;
            _flashName = name;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
            _verifyType = verifyType;
            PosOffset = posOffset;
            NegOffset = negOffset;
        }

        #region Operation members

        public string Name
        {
            get { return "Verify"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        #region ISliceOperation Members

        public long SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        // Read images from device
        [ViperMethod(Label = "Verify Slice")]
        public void BeginWrite(IMultiSlice slice)
        {
            var status = BriteroPsoc6ErrorCode.ERROR_OK;
            var addr = (uint)slice.SliceOffset;
            uint rowId = 0;
            uint sysCallCode = 0;

            // Uses the same address rule as FlashWriteOperation.BeginWrite, so write and verify
            // reach the same address only when they hold the same offsets.
            addr *= (uint)SliceSize;
            addr += PosOffset;
            addr -= NegOffset;
            if (_verifyType == 0)
                status = _ifnTraveoCommands.VerifyFlashDma(_params, addr, (uint)slice.Length);
            else
                status = _ifnTraveoCommands.VerifyFlashDmaDword(_params, addr, (uint)slice.Length);
            // The status is reported split into four levels, as in the erase operation.
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.NVM_READ_PAGE_FAILED, $" DUT{_params.DutId} - Verify Main Flash at Row #: {rowId}. " +
                    $"SysCall error: 0x{sysCallCode:X8}, " +
                    "Application level-1 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L1) + ", " + 
                    "Application level-2 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L2) + ", " +
                    "Application level-3 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L3) + ", " +
                    "Application level-4 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L4));
            }
        }
        [ViperMethod(Label = "End Slice")]
        public void EndWrite(IMultiSlice slice)
        {
            var response = _params.AlgoSwdDesignTraveo.SWD_WaitBlockDma();
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.NVM_READ_PAGE_FAILED, response.ResponseString);
            }
        }

        // setup AC register for verify
        [ViperMethod(Label = "Begin Range")]
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // Verify type 0 sets ADDRINC, so the access-port address advances after each 32-bit
            // access; other types leave it out and the address stays fixed. The return value is
            // not checked here, unlike in EndRange.
            if (_verifyType == 0)
                _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT | SwdRegisterBits.SWD_AP_CSW_ADDRINC);
            else
                _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT);

        }

        // restore the default AC register
        [ViperMethod(Label = "End Range")]
        public void EndRange(int[] rangeCrcs)
        {
            uint status = uint.MaxValue;
            // Writes the 32-bit setting without ADDRINC. A nonzero return is reported as an SWD
            // NACK under NVM_PROGRAM_FAILED.
            status = _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR,
                _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT);
            if (status != 0)
                throw new ViperException(ErrorCodes.NVM_PROGRAM_FAILED, $"Verify EndRange: SWD_AP_CSW_WR SWD NACK error - Status:0x{status:X8}");
        }

        [ViperMethod(Label = "End Range")]
        public void EndRange()
        {
        }

        /// <summary>
        /// Returns true, while FlashWriteOperation.Validate returns false.
        /// </summary>
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return true;
        }

        public bool Optional
        {
            get { return true; }
        }

        public bool Enabled
        {
            get { return _enabled; }

            set { _enabled = value; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        #endregion
        #endregion

        #region IDriver members

        [ViperDataDrivenProperty(Label = "Operation Test", Type = PropertyType.Repair)]
        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {

            return false;
        }
        #endregion

        #region Unimplemented Methods

        /// <summary>
        /// GetData, PutData and Get return null and ignore their argument.
        /// </summary>
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        /// <summary>
        /// Follows the same bank rule as FlashWriteOperation.Put. Each operation keeps its own
        /// PosOffset, so a bank command must reach both to keep write and verify on the same bank.
        /// </summary>
        public string Put(string cmd)
        {
            if (cmd == "SelectBankALarge")
                PosOffset = 0;

            if (cmd == "SelectBankBLarge")
            {
                var bankOffset = _params.MainFlashLargeSectorCount / 2 * _params.MainFlashLargeSectorSize;
                PosOffset = bankOffset;
            }
            if (cmd == "SelectBankASmall")
                PosOffset = 0;

            if (cmd == "SelectBankBSmall")
            {
                var bankOffset = _params.MainFlashSmallSectorCount / 2 * _params.MainFlashSmallSectorSize;
                PosOffset = bankOffset;
            }
            return null;
        }

        #endregion
    }
}
