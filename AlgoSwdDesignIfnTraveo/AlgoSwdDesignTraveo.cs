/*
 * Runs SWD operations on a target through code behind _api, using a mailbox of 32-bit words at the
 * MbRegister offsets. Each operation writes its parameter words first and its MbCommands code into
 * MB_COMMAND_WORD last, because that write starts the work. It then polls MB_COMMAND_WORD,
 * MB_STATUS_WORD or both until a BriteroPsoc6SwdErrorCode status appears or a retry count runs
 * out. Non-DMA block reads and verifies stage data in shared memory from 0x3000, packed
 * little-endian. The DMA write and verify methods only start a command and return, so
 * SWD_WaitBlockDma is what collects their result.
 */
using System;

using AlgoPhy;
using DataIO.Logger;
using System.Threading;
using System.IO;

namespace AlgoSwdDesignIfnTraveo
{
    public class AlgoSwdDesignTraveo :  IMicroBlaze
    {
        /// <summary>
        /// Static, so all instances share it; this class writes only Info and Error lines through
        /// it.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Every register read and write, and the DMA read, go through this object. The class keeps
        /// no other state, so all command and status state lives on the far side of it.
        /// </summary>
        private readonly VhdlMB3_V03Api _api;



        /// <summary>
        /// SwitchJtagToSwdForBriteroPSoC6 writes this into MB_PARAM_A; if that call fails,
        /// MB_DEBUG_SWDID is read back for the error text.
        /// </summary>
        public const uint CY_PSOC6_SWD_ID = 0x6BA02477;


        /// <summary>
        /// Byte offsets of mailbox words, 4 apart because each holds one 32-bit value. HS_CODE1 and
        /// HS_CODE2 are not offsets but values expected in MB_STATUS_WORD during
        /// HandshakeWithMbCodeAtStartup.
        /// </summary>
        public class MbRegister
        {
            public const uint MB_STATUS_WORD = 0x0;
            public const uint MB_COMMAND_WORD = 0x4;
            public const uint MB_DATA_LENGTH = 0x8;
            public const uint MB_ADDRESS = 0xC;
            public const uint MB_DATA = 0x10;
            public const uint MB_MEM_BASE_IPC = 0x14;
            public const uint MB_IPC_INT_STRUCT = 0x18;
            public const uint MB_IPC_STRUCT_LOCK_STATUS_OFFSET = 0x1C;
            public const uint MB_CALL_SROM_API = 0x20;
            public const uint MB_SRAM_SCRATCH_ADDR = 0x24;
            public const uint MB_SRAM_IPC_ID = 0x28;
            public const uint MB_PARAM_A = 0x38;
            public const uint MB_PARAM_B = 0x3C;
            public const uint MB_PARAM_C = 0x40;
            public const uint MB_PARAM_D = 0x44;
            public const uint MB_PARAM_E = 0x48;
            public const uint MB_PARAM_F = 0x4C;
            public const uint MB_DEBUG_1 = 0x50;
            public const uint MB_DEBUG_2 = 0x54;
            public const uint MB_DEBUG_3 = 0x58;
            public const uint MB_DEBUG_4 = 0x5C;
            public const uint MB_DEBUG_5 = 0x60;
            public const uint MB_DEBUG_6 = 0x64;
            public const uint MB_DEBUG_7 = 0x68;
            public const uint MB_DEBUG_8 = 0x6C;
            public const uint MB_DEBUG_Addr = 0x70;
            public const uint MB_DEBUG_Data = 0x74;
            public const uint MB_DEBUG_SWDID = 0x78;
            public const uint MB_CRC_VALUE = 0x7C;
            public const uint MB_TALVENOR_FLAG = 0x80;

            /// <summary>
            /// HandshakeWithMbCodeAtStartup expects HS_CODE1 before it writes the INIT command (15)
            /// and HS_CODE2 after.
            /// </summary>
            public const uint HS_CODE1 = 0x120055AA;
            public const uint HS_CODE2 = 0x6700AA55;
        }



        /// <summary>
        /// Values written to MB_COMMAND_WORD. The write starts the command, so each method puts
        /// every parameter word in place before it.
        /// </summary>
        public class MbCommands
        {
            /// <summary>
            /// SWD_Write32 and SWD_Read32 use these two codes; both then wait through
            /// WaitCommandExecution.
            /// </summary>
            public const uint SWD_WRITE = 0x1;
            public const uint SWD_READ = 0x2;
            public const uint SWD_COMPARE = 0x3;

