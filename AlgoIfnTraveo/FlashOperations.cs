/*
 * Implements the per-slice flash steps for this device family. FlashReadOperation reads flash into
 * each slice's buffer, WorkFlashWriteOperation and SFlashWriteOperation program work flash and
 * SFlash rows, and FlashBlankCheckOperation runs a DMA verify per slice while exposing a page of
 * 0xFF bytes as its repeat data. All four take the SWD design object and the command object from
 * SwdIfnTraveoParameters, so IfnTraveoCommands must be set there before any constructor runs. Each
 * turns a slice index into a device offset as SliceOffset times slice size plus a positive offset
 * minus a negative one (none for SFlash), and only the read adds a flash start offset. Range hooks
 * bracket the slices: write operations enable and disable writing, while read and blank check
 * switch SWD address auto-increment on and off.
 */
namespace AlgoIfnTraveo
{
    using System;

    using AlgoFoundation;

    using AlgoPhy;

    using AlgoSwd;

    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;

    using ViperExceptions;

    /// <summary>
    /// Read fills slice.Data through ReadFlashDma. SliceSize is the page size, and setting it
    /// changes the address stride of later reads.
    /// </summary>
    [Serializable]
    public class FlashReadOperation : IProduceDataV3, ISliceOperationV3
    {
        private IAlgoFpgaApi _api;

        private SwdIfnTraveoParameters _params;

        private AlgoIfnTraveoCommands _ifnTraveoCommands;

        private long _pageSize;
        /// <summary>
        /// _flashOffset is the base added to every read address. PosOffset and NegOffset are public
        /// and shift it further, and Put changes PosOffset to select a bank.
        /// </summary>
        private uint _flashOffset;
        private string _flashName;

        public long SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        private bool _enabled = true;

        public uint PosOffset;
        public uint NegOffset;

        public FlashReadOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters, uint pageSize,
                                          uint flashOffset, string name, uint posOffset=0, uint negOffset=0)
        {
            _api = api;
            _params = parameters;
            _pageSize = pageSize;
            _flashOffset = flashOffset;
            _flashName = name;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
            PosOffset = posOffset;
            NegOffset = negOffset;
        }

        public void Read(IMultiSlice slice)
        {
            // Example: _flashOffset 0x10000000, page size 0x200 and SliceOffset 3 give 0x10000600,
            // and a PosOffset of 0x100 then makes it 0x10000700. The first log line shows the
            // address before the bank offsets, the second the address actually read.
            uint offset = _flashOffset + (uint)(slice.SliceOffset * _pageSize);
            Console.WriteLine($" DUT{_params.DutId} - Read {_flashName}: Address: 0x{offset:X}, Length:0x{slice.Length:X}");
            offset += PosOffset;
            offset -= NegOffset;
            Console.WriteLine($" DUT{_params.DutId} - Read {_flashName}: Address: 0x{offset:X}, Length:0x{slice.Length:X}");
            BriteroPsoc6ErrorCode res = _ifnTraveoCommands.ReadFlashDma(_params, offset, (uint)slice.Length, slice.Data);

            if (res != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The result code packs several layers, and masking with each threshold isolates
                // one layer for the message.
                uint level1Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L1;
                uint level2Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L2;
                uint level3Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L3;
                uint level4Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L4;

                // Every layer is cast back to BriteroPsoc6ErrorCode only to print it. A masked value
                // with no matching name prints as a plain number.
                throw new ViperException(ErrorCodes.AlgoFlashErrorXEnd, $" DUT{_params.DutId} - Read Main Flash, Application level-1 error: {(BriteroPsoc6ErrorCode)level1Error}, Application level-2 error: {(BriteroPsoc6ErrorCode)level2Error}, Application level-3 error: {(BriteroPsoc6ErrorCode)level3Error}, Application level-4 error: {(BriteroPsoc6ErrorCode)level4Error}");
            }
        }

