/*
 * Brings a device up over SWD and confirms it is the expected part. Run loads byte code into the
 * MicroBlaze, checks the startup handshake, sends the flag value and switches the debug port from
 * JTAG to SWD. It then checks the silicon ID against the configured family and silicon IDs, reads
 * the unique ID and prints one register. Each failing step throws a ViperException, so later steps
 * run only after earlier ones succeed. The remaining IRun members return fixed values.
 */
using System;

using AlgoFoundation;

using AlgoPhy;

using DataIO.Viper.DriverInterface.Driver;

using ViperExceptions;


namespace AlgoIfnTraveo
{
    [Serializable]
    public class AlgoIfnTraveoInitCheckSiliconId : IRun
    {
        private readonly VhdlMB3_V03Api _api;
        private SwdIfnTraveoParameters _params;
        private AlgoIfnTraveoCommands _ifnTraveoCommands;
        private AlgoIfnTraveoData _ifnTraveoData;
        /// <summary>
        /// Chooses the value SetTalvenorFlag sends in Run. It defaults to false, which sends 0.
        /// </summary>
        private bool _talvenorAlgoFlag;

        private bool _enabled = true;


        public AlgoIfnTraveoInitCheckSiliconId( VhdlMB3_V03Api api, SwdIfnTraveoParameters parameter, AlgoIfnTraveoData ifnTraveoData,
                                                AlgoIfnTraveoCommands ifnTraveoCommands, bool talvenorAlgoFlag = false)
        {
            _api = api;
            _params = parameter;
            _ifnTraveoCommands = ifnTraveoCommands;
            _ifnTraveoData = ifnTraveoData;
            _talvenorAlgoFlag = talvenorAlgoFlag;
        }

        public void Run()
        {
            MicroBlazeHandler.LoadByteCode(_params.AlgoSwdDesignTraveo, _api);

            // The handshake follows the byte code load. A result of 0 passes, while 1 and any
            // other value throw with different messages.
            uint handshakeResult = _params.AlgoSwdDesignTraveo.HandshakeWithMbCodeAtStartup();

            if (handshakeResult == 1)
            {
                throw new ViperException(ErrorCodes.InitConSwdFail, " MB - ByteCode did not start up. ");
            }
            else if (handshakeResult != 0)
            {
                throw new ViperException(ErrorCodes.InitConSwdFail, " MB - ByteCode did not react to handshake. ");
            }

            /* send over the value _talvenorAlgoFlag for BootRomState_NVL*/
            _params.AlgoSwdDesignTraveo.SetTalvenorFlag(_talvenorAlgoFlag ? 0x125A34A5u : 0);

            // Runs after the flag is sent. A failed response throws PowerCycleFail with the
            // device's response text rather than InitConSwdFail.
            MbApiResponse responseFromApp = _params.AlgoSwdDesignTraveo.SwitchJtagToSwdForBriteroPSoC6(0xA);

            if (responseFromApp.Fail)
            {
                throw new ViperException(ErrorCodes.PowerCycleFail, $" DUT{_params.DutId} -  SWD init error from device: {responseFromApp.ResponseString}");
            }

            //Read Silicon ID
            byte[] actSiliconId = { (byte)((_params.FamilyId & 0xFF00) >> 8), (byte)(_params.FamilyId & 0xFF), (byte)((_params.SiliconId & 0xFF00) >> 8), (byte)(_params.SiliconId & 0xFF) };
            uint errCode;   
            uint readStatus;
            // actSiliconId holds the expected ID high byte first: FamilyId 0x1234 and SiliconId
            // 0xABCD give {0x12, 0x34, 0xAB, 0xCD}, and bits above 16 in either field are dropped.
            // errCode receives the syscall error that the message shows if the check fails.
            BriteroPsoc6ErrorCode res = _ifnTraveoCommands.CheckSiliconID(_params, actSiliconId, _ifnTraveoData, out errCode);
            if (res != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                // The combined result code is masked with each of the L1 to L4 thresholds so the
                // message lists the error reported at each layer.
                uint level1Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L1;
                uint level2Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L2;
                uint level3Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L3;
                uint level4Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L4;
                throw new ViperException(ErrorCodes.InitConSwdFail, $" DUT{_params.DutId} -  Read Silicon ID. SysCall error: 0x{errCode:X8}, Application level-1 error: {(BriteroPsoc6ErrorCode)level1Error}, Application level-2 error: {(BriteroPsoc6ErrorCode)level2Error}, Application level-3 error: {(BriteroPsoc6ErrorCode)level3Error}, Application level-4 error: {(BriteroPsoc6ErrorCode)level4Error}");
            }

            //This is BriteRoSoc6-specific - read the Unique ID
            res= _ifnTraveoCommands.ReadUniqueId(_params, _ifnTraveoData);
            // Runs only after the silicon ID check returned ERROR_OK. It uses the same layer
            // breakdown, but its message carries no syscall code.
            if (res != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                uint level1Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L1;
                uint level2Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L2;
                uint level3Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L3;
                uint level4Error = (uint)res & (uint)BriteroPsoc6ErrorCodesThreshold.L4;
                throw new ViperException(ErrorCodes.InitConSwdFail, $" DUT{_params.DutId} -  Read Unique ID. Application level-1 error: {(BriteroPsoc6ErrorCode)level1Error}, Application level-2 error: {(BriteroPsoc6ErrorCode)level2Error}, Application level-3 error: {(BriteroPsoc6ErrorCode)level3Error}, Application level-4 error: {(BriteroPsoc6ErrorCode)level4Error}");
            }

            // Reads the flash configuration register for logging; the printed value comes from the
            // errCode out parameter.
            readStatus = _ifnTraveoCommands.ReadIO(_params, 0x40240000, out errCode, false);
            Console.WriteLine(" Flash Configuration Register @ 0x40240000 = {0:X8}", errCode);
        }

        /// <summary>
        /// Validate and Test return false and the data hooks below return null, so this class does
        /// its work only in Run.
        /// </summary>
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Reports the step as not optional, and ModifiesDevice below reports it as not changing
        /// the device.
        /// </summary>
        public bool Optional
        {
            get { return false; }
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
            get
            {
                return "Read Silicon ID";
            }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();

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

        public string Put(string cmd)
        {
            return null;
        }
    }
}