            //-- Traveo 
            public const uint SWD_INIT_BRITERO_PSOC6 = 0x11;
            public const uint SWD_COMPARE_BLK_BRITERO_PSOC6 = 0x12;
            public const uint SWD_READ_BLK_BRITERO_PSOC6 = 0x13;

            public const uint SWD_WRITE_IO_BRITERO_PSOC6 = 0x18;
            public const uint SWD_READ_IO_BRITERO_PSOC6 = 0x19;
            public const uint SWD_CALL_SROM_API = 0x1A;
            public const uint SWD_PROGRAM_FLASH_PSOC6 = 0x1B;

            //-- Ripple DMA 
            public const uint SWD_READ_BRITERO_PSOC6_DMA = 0x20;
            public const uint SWD_VERIFY_BRITERO_PSOC6_DMA = 0x21;
            /// <summary>
            /// SWD_WriteBlockBriteroPsoc6DmaMflash, ...Wflash and ...Sflash set identical registers
            /// and differ only in which of these three codes they write.
            /// </summary>
            public const uint SWD_WRITE_BRITERO_PSOC6_DMA_MFLASH = 0x22;
            public const uint SWD_WRITE_BRITERO_PSOC6_DMA_WFLASH = 0x23;
            public const uint SWD_WRITE_BRITERO_PSOC6_DMA_SFLASH = 0x24;
            public const uint SWD_VERIFY_DMA_DWORD = 0x30;
        }


        /// <summary>
        /// Values read from MB_STATUS_WORD. Codes 0 to 4 end the wait in WaitCommandExecution.
        /// SWD_UNPROCESSED is the value SWD_VerifyBlockBriteroPsoc6 and
        /// SWD_CallSromApi_BriteroPsoc6 treat as a command not yet handled.
        /// </summary>
        public enum BriteroPsoc6SwdErrorCode : uint
        {
            SWD_OK = 0x0,
            SWD_ACK_WAIT = 0x1,
            SWD_ACK_FAULT = 0x2,
            SWD_ACK_NONE = 0x3,
            SWD_ACK_OTHER = 0x4,
            SWD_PARITY = 0x5,
            SWD_TIMEOUT = 0x6,
            SWD_TIMEOUT1 = 0x7,
            SWD_TIMEOUT2 = 0x8,
            SWD_TIMEOUT3 = 0x9,
            SWD_FAILURE = 0xA,
            /// <summary>
            /// SWD_VerifyBlockBriteroPsoc6 treats this status as a data mismatch and reads its
            /// details from MB_PARAM_C to MB_PARAM_E.
            /// </summary>
            SWD_CMP_BLK = 0xB,
            SWD_RETRIES1 = 0xC,
            SWD_RETRIES2 = 0xD,
            SWD_UNEXPECTED_ID = 0xE,
            SWD_VERIFY_FAIL = 0xF,
            SWD_UNPROCESSED = 0xE000,
        }

        /// <summary>
        /// The api is kept for the life of the instance, and every method depends on it. The
        /// constructor itself makes no call on it.
        /// </summary>
        public AlgoSwdDesignTraveo(VhdlMB3_V03Api api)
        {
            _api = api;
        }


        public byte[] GetByteCode()
        {
            // Returns the VSwdTraveo resource bytes exactly as the generated resource accessor
            // supplies them.
            return Properties.Resources.VSwdTraveo;
        }


        //--------------------------------------------------------
        // WaitCommandExecution()
        // : Wait until MB completes Algorithm Task 
        //--------------------------------------------------------
        private uint WaitCommandExecution()
        {


            uint regVal = 1;                                    // Initial Invalid Value
            // Up to 100 back-to-back reads with no sleep, waiting for MB_COMMAND_WORD to drop to
            // 0. If it never does, the last nonzero read is returned below in place of a status.
            for(int i=0;i<100;i++)
            {
                regVal = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD, false);         // Wait Until MB Resets the Command 
                if (regVal == 0x0) break;
            }
            if(regVal !=0x00)
            {
                Logger.Info(" !!! WaitCommandExecution - MB did not reset the CMD:{0:X} !!! ", regVal);
                // The leftover command value is returned where callers expect a status. Every such
                // value is nonzero, so none of them is mistaken for SWD_OK.
                return regVal;
            }