        /// <summary>
        /// Sets the AP CSW register to 32-bit transfers with address auto-increment before the
        /// slices are read, and EndRange writes the same value without the auto-increment bit. Both
        /// start from ApCswInitValue, so the other CSW bits keep their configured values.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT | SwdRegisterBits.SWD_AP_CSW_ADDRINC);
        }

        public void EndRange()
        {
            _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue | SwdRegisterBits.SWD_AP_CSW_32BIT);
        }

        /// <summary>
        /// Validate and Optional return true here, unlike the write operations, whose Validate
        /// returns false.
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
            get
            {
                return (_enabled);
            }
            set
            {
                _enabled = value;
            }
        }

        public string Name
        {
            get { return "Read"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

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
        /// Bank selection: the A commands reset PosOffset to 0, and the B commands set it to half
        /// the sector count times the sector size, using integer division. For example, 10 large
        /// sectors of 0x8000 bytes give 5 * 0x8000 = 0x28000, and 7 sectors give 3 * 0x8000.
        /// Unknown commands leave PosOffset unchanged, Put does not touch NegOffset, and every call
        /// returns null.
        /// </summary>
        public string Put(string cmd)
        {
            if (cmd == "SelectBankALarge")
                PosOffset = 0;
            if (cmd == "SelectBankBLarge")
            {
                var sizeBankA = _params.MainFlashLargeSectorCount / 2 * _params.MainFlashLargeSectorSize;
                PosOffset = sizeBankA;
            }
            if (cmd == "SelectBankASmall")
                PosOffset = 0;
            if (cmd == "SelectBankBSmall")
            {
                var sizeBankA = _params.MainFlashSmallSectorCount / 2 * _params.MainFlashSmallSectorSize;
                PosOffset = sizeBankA;
            }
            return null;
        }


    }

    /// <summary>
    /// Programs work flash one row per slice. BeginRange sets write enable, BeginWrite and EndWrite
    /// handle each slice, and EndRange clears write enable again. SliceSize starts as
    /// WorkFlashRowSize.
    /// </summary>
    [Serializable]
    public class WorkFlashWriteOperation : IConsumeDataV3
    {
        readonly System.Diagnostics.Stopwatch _timer;

        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private AlgoIfnTraveoData _ifnTraveoData;

        private IAlgoFpgaApi _api;

        public long SliceSize { get; set; }
        public bool Optional => true;

        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return (_enabled);
            }
            set
            {
                _enabled = value;
            }
        }
        /// <summary>
        /// The bank shift is fixed at construction, since Put here returns null without changing
        /// anything.
        /// </summary>
        private uint _posOffset, _negOffset;

        public string Name => "Program";

        public bool ModifiesDevice => true;

        public bool RunSerial => false;

        public WorkFlashWriteOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters,
            AlgoIfnTraveoData ifnTraveoData, string name, uint posOffset = 0, uint negOffset = 0)
        {
            _params = parameters;
            _ifnTraveoData = ifnTraveoData;
            _api = api;
            _timer = new System.Diagnostics.Stopwatch();
            SliceSize = _params.WorkFlashRowSize;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
            _posOffset = posOffset;
            _negOffset = negOffset;
        }

        /// <summary>
        /// The offset has no flash start added: it is SliceOffset times SliceSize plus _posOffset
        /// minus _negOffset, so row size 0x200 and SliceOffset 4 give 0x800. The call passes the
        /// offset, the length, the program-row code, the SRAM scratch address and the IPC addresses
        /// from _ifnTraveoData to the design's DMA routine. A failed response throws
        /// FlashProgramFail with the device's text.
        /// </summary>
        public void BeginWrite(IMultiSlice slice)
        {
            /* Write data to CPYPsoc6SramScratchAddress */
            uint offset = (uint)(slice.SliceOffset * SliceSize);
            offset += _posOffset;
            offset -= _negOffset;
            MbApiResponse response = _params.AlgoSwdDesignTraveo.SWD_WriteBlockBriteroPsoc6DmaWflash(offset,
                (uint)slice.Length, AlgoIfnTraveoConstants.MXS40_SROMAPI_PROGRAMROW_CODE, _ifnTraveoData.BriteroPsoc6EntranceExamSramScratchAddress,
                _ifnTraveoData.AddressMemBaseIpc, _ifnTraveoData.AddressIpcIntrStruct, _ifnTraveoData.OffsetIpcStructLockStatus, _ifnTraveoData.IpcId);
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, response.ResponseString);
            }
        }

        /// <summary>
        /// Waits through SWD_WaitBlockDma. A failed response raises FlashProgramFail with the
        /// response text.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {
            MbApiResponse response = _params.AlgoSwdDesignTraveo.SWD_WaitBlockDma();
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, response.ResponseString);
            }
        }

        /// <summary>
        /// Write enable is set once per range rather than per row. A non-OK status throws
        /// FlashProgramFail with a fixed message and without the layer breakdown used by the read.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            /* call syscall to enable (set) the write enable bit */
            BriteroPsoc6ErrorCode syscall_status = this._ifnTraveoCommands.EnableWrite(_params);
            if (syscall_status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, "Write: Failed to set Write Enable Bit");
            }
        }

        /// <summary>
        /// Clears write enable after the range, and a non-OK status throws FlashProgramFail.
        /// </summary>
        public void EndRange(int[] rangeCrcs)
        {
            /* call syscall to disable (reset) the write enable bit */
            BriteroPsoc6ErrorCode syscall_status = this._ifnTraveoCommands.DisableWrite(_params);

            if (syscall_status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, "Write: Failed to reset Write Enable Bit");
            }
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();



        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }

    /// <summary>
    /// Follows the same flow as WorkFlashWriteOperation but for SFlash: SliceSize comes from
    /// SFlashRowSize, BeginWrite uses the write-row code and the SFlash DMA routine, and no bank
    /// offsets exist.
    /// </summary>
    [Serializable]
    public class SFlashWriteOperation : IConsumeDataV3
    {
        readonly System.Diagnostics.Stopwatch _timer;

        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private AlgoIfnTraveoData _ifnTraveoData;

        private IAlgoFpgaApi _api;

        public long SliceSize { get; set; }
        public bool Optional => true;

        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return (_enabled);
            }
            set
            {
                _enabled = value;
            }
        }

        public string Name => "Program";

        public bool ModifiesDevice => true;

        public bool RunSerial => false;

        public SFlashWriteOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters,
            AlgoIfnTraveoData ifnTraveoData, string name)
        {
            _params = parameters;
            _ifnTraveoData = ifnTraveoData;
            _api = api;
            _timer = new System.Diagnostics.Stopwatch();
            SliceSize = _params.SFlashRowSize;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
        }

        /// <summary>
        /// The offset is SliceOffset times SliceSize alone, so row size 0x200 and SliceOffset 2
        /// give 0x400.
        /// </summary>
        public void BeginWrite(IMultiSlice slice)
        {
            /* Write data to CPYPsoc6SramScratchAddress */
            MbApiResponse response = _params.AlgoSwdDesignTraveo.SWD_WriteBlockBriteroPsoc6DmaSflash((uint)(slice.SliceOffset * SliceSize),
                (uint)slice.Length, AlgoIfnTraveoConstants.MXS40_SROMAPI_WRITEROW_CODE, _ifnTraveoData.BriteroPsoc6EntranceExamSramScratchAddress,
                _ifnTraveoData.AddressMemBaseIpc, _ifnTraveoData.AddressIpcIntrStruct, _ifnTraveoData.OffsetIpcStructLockStatus, _ifnTraveoData.IpcId);
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, response.ResponseString);
            }
        }

        /// <summary>
        /// Same wait and error handling as the work flash write.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {
            MbApiResponse response = _params.AlgoSwdDesignTraveo.SWD_WaitBlockDma();
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, response.ResponseString);
            }
        }

        /// <summary>
        /// Sets write enable for the whole SFlash range, and failure throws FlashProgramFail.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            /* call syscall to enable (set) the write enable bit */
            BriteroPsoc6ErrorCode syscall_status = this._ifnTraveoCommands.EnableWrite(_params);
            if (syscall_status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, "Write: Failed to set Write Enable Bit");
            }
        }

        public void EndRange(int[] rangeCrcs)
        {
            /* call syscall to disable (reset) the write enable bit */
            BriteroPsoc6ErrorCode syscall_status = this._ifnTraveoCommands.DisableWrite(_params);

            if (syscall_status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                throw new ViperException(ErrorCodes.FlashProgramFail, "Write: Failed to reset Write Enable Bit");
            }
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }
    /// <summary>
    /// Acts as a repeat-data consumer. RepeatData and RepeatLength expose one page of 0xFF bytes,
    /// BeginWrite asks the device to verify the slice's flash by DMA, and EndWrite then waits on
    /// block DMA.
    /// </summary>
    [Serializable]
    public class FlashBlankCheckOperation : IRepeatDataV3
    {
        private SwdIfnTraveoParameters _params;

        private AlgoIfnTraveoCommands _ifnTraveoCommands;

        private long _pageSize;
        private uint _flashOffset;
        private string _flashName;


        public uint PosOffset;
        public uint NegOffset;
        private IAlgoFpgaApi _api;

        /// <summary>
        /// The buffer is created after _pageSize is set because its length is the page size, and
        /// every byte is then 0xFF. A pageSize of 0 gives an empty buffer.
        /// </summary>
        public FlashBlankCheckOperation(IAlgoFpgaApi api, SwdIfnTraveoParameters parameters, uint pageSize,
                                        uint flashOffset, string name, uint posOffset, uint negOffset)
        {
            _params = parameters;
            _api = api;
            _flashOffset = flashOffset;
            _flashName = name;
            _ifnTraveoCommands = _params.IfnTraveoCommands;
            PosOffset = posOffset;
            NegOffset = negOffset;
            enabled = true;
            _pageSize = pageSize;

            buffer = new byte[_pageSize];
            Array.Fill(buffer, (byte)0xFF);
        }

        public bool Optional => true;

        bool enabled = true;
        public bool Enabled { get => enabled; set => enabled = value; }
        public string Name => "BlankCheck";

        public bool ModifiesDevice => false;

        public long SliceSize
        {
            get { return _pageSize; }

        }

        /// <summary>
        /// The setters of RepeatLength and RepeatData ignore their value, so both always report the
        /// page built by the constructor.
        /// </summary>
        public long RepeatLength { get => _pageSize; set{ } }

        byte[] buffer;
        public byte[] RepeatData { get => buffer; set { } }




        /// <summary>
        /// The offset is SliceOffset times SliceSize plus PosOffset minus NegOffset, with no flash
        /// start added. For example, page 0x200, SliceOffset 1 and PosOffset 0x1000 give 0x1200.
        /// </summary>
        public void BeginWrite(IMultiSlice slice)
        {
            BriteroPsoc6ErrorCode res = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint offset = (uint)(slice.SliceOffset * SliceSize);
            uint row = 0;
            uint sErrorId = 0;
            offset += PosOffset;
            offset -= NegOffset;

            res = _ifnTraveoCommands.VerifyFlashDma(_params, offset, (uint)slice.Length);
            if(res != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                uint level1Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L1;
                uint level2Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L2;
                uint level3Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L3;
                uint level4Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L4;

                // sErrorId and row are still 0 here, so every non-OK result throws
                // FlashBlankCheckFail. The message shows row 0 and syscall error 0 next to the
                // layer errors.
                if (sErrorId == 0)
                {
                    throw new ViperException(ErrorCodes.FlashBlankCheckFail, $" DUT{_params.DutId} - Verify Main Flash at Row #: {row}. SysCall error: 0x{sErrorId:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)level1Error}, Application level-2 error: {(BriteroPsoc6ErrorCode)level2Error}, Application level-3 error: {(BriteroPsoc6ErrorCode)level3Error}, Application level-4 error: {(BriteroPsoc6ErrorCode)level4Error}");
                }
            }
        }

        /// <summary>
        /// Failure here raises FlashBlankCheckFail rather than FlashProgramFail.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {
            MbApiResponse response = _params.AlgoSwdDesignTraveo.SWD_WaitBlockDma();
            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.FlashBlankCheckFail, response.ResponseString);
            }
        }

        /// <summary>
        /// Same CSW auto-increment switch as FlashReadOperation, and EndRange turns auto-increment
        /// off again.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue |
                SwdRegisterBits.SWD_AP_CSW_32BIT | SwdRegisterBits.SWD_AP_CSW_ADDRINC);
        }

        public void EndRange(int[] rangeCrcs)
        {
            _params.AlgoSwdDesignTraveo.SWD_Write32(SwdCommand.SWD_AP_CSW_WR, _params.ApCswInitValue |
                SwdRegisterBits.SWD_AP_CSW_32BIT);
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();



        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }
}
