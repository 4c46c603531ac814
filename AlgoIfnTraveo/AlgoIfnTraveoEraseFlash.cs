/*
 * Erases main and work flash as one IRun step: it enables flash writes, erases main flash and then
 * work flash sector by sector through AlgoIfnTraveoCommands, and disables writes again. The first
 * step that does not return ERROR_OK ends the sequence and becomes one ViperException. The
 * remaining interface members return fixed values.
 */
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;

namespace AlgoIfnTraveo
{
    [System.Serializable]
    public class AlgoIfnTraveoEraseFlash : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// All four come from the constructor; the data object is handed to both erase calls.
        /// </summary>
        private readonly IAlgoFpgaApi _api;
        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private AlgoIfnTraveoData _ifnTraveoData;
        /// <summary>
        /// Backs Enabled and starts as true.
        /// </summary>
        private bool _enabled = true;


        public AlgoIfnTraveoEraseFlash(IAlgoFpgaApi api, SwdIfnTraveoParameters parameter, AlgoIfnTraveoData ifnTraveoData, AlgoIfnTraveoCommands ifnTraveoCommands)
        {
            _api = api;
            _params = parameter;
            _ifnTraveoData = ifnTraveoData;
            _ifnTraveoCommands = ifnTraveoCommands;
        }

        #region IRun Members

        public void Run()
        {
            // Every path assigns status before reaching TheEnd, so this initial value is never
            // reported.
            BriteroPsoc6ErrorCode status = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint sysCallCode = 0;


            // enable flash programming
            status = _ifnTraveoCommands.EnableWrite(_params);
            // Each failure jumps straight to TheEnd and skips every later step, DisableWrite
            // included.
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                goto TheEnd;
            }

            // Erase Main Flash Area
            status = _ifnTraveoCommands.EraseMainFlashBySector(_params, _ifnTraveoData, out sysCallCode);
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                goto TheEnd;
            }

            // Erase Work Flash Area
            status = _ifnTraveoCommands.EraseWorkFlashBySector(_params, _ifnTraveoData, out sysCallCode);
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                goto TheEnd;
            }

            // disable flash programming
            status = _ifnTraveoCommands.DisableWrite(_params);
            // A failure here is reported with the system-call code left by the work-flash erase,
            // which succeeded.
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                goto TheEnd;
            }

            status = BriteroPsoc6ErrorCode.ERROR_OK;

        // Run returns normally only when all four steps returned ERROR_OK.
        TheEnd:
            if (status != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The error code is split into bit fields. 0x7C000000 is level 1, 0x03F00000 level
                // 2, 0x000FF800 level 3 and 0x7FF level 4, and each field is named separately in
                // the message.
                // sysCallCode is whatever the last erase call set, or 0 if write enable failed
                // before any erase ran.
                throw new ViperExceptions.ViperException(ErrorCodes.NVM_ERASE_ALL_FAILED,
                    $" DUT:{_params.DutId} - Erase Flash. SysCall error: 0x{sysCallCode:X8}, " +
                    "Application level-1 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L1) +
                    ", Application level-2 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L2) +
                    ", Application level-3 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L3) +
                    ", Application level-4 error: " + (BriteroPsoc6ErrorCode)((uint)status & (uint)BriteroPsoc6ErrorCodesThreshold.L4));
            }

        }

        #endregion

        #region IOperation Members

        /// <summary>
        /// Returns false and adds nothing to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Reports false, while the write and verify operations report true.
        /// </summary>
        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get { return _enabled; }

            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Erase Flash"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }


        #endregion

        #region IDriverTest Members

        /// <summary>
        /// Returns false without running anything.
        /// </summary>
        [ViperDataDrivenProperty(Label = "Test Driver", Type = PropertyType.Repair)]
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        #endregion

        #region Unimplemented Methods

        /// <summary>
        /// Each of these four methods returns null and ignores its argument.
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

        public string Put(string cmd)
        {
            return null;
        }

        #endregion

    }
}