            // Up to 10000 polls. Passes with i from 0 to 100 read back-to-back. Each later pass
            // that misses sleeps 1 ms, so the wait tops out near 9.9 s plus read time.
            for (int i = 0; i < 10000; i++)
            {
                regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD, false);
                // Only statuses 0 to 4 end the loop early. Any other value, such as
                // SWD_UNPROCESSED or a timeout code, keeps it polling, and the last such value is
                // returned when the count runs out.
                if (regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_OK ||
                    regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_ACK_WAIT ||
                    regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_ACK_FAULT ||
                    regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_ACK_NONE ||
                    regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_ACK_OTHER)
                    break;

                if (i > 100) Thread.Sleep(1);
            }
            return regVal;
        }




        //--------------------------------------------------------
        // SWD_Write32()
        // : Write 32bit data via SWD 
        //--------------------------------------------------------
        public uint SWD_Write32(uint reqPacket, uint dataPacket)
        {
            // Parameters go in before the command word, since writing MB_COMMAND_WORD starts the
            // transaction.
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(dataPacket, MbRegister.MB_PARAM_B);
            _api.MBWriteMemory(MbCommands.SWD_WRITE, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            // The result is the WaitCommandExecution status. Nothing else is read back for a
            // write.
            return WaitCommandExecution();

        }



        //--------------------------------------------------------
        // SWD_Read32()
        // : Read 32bit data via SWD 
        //--------------------------------------------------------
        public uint SWD_Read32(uint reqPacket, out uint pReadData32, Boolean debug = false)
        {
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.SWD_READ, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            uint statusRegVal = WaitCommandExecution();

            // MB_DATA is read whatever the status, so pReadData32 is meaningful only when SWD_OK
            // is returned.
            pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);
            if (debug) Logger.Info(" Status:{0:X} - Send CMD:0x{1:X8} - Return Value:{2:X8} ", statusRegVal, reqPacket, pReadData32);
            return statusRegVal;
        }




        //--------------------------------------------------------
        // SetTalvenorFlag()
        // : AIS_A mode is single access by default, 
        //   Write this flag to continue AHB_AP transfer 
        //--------------------------------------------------------
        public void SetTalvenorFlag(uint keyValue)
        {
            // Only stores the key in MB_TALVENOR_FLAG. No command word is written and nothing is
            // polled.
            _api.MBWriteMemory(keyValue, MbRegister.MB_TALVENOR_FLAG);
        }




        //--------------------------------------------------------
        // HandshakeWithMbCodeAtStartup()
        // : Confirm if MB Code is Running by Checking Reset Value 
        //   Write back to INIT to Trigger Connect_Target via SWD
        //--------------------------------------------------------
        public uint HandshakeWithMbCodeAtStartup()
        {
            // Return value: 1 means HS_CODE1 was not seen in 10 reads, 2 means HS_CODE2 was not
            // seen after INIT, and 0 means both steps passed and the command word was cleared.
            uint regVal = 1;                                    // Initial Invalid Value
            // Ten reads with no delay, so HS_CODE1 must already be showing almost at once for this
            // step to pass.
            for(int i=0;i<10;i++)
            {
                regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (regVal == MbRegister.HS_CODE1) break;
            }
            if(regVal != MbRegister.HS_CODE1)
            {
                return 1;
            }

            // INIT is written as the literal 15, which is not among the MbCommands values.
            _api.MBWriteMemory(15, MbRegister.MB_COMMAND_WORD);                  // MB Command = INIT(15) 

            for(int i=0;i<10;i++)
            {
                regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (regVal == MbRegister.HS_CODE2) break;
            }

            if(regVal != MbRegister.HS_CODE2)
            {
                return 2;
            }
            // Clearing the command word happens only on success. After failure 2 the command word
            // is left holding 15.
            _api.MBWriteMemory(0, MbRegister.MB_COMMAND_WORD);
            return 0;
        }



        //--------------------------------------------------------
        // SwitchJtagToSwd() 
        //--------------------------------------------------------
        public MbApiResponse SwitchJtagToSwdForBriteroPSoC6(uint swdClockSpeed = 10)
        {
            // Fail starts false and is set true only when the init status differs from SWD_OK.
            MbApiResponse apiResponse = new MbApiResponse() { Fail = false };


            _api.MBWriteMemory(CY_PSOC6_SWD_ID, MbRegister.MB_PARAM_A);
            // swdClockSpeed is passed through unchanged; the default is 10.
            _api.MBWriteMemory(swdClockSpeed, MbRegister.MB_PARAM_B);

            _api.MBWriteMemory(MbCommands.SWD_INIT_BRITERO_PSOC6, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            uint regVal = WaitCommandExecution();
            if (regVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                // These four registers are read only to be printed in ResponseString. Nothing here
                // interprets them.
                uint regValC = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                uint regValD = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                uint regValE = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                uint regValID = _api.MBReadMemory(MbRegister.MB_DEBUG_SWDID);
                Logger.Info(" #### SWD Error Status {0:X} on SwitchJtagToSwdForBriteroPSoC6 ", regVal);
                apiResponse.ResponseString = string.Format(" #### SWD Error Status on WriteIO: Status:0x{0:X}, C:0x{1:X}, D:0x{2:X}, E:0x{3:X}, ID:0x{4:X}", regVal, regValC, regValD, regValE, regValID);
                apiResponse.Fail = true;
            }
            else
            {
                apiResponse.ResponseString = " #### Init SWD pass: ";
            }
            return apiResponse;
        }




        //--------------------------------------------------------
        // SWD_ReadIO_BriteroPsoc6()
        // : Read IO based on the given address 
        //--------------------------------------------------------
        public uint SWD_ReadIO_BriteroPsoc6(uint reqPacket, ref uint pReadData32, Boolean debug)
        {
            uint statusRegVal = 1;
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.SWD_READ_IO_BRITERO_PSOC6, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            // Polls MB_STATUS_WORD only, not MB_COMMAND_WORD: up to 100 reads with a 5 ms sleep
            // after each miss, about 500 ms. Only SWD_OK ends the loop early, so an error status
            // keeps it polling to the end and is then returned.
            for (int i = 0; i < 100; i++)
            {
                statusRegVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (statusRegVal == (uint)BriteroPsoc6SwdErrorCode.SWD_OK) break;
                Thread.Sleep(5);
            }

            if (statusRegVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                Logger.Info(" #### SWD Error Status on ReadIO:{0:X}  ", statusRegVal);
            }

            // Read on every path, so the ref value is always overwritten, even when the status is
            // not SWD_OK.
            pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);
            if (debug) Logger.Info(" ReadIO() - Status:{0:X} - Send CMD:0x{1:X8} - Return Value:{2:X8} ", statusRegVal, reqPacket, pReadData32);
            return statusRegVal;
        }


        //--------------------------------------------------------
        // SWD_ReadBlockBriteroPsoc6()
        // : Additional logic is applied for MB maximum memory limit 
        //--------------------------------------------------------

        public uint SWD_ReadBlockBriteroPsoc6(uint reqPacket, byte[] buffer, uint offset, uint length)
        {


            uint regVal = 1;
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            // Fixed shared-memory base. The copy loop below reads from the same 0x3000, so the two
            // must change together.
            _api.MBWriteMemory(0x00003000, MbRegister.MB_ADDRESS);           // Read Data location - Start Addr in Shared memory (0x0000_3000)
            // length is in bytes. The copy loop below steps through it 4 at a time.
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.SWD_READ_BLK_BRITERO_PSOC6, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            // Same bounded wait as in SWD_ReadIO_BriteroPsoc6: up to 100 reads, 5 ms apart, and
            // only SWD_OK ends it early.
            for (int i = 0; i < 100; i++)
            {
                regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_OK) break;
                Thread.Sleep(5);
            }
            if (regVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                Logger.Info(" #### SWD Error Status {0:X} on Read - FlashAddress: 0x{1:X8}, Offset: 0x{2:X8}  ", regVal, reqPacket, offset);
            }
            else
            {
                // On success, copies word by word, least significant byte first: a word 0x44332211
                // lands as 0x11, 0x22, 0x33, 0x44 at buffer[offset] to buffer[offset+3]. The loop
                // steps by 4, so a length of 6 still copies two words and writes buffer[offset+7].
                // The buffer must therefore hold offset plus length rounded up to a multiple of 4,
                // or an IndexOutOfRangeException is thrown. On failure the buffer is left
                // untouched.
                for (uint i = 0; i < length; i += 4)
                {
                    uint word = _api.MBReadMemory(0x3000 + i, false);                  // Start Address 0x3000 - Draw Data From Shared Memory 
                    buffer[offset + i] = ((byte)(word >> 0));
                    buffer[offset + i + 1] = ((byte)(word >> 8));
                    buffer[offset + i + 2] = ((byte)(word >> 16));
                    buffer[offset + i + 3] = ((byte)(word >> 24));
                }
            }

            return regVal;

        }



        //--------------------------------------------------------
        // SWD_ReadBlockBriteroPsoc6Dma()
        // : Read a block via DMA transfer 
        //--------------------------------------------------------
        public uint SWD_ReadBlockBriteroPsoc6Dma(uint startAddress, uint length, byte[] data)
        {

            // No staging at 0x3000 here: address and length go to the MB code, and the data
            // arrives through StartReadDmaTransfer.
            _api.MBWriteMemory(startAddress, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.SWD_READ_BRITERO_PSOC6_DMA, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            
            // Called only after the command word is written, so the MB code already holds its
            // command when the transfer starts.
            _api.StartReadDmaTransfer(data, (int)length);
            
            // Status is read once, right after StartReadDmaTransfer returns, with no polling. The
            // result is MB_STATUS_WORD at that moment.
            uint regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
            
            if (regVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                Logger.Info(" #### SWD Error Status {0:X} on Read - FlashAddress: 0x{1:X8}, length: 0x{2:X8}  ", regVal, startAddress, length);
            }

            return regVal;
        }


        //--------------------------------------------------------
        // SWD_WriteIO_BriteroPSoc6()
        // : Write to the entry address 
        //--------------------------------------------------------
        public uint SWD_WriteIO_BriteroPSoc6(uint addrPacket, uint dataPacket, Boolean debug)
        {
            if (debug) Logger.Info(" WriteIO Address:0x{0:X8}, Data:0x{1:X8}  ", addrPacket, dataPacket);
            uint statusRegVal = 1;
            _api.MBWriteMemory(addrPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(dataPacket, MbRegister.MB_PARAM_B);
            _api.MBWriteMemory(MbCommands.SWD_WRITE_IO_BRITERO_PSOC6, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            // Up to 100 reads with no sleep between them, far shorter than the 5 ms-per-try wait
            // in SWD_ReadIO_BriteroPsoc6. Only SWD_OK ends it early.
            for (int i = 0; i < 100; i++)
            {
                statusRegVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (statusRegVal == (uint)BriteroPsoc6SwdErrorCode.SWD_OK) break;
            }
            if (statusRegVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                // These reads run only on failure, pass true as the second argument, and keep no
                // result.
                _api.MBReadMemory(MbRegister.MB_DEBUG_8, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Addr, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Data, true);
                Logger.Info(" #### SWD Error Status = {0:X} on WriteIO: Address:0x{1:X8}, Data:0x{2:X8}  ", statusRegVal, addrPacket, dataPacket);
            }

            return statusRegVal;
        }



        //--------------------------------------------------------
        // SWD_VerifyBlockBriteroPsoc6()
        // : Additional logic is applied for MB maximum memory limit 
        //--------------------------------------------------------

        public MbApiResponse SWD_VerifyBlockBriteroPsoc6(uint reqPacket, byte[] buffer, uint offset, uint length)
        {
            // Fail and ResponseString keep whatever the MbApiResponse constructor gives them
            // unless a failure branch below sets them.
            MbApiResponse apiResponse = new MbApiResponse();
            uint regVal = 1;
            _api.MBWriteMemory(reqPacket, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(0x3000, MbRegister.MB_ADDRESS);           // Compare Data location - Start Addr in Shared memory (0x0000_3000)
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);

            // Packs each 4 bytes little-endian, the reverse of SWD_ReadBlockBriteroPsoc6: bytes
            // 0x11, 0x22, 0x33, 0x44 become 0x44332211 at 0x3000 + i. The same rounded-up buffer
            // size rule holds. All words are written before the command word, since that write
            // starts the compare.
            for (uint i = 0; i < length; i += 4)
            {
                uint word = buffer[offset + i];
                word += (uint)(buffer[offset + i + 1] << 8);
                word += (uint)(buffer[offset + i + 2] << 16);
                word += (uint)(buffer[offset + i + 3] << 24);
                _api.MBWriteMemory(word, (uint)(0x3000 + i));                  // Start Address 0x3000 - Source Data To Shared Memory 
            }


            _api.MBWriteMemory(MbCommands.SWD_COMPARE_BLK_BRITERO_PSOC6, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
            // Sleeps 5 ms before each read and stops on the first status other than
            // SWD_UNPROCESSED. If the status is still SWD_UNPROCESSED after 100 tries (about 500
            // ms), it falls to the generic error branch.
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(5);
                regVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (regVal != (uint)BriteroPsoc6SwdErrorCode.SWD_UNPROCESSED) break;            // 0xE000 indicates that command has not been processed yet by MB Algorithm Code
            }
            // Mismatch details: MB_PARAM_C holds the actual word, MB_PARAM_D the expected word and
            // MB_PARAM_E the address.
            if (regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_CMP_BLK)
            {
                uint actual = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                uint expected = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                uint address = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                Logger.Error("Verify Fail - Expected:0x{0:X8}, Actual:0x{1:X8}, Address:0x{2:X8}", expected, actual, address);
                apiResponse.ResponseString = String.Format("Verify Fail - Expected:0x{0:X8}, Actual:0x{1:X8}, Address:0x{2:X8}", expected, actual, address);
                apiResponse.Fail = true;
                return apiResponse;
            }
            else if (regVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                // Any other status that is not SWD_OK ends here. Reads from the four registers
                // below keep no result, and the status, address and offset go into ResponseString.
                Logger.Info(" #### SWD Error Status {0} on Verify - Address: 0x{1:X8}, Offset: 0x{2:X8} ", regVal, reqPacket, offset);
                _api.MBReadMemory(MbRegister.MB_DEBUG_8, true);
                _api.MBReadMemory(MbRegister.MB_DATA, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Addr, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Data, true);
                apiResponse.ResponseString = string.Format(" #### SWD Error Status {0:X} on Verify - Address: 0x{1:X8}, Offset: 0x{2:X8} ", regVal, reqPacket, offset);
                apiResponse.Fail = true;
                return apiResponse;

            }
            return apiResponse;
        }

        /// <summary>
        /// Starts the DMA compare and returns at once with a response it never changes. The outcome
        /// has to be collected with SWD_WaitBlockDma.
        /// </summary>
        public MbApiResponse SWD_VerifyBlockBriteroPsoc6Dma(uint address, uint length)
        {
            MbApiResponse apiResponse = new MbApiResponse();

            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.SWD_VERIFY_BRITERO_PSOC6_DMA, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 
        
            return apiResponse;
        }

        /// <summary>
        /// Same as SWD_VerifyBlockBriteroPsoc6Dma except for the SWD_VERIFY_DMA_DWORD command code.
        /// The result likewise comes from SWD_WaitBlockDma.
        /// </summary>
        public MbApiResponse SWD_VerifyBlockBriteroPsoc6DmaDword(uint address, uint length)
        {
            MbApiResponse apiResponse = new MbApiResponse();
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.SWD_VERIFY_DMA_DWORD, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            return apiResponse;
        }

        /// <summary>
        /// Writes address and length plus the same six call registers as
        /// SWD_CallSromApi_BriteroPsoc6, then starts the command and returns. The returned response
        /// is never changed; errors show up only through SWD_WaitBlockDma.
        /// </summary>
        public MbApiResponse SWD_WriteBlockBriteroPsoc6DmaMflash(uint address, uint length, uint callIdAndParams, uint sRamAddress, uint ipcBase, uint ipcInterruptStruct, uint ipcLockStatusOffset, uint ipcId)
        {
            MbApiResponse apiResponse = new MbApiResponse();
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(callIdAndParams, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(sRamAddress, MbRegister.MB_SRAM_SCRATCH_ADDR);
            _api.MBWriteMemory(ipcBase, MbRegister.MB_MEM_BASE_IPC);
            _api.MBWriteMemory(ipcInterruptStruct, MbRegister.MB_IPC_INT_STRUCT);
            _api.MBWriteMemory(ipcLockStatusOffset, MbRegister.MB_IPC_STRUCT_LOCK_STATUS_OFFSET);
            _api.MBWriteMemory(ipcId, MbRegister.MB_SRAM_IPC_ID);

            _api.MBWriteMemory(MbCommands.SWD_WRITE_BRITERO_PSOC6_DMA_MFLASH, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            return apiResponse;

        }


        /// <summary>
        /// Identical to the Mflash variant except for the SWD_WRITE_BRITERO_PSOC6_DMA_WFLASH
        /// command code.
        /// </summary>
        public MbApiResponse SWD_WriteBlockBriteroPsoc6DmaWflash(uint address, uint length, uint callIdAndParams, uint sRamAddress, uint ipcBase, uint ipcInterruptStruct, uint ipcLockStatusOffset, uint ipcId)
        {
            MbApiResponse apiResponse = new MbApiResponse();
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(callIdAndParams, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(sRamAddress, MbRegister.MB_SRAM_SCRATCH_ADDR);
            _api.MBWriteMemory(ipcBase, MbRegister.MB_MEM_BASE_IPC);
            _api.MBWriteMemory(ipcInterruptStruct, MbRegister.MB_IPC_INT_STRUCT);
            _api.MBWriteMemory(ipcLockStatusOffset, MbRegister.MB_IPC_STRUCT_LOCK_STATUS_OFFSET);
            _api.MBWriteMemory(ipcId, MbRegister.MB_SRAM_IPC_ID);

            _api.MBWriteMemory(MbCommands.SWD_WRITE_BRITERO_PSOC6_DMA_WFLASH, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            return apiResponse;

        }


        /// <summary>
        /// Identical to the Mflash variant except for the SWD_WRITE_BRITERO_PSOC6_DMA_SFLASH
        /// command code.
        /// </summary>
        public MbApiResponse SWD_WriteBlockBriteroPsoc6DmaSflash(uint address, uint length, uint callIdAndParams, uint sRamAddress, uint ipcBase, uint ipcInterruptStruct, uint ipcLockStatusOffset, uint ipcId)
        {
            MbApiResponse apiResponse = new MbApiResponse();
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length, MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(callIdAndParams, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(sRamAddress, MbRegister.MB_SRAM_SCRATCH_ADDR);
            _api.MBWriteMemory(ipcBase, MbRegister.MB_MEM_BASE_IPC);
            _api.MBWriteMemory(ipcInterruptStruct, MbRegister.MB_IPC_INT_STRUCT);
            _api.MBWriteMemory(ipcLockStatusOffset, MbRegister.MB_IPC_STRUCT_LOCK_STATUS_OFFSET);
            _api.MBWriteMemory(ipcId, MbRegister.MB_SRAM_IPC_ID);

            _api.MBWriteMemory(MbCommands.SWD_WRITE_BRITERO_PSOC6_DMA_SFLASH, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            return apiResponse;

        }

        /// <summary>
        /// Collects the result of a DMA command started by one of the methods above, using
        /// WaitCommandExecution and its bounded waits.
        /// </summary>
        public MbApiResponse SWD_WaitBlockDma()
        {
            uint regVal = 0;
            // Starts as a failure, so Fail ends up false only when the status is SWD_OK.
            MbApiResponse apiResponse = new MbApiResponse() { Fail = true, ResponseString = "DMA Operation in Progress" };
            regVal = WaitCommandExecution();
            if (regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                apiResponse.ResponseString = "pass";
                apiResponse.Fail = false;
            }
            else if (regVal == (uint)BriteroPsoc6SwdErrorCode.SWD_ACK_WAIT)
            {
                // SWD_ACK_WAIT is reported as a data mismatch: MB_PARAM_C actual, D expected, E
                // address and F mask.
                uint actual = _api.MBReadMemory(MbRegister.MB_PARAM_C);
                uint expected = _api.MBReadMemory(MbRegister.MB_PARAM_D);
                uint address = _api.MBReadMemory(MbRegister.MB_PARAM_E);
                uint mask = _api.MBReadMemory(MbRegister.MB_PARAM_F);

                apiResponse.ResponseString = String.Format("Operation Fail - Expected:0x{0:X8}, Actual:0x{1:X8}, Address:0x{2:X8}, Mask:0x{3:X8}", expected, actual, address, mask);
                apiResponse.Fail = true;
            }
            else
            {
                // Any other result, including a leftover command value or a status that outlasted
                // the poll, is reported as a timeout. The same four registers are read with true
                // as the second argument.
                uint regValC = _api.MBReadMemory(MbRegister.MB_PARAM_C, true);
                uint regValD = _api.MBReadMemory(MbRegister.MB_PARAM_D, true);
                uint regValE = _api.MBReadMemory(MbRegister.MB_PARAM_E, true);
                uint regValP = _api.MBReadMemory(MbRegister.MB_PARAM_F, true);

                apiResponse.ResponseString = String.Format("Operation TimeOut Fail status:{0} - Expected:0x{1:X8}, Actual:0x{2:X8}, Address:0x{3:X8}, Mask:0x{4:X}", regVal, regValD, regValC, regValE, regValP);
                apiResponse.Fail = true;
            }

            return apiResponse;
        }


        public uint GetCrc32ValueFromFpga()
        {
            // Returns MB_CRC_VALUE as it stands. Nothing here starts or waits for anything, so the
            // value is whatever the register holds at this read.
            return _api.MBReadMemory(MbRegister.MB_CRC_VALUE);
        }


        //-----------------------------------------------------------
        // SWD_CallSromApi_BriteroPsoc6()
        // : Call SROM APIs including SysCall, Chipdata, etc
        //-----------------------------------------------------------

        public uint SWD_CallSromApi_BriteroPsoc6(uint callIdAndParams, uint sRamAddress, uint ipcBase, uint ipcInterruptStruct, uint ipcLockStatusOffset, out uint pReadData32, uint ipcId, Boolean debug)
        {
            // Seeds MB_DEBUG_1 to MB_DEBUG_7 with fixed values before the call. The readout on
            // failure can then be compared against them to see which ones changed.
            _api.MBWriteMemory(0x11345678, MbRegister.MB_DEBUG_1);
            _api.MBWriteMemory(0x22345678, MbRegister.MB_DEBUG_2);
            _api.MBWriteMemory(0x33345678, MbRegister.MB_DEBUG_3);
            _api.MBWriteMemory(0x44345678, MbRegister.MB_DEBUG_4);
            _api.MBWriteMemory(0x55345678, MbRegister.MB_DEBUG_5);
            _api.MBWriteMemory(0x66345678, MbRegister.MB_DEBUG_6);
            _api.MBWriteMemory(0x77345678, MbRegister.MB_DEBUG_7);

            bool failed = false;
            uint statusRegVal = 1;
            // The six call parameters go in before the command word that starts the call.
            _api.MBWriteMemory(callIdAndParams, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(sRamAddress, MbRegister.MB_SRAM_SCRATCH_ADDR);
            _api.MBWriteMemory(ipcBase, MbRegister.MB_MEM_BASE_IPC);
            _api.MBWriteMemory(ipcInterruptStruct, MbRegister.MB_IPC_INT_STRUCT);
            _api.MBWriteMemory(ipcLockStatusOffset, MbRegister.MB_IPC_STRUCT_LOCK_STATUS_OFFSET);
            _api.MBWriteMemory(ipcId, MbRegister.MB_SRAM_IPC_ID);
            _api.MBWriteMemory(MbCommands.SWD_CALL_SROM_API, MbRegister.MB_COMMAND_WORD);       // Start SWD Transaction in MB 

            // Up to 5000 passes. While MB_COMMAND_WORD is nonzero the loop spins without sleeping.
            // Once it reads 0, the status is read, and only SWD_UNPROCESSED leads to a 5 ms sleep,
            // so the sleeping is bounded at 5000 × 5 ms = 25 s.
            for (int i = 0; i < 5000; i++)
            {
                uint regVal = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);          // Wait Until MB Resets the Command 
                if (regVal == 0x00)
                {
                    statusRegVal = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                    if (statusRegVal != (uint)BriteroPsoc6SwdErrorCode.SWD_UNPROCESSED) break;
                    Thread.Sleep(5);
                }
            }

            // If the command word never cleared, statusRegVal keeps its start value 1, which
            // differs from SWD_OK, so that case also lands here.
            if (statusRegVal != (uint)BriteroPsoc6SwdErrorCode.SWD_OK)
            {
                Logger.Info(" SWD_CallSromApi_BriteroPsoc6 - End of Loop - Print debug info ");
                // These reads pass true as the second argument and keep no result. They cover the
                // seeded debug words, MB_DEBUG_8, MB_DATA and the debug address and data words.
                _api.MBReadMemory(MbRegister.MB_DEBUG_1, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_2, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_3, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_4, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_5, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_6, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_7, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_8, true);
                _api.MBReadMemory(MbRegister.MB_DATA, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Addr, true);
                _api.MBReadMemory(MbRegister.MB_DEBUG_Data, true);

                failed = true;
                Logger.Info(" #### SWD Error Status on Call SROM API:{0:X}  ", statusRegVal);
            }

            // Read on every path, so pReadData32 holds the call's result only when SWD_OK is
            // returned.
            pReadData32 = _api.MBReadMemory(MbRegister.MB_DATA);

            // The line is logged on failure or when debug is requested.
            if (failed || debug)
            {
                Logger.Info(" Status:{0:X} - Send CMD:0x{1:X8} - Return Value:{2:X8} ", statusRegVal, callIdAndParams, pReadData32);
            }
            return statusRegVal;
        }
        //--------------------------------------------------------
        // WriteBufferToLogFile()
        // : Write each line of the buffer to the log 
        //--------------------------------------------------------

        public void WriteBufferToLogFile(byte[] buffer)
        {
            // The stream wraps the given array; a null buffer makes the MemoryStream constructor
            // throw ArgumentNullException.
            using (Stream stream = new MemoryStream(buffer))
            {

                // StreamReader decodes as UTF-8 unless a byte order mark says otherwise. ReadLine
                // splits on \n, \r or \r\n, and an empty buffer logs nothing.
                using (var streamReader = new StreamReader(stream))
                {
                    String line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        Logger.Info("{0} ", line);
                    }
                }
            }
        }
    }

}
