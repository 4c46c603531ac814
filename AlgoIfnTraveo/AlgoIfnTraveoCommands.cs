/*
 * Drives a device over a debug link: raw word reads and writes, SROM system calls through an SRAM
 * scratch area, flash erase, program, read and verify, eFuse reads and blows, a silicon-ID check
 * and entrance-exam processing. WriteIO, ReadIO and CallSromApi form the lowest layer, and the
 * other methods turn a nonzero link status into a layered error code by OR-ing a step-specific
 * code with GetLevel1ErrorCode's result or with the code returned from below. Most SROM commands
 * put their arguments in the scratch area, whose address GetPartialContentsOfEntranceExam parses
 * from the entrance-exam payload into the data object. eFuse sections are built from ReadFuseByte
 * and BlowFuseBit, one byte or one bit per system call. The raw 32-bit result of the last system
 * call is handed back through a data32 out parameter.
 */
using System;
using AlgoPhy;
using System.Globalization;

namespace AlgoIfnTraveo
{
    /// <summary>
    /// Issues the debug-link and SROM syscalls for one device. Every step returns a layered
    /// BriteroPsoc6ErrorCode and passes the raw syscall result out through data32.
    /// </summary>
    [Serializable]
    public class AlgoIfnTraveoCommands
    {
        /// <summary>
        /// Shared device settings. CallSromApi reads its IPC addresses and IPC id from this field,
        /// and DoSectorErase takes the scratch address from it. Methods that have a parameter with
        /// the same name use that parameter instead, because it shadows this field inside them.
        /// </summary>
        public AlgoIfnTraveoData BriteroPsoc6Data;

        /// <summary>
        /// A system call result counts as success when its top four bits, selected by this mask,
        /// equal 0xA. The lower bits carry the call's own data, such as the fuse byte in
        /// ReadFuseByte or the ID fields in CheckSiliconID.
        /// </summary>
        private const uint SysCallStatusMask = 0xF0000000;
        private const uint SysCallStatusSucceeded = 0xA0000000;

        /// <summary>
        /// Written to both flash safety registers by EnableWrite and DisableWrite, then read back
        /// and compared to confirm that the register took the value.
        /// </summary>
        private const uint FlashWriteEnable = 1;
        private const uint FlashWriteDisable = 0;

        /// <summary>
        /// Bytes per SROM flash block. ProgramFlash sends one 512-byte slice per call, and
        /// ReadFlash, VerifyFlash and ReadUniqueId each move this many bytes per transfer.
        /// </summary>
        private const uint SromBlockSize = 512;

        /// <summary>
        /// Byte offsets and lengths of the eFuse sections: secure hash at 20 to 35, hash zeros at
        /// 38, dead access restrict at 39 to 40, secure access restrict at 41 to 42, life-cycle
        /// stage at 43 and customer data at 64 to 127. The same offsets index
        /// eFuseSectionFromHexFileInBytes, so that array needs at least 128 bytes for the
        /// Array.Copy calls not to throw.
        /// </summary>
        private const byte EFuseSecureHashOffset = 20;
        private const byte EFuseSecureHashSize = 16;
        private const byte EFuseHashZerosOffset = 38;
        private const byte EFuseHashZerosSize = 1;
        private const byte EFuseDeadAccessRestrictOffset = 39;
        private const byte EFuseDeadAccessRestrictSize = 2;
        private const byte EFuseSecureAccessRestrictOffset = 41;
        private const byte EFuseSecureAccessRestrictSize = 2;
        private const byte EFuseLifeCycleStageOffset = 43;
        private const byte EFuseLifeCycleStageSize = 1;
        private const byte EFuseCustomerDataOffset = 64;
        private const byte EFuseCustomerDataSize = 64;


        /// <summary>
        /// The object given here supplies the IPC settings for every SROM call and the scratch
        /// address used by DoSectorErase.
        /// </summary>
        public AlgoIfnTraveoCommands(AlgoIfnTraveoData briteroPsoc6Data)
        {
            BriteroPsoc6Data = briteroPsoc6Data;
        }


        /// <summary>
        /// Maps a raw link status from the SWD layer to a level-1 error code. The values 0x1 to 0xE
        /// and 0xE000 each have their own code. Any other value, zero included, gives
        /// L1_ERROR_UNKNOWN, so callers only call this after finding a nonzero status. Callers OR
        /// the result into a higher-level code: status 6 while writing the flash address in
        /// ProgramFlash becomes L3_ERROR_PROGRAM_FLASH_START_ADDRESS |
        /// L1_ERROR_FPGA_INTERNAL_SWD_TIMEOUT.
        /// </summary>
        public BriteroPsoc6ErrorCode GetLevel1ErrorCode(uint swdErrorCode)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.L1_ERROR_UNKNOWN;

            switch (swdErrorCode)
            {
                case 0x1:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_WAIT;
                    break;

                case 0x2:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_FAULT;
                    break;

                case 0x3:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_NONE;
                    break;

                case 0x4:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_ACK_OTHER;
                    break;

                case 0x5:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT;
                    break;

                case 0x6:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_FPGA_INTERNAL_SWD_TIMEOUT;
                    break;

                case 0x7:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_IPC_ACQUIRE_SWD_TIMEOUT;
                    break;

                case 0x8:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_TIMEOUT;
                    break;

                case 0x9:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_TIMEOUT;
                    break;

                case 0xA:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_JTAGTOSWD_SWD_FAILURE;
                    break;

                case 0xB:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_READ_COMPARE_FLASH_BLOCK_SWD_CMP_BLK;
                    break;

                case 0xC:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_LOCK_STATUS_SWD_RETRIES;
                    break;

                case 0xD:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_IPC_POLL_SROM_API_STATUS_SWD_RETRIES;
                    break;

                case 0xE000:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNPROCESSED;
                    break;

                case 0xE:
                    retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_UNEXPECTED_ID;
                    break;

                default:
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Writes one 32-bit word through the SWD layer with no retry and returns its raw link
        /// status, which is 0 on success. Callers map nonzero values with GetLevel1ErrorCode.
        /// </summary>
        public uint WriteIO(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint addr32, uint data32, bool debug = false)
        {
            return SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_WriteIO_BriteroPSoc6(addr32, data32, debug);
        }


        /// <summary>
        /// Reads one 32-bit word and retries only on a parity-bit status, giving up after three
        /// attempts in total. The returned status and data32 both come from the last attempt. After
        /// three parity failures the status is still the parity code, and data32 holds whatever
        /// that attempt left.
        /// </summary>
        public uint ReadIO(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint addr32, out uint data32, bool debug = false)
        {
            uint retValue = 0;
            uint data = 0;
            uint retryCounter = 0;

            do
            {
                // Cleared on each pass so a failed attempt does not carry the previous attempt's
                // word forward into data32.
                data = 0;
                retValue = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_ReadIO_BriteroPsoc6(addr32, ref data, debug);
                retryCounter++;

                // Each parity retry is logged to the console with its attempt number, starting at
                // 1.
                if (retValue == (uint)BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT)
                {
                    Console.WriteLine(" Parity Bit Error during ReadIO. Retry attempt {0}", retryCounter);
                }
            }
            while (retValue == (uint)BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT && retryCounter < 3);

            data32 = data;
            return retValue;
        }


        /// <summary>
        /// Runs one SROM system call. callIdAndParams is either a complete call word, as in
        /// ReadFuseByte, or the scratch address when the arguments were first written into SRAM, as
        /// in ProgramFlash. A parity-bit status is retried, up to three attempts. The final status
        /// becomes ERROR_OK for zero, L1_ERROR_SWD_PARITY_BIT if parity still failed, or
        /// GetLevel1ErrorCode's mapping otherwise. ERROR_OK only means the link worked, so callers
        /// still check data32 with IsSystemCallStatusSuccess.
        /// </summary>
        public BriteroPsoc6ErrorCode CallSromApi(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                             uint callIdAndParams,
                                             uint sramAddr,
                                             bool debug,
                                             out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lData = 0;
            uint lErrorCode = 0;
            uint retryCounter = 0;

            data32 = 0;

            do
            {
                // Reset on each pass, as in ReadIO, so a failed attempt leaves no stale result.
                lData = 0;

                // The IPC base, interrupt structure, lock-status offset and IPC id all come from
                // the BriteroPsoc6Data field, never from a parameter.
                lErrorCode = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_CallSromApi_BriteroPsoc6(callIdAndParams,
                                                                sramAddr,
                                                                BriteroPsoc6Data.AddressMemBaseIpc,
                                                                BriteroPsoc6Data.AddressIpcIntrStruct,
                                                                BriteroPsoc6Data.OffsetIpcStructLockStatus,
                                                                out lData,
                                                                BriteroPsoc6Data.IpcId,
                                                                debug);

                retryCounter++;

                if (lErrorCode == (uint)BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT)
                {
                    Console.WriteLine(" Parit Bit Error during SROM API. Retry attempt {0}", retryCounter);
                }
            }
            while (lErrorCode == (uint)BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT && retryCounter < 3);

            // This branch is reached with the parity status only after all three attempts failed.
            if (lErrorCode == (uint) BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT)
            {
                retValue = BriteroPsoc6ErrorCode.L1_ERROR_SWD_PARITY_BIT;
            }
            else if (lErrorCode != 0)
            {
                retValue = GetLevel1ErrorCode(lErrorCode);
            }
            else
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            // data32 is the device's raw result word from the last attempt. It is set even when
            // the status is an error.
            data32 = lData;

            return retValue;
        }

        /// <summary>
        /// Returns true when bits 28 to 31 of the result word are 0xA, whatever the lower bits are.
        /// For example, 0xA0001234 passes, while 0xF0000001 and 0x00000000 fail. The parameters
        /// object is not used.
        /// </summary>
        public bool IsSystemCallStatusSuccess(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint data32)
        {
            bool retValue = false;
            if ((data32 & SysCallStatusMask) == SysCallStatusSucceeded)
                retValue = true;

            return retValue;
        }

        /// <summary>
        /// Reads three fixed addresses for the console log, then reads CPUSS_PROTECTION once more.
        /// Only that last read's status decides the result, and data32 ends up holding the last
        /// value read.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadProtectionStage(SwdIfnTraveoParameters SwdIfnTraveoParameters, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            const bool bDebug = false;

            // The address literals here feed only the console output. Their statuses are
            // overwritten by the next read.
            uint status = ReadIO(SwdIfnTraveoParameters, 0x40210500, out data32, bDebug);
            Console.WriteLine(" CPU Protection State @ 0x40210500 = {0}", data32);

            status = ReadIO(SwdIfnTraveoParameters, 0x402020C4, out data32, bDebug);
            Console.WriteLine(" CPU Protection State @ 0x402020C4 = {0}", data32);

            status = ReadIO(SwdIfnTraveoParameters, AlgoIfnTraveoConstants.CPUSS_PROTECTION, out data32, bDebug);
            Console.WriteLine(" CPU Protection State @ 0x402C082B = {0}", data32);

            status = ReadIO(SwdIfnTraveoParameters, AlgoIfnTraveoConstants.CPUSS_PROTECTION, out data32, bDebug);

            if (status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READING_CPUSS_PROTECTION;
            }
            else
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Check requested Silicon Id - the read-out value is compared to
        /// the given one and will return in case of an unexpected value
        /// </summary>
        public BriteroPsoc6ErrorCode CheckSiliconID(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                byte[] HexID,
                                                AlgoIfnTraveoData BriteroPsoc6Data,
                                                out uint data32
                                               )
        {
            // Runs two SROM calls through the scratch area. The SILID call supplies the family ID
            // and revision, and the second call word supplies the silicon ID bytes. Each call must
            // pass both the link check and IsSystemCallStatusSuccess, and the TYPE0 or TYPE1 error
            // codes say which call failed. The decoded fields are stored into the BriteroPsoc6Data
            // parameter before the comparison, so they are filled in even when the chip does not
            // match.
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lData = 0;
            uint lData2 = 0;

            data32 = 0;
            uint sysCallType0 = AlgoIfnTraveoConstants.MXS40_SROMAPI_SILID_CODE;
            retValue = CallSromApi(SwdIfnTraveoParameters, sysCallType0, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData);
            // data32 reports the first result here. It is overwritten by the second call's result
            // once that call runs.
            data32 = lData;

            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE0 | retValue;
            }
            else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE0_SYSCALL_FAILURE;
            }
            else
            {
                // Reached only when the first call succeeded at both levels, so a TYPE1 error code
                // means the first call passed.
                uint sysCallType1 = 0x00000101;
                retValue = CallSromApi(SwdIfnTraveoParameters, sysCallType1, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData2);
                data32 = lData2;

                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE1 | retValue;
                }
                else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData2))
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID_TYPE1_SYSCALL_FAILURE;
                }
                else
                {
                    // Worked example: lData = 0xA0213456 gives family ID 2 = 0x56, family ID 1 =
                    // 0x34, major revision 2 and minor revision 1. lData2 = 0xA000E2A5 gives
                    // silicon ID low byte 0xA5 and high byte 0xE2.
                    byte chipFamilyId2 = (byte)(lData & 0x000000FF);                    // The Family ID Byte 2 of the selected device
                    byte chipFamilyId1 = (byte)((lData & 0x0000FF00) >> 8);             // The Family ID Byte 1 of the selected device
                    byte chipRevisionMajor = (byte)((lData & 0x00F00000) >> 20);        // The silicon Major revision for the selected Device
                    byte chipRevisionMinor = (byte)((lData & 0x000F0000) >> 16);        // minor revision
                    byte chipSiliconIDLoByte = (byte)(lData2 & 0x000000FF);             // The Lo byte of the silicon ID
                    byte chipSiliconIDHiByte = (byte)((lData2 & 0x0000FF00) >> 8);      // The Hi byte of the silicon ID

                    BriteroPsoc6Data.chipFamilyID[0] = chipFamilyId1;
                    BriteroPsoc6Data.chipFamilyID[1] = chipFamilyId2;
                    BriteroPsoc6Data.chipRevisionMajor[0] = chipRevisionMajor;
                    BriteroPsoc6Data.chipRevisionMinor[0] = chipRevisionMinor;
                    BriteroPsoc6Data.chipSiliconIDHiLo[0] = chipSiliconIDHiByte;
                    BriteroPsoc6Data.chipSiliconIDHiLo[1] = chipSiliconIDLoByte;
                    // Packs a lookup key with the silicon ID high byte in bits 24 to 31, the low
                    // byte in bits 16 to 23, the major revision in bits 12 to 15 and the minor
                    // revision in bits 8 to 11. The lowest byte is always zero. With the example
                    // values above the key is 0xE2A52100.
                    BriteroPsoc6Data.chipSiliconID = ((lData2 & 0xFF00) << 16) | 
                                            ((lData2 & 0xFF) << 16) | 
                                            ((lData & 0xF00000) >> 8) | 
                                            ((lData & 0xF0000) >> 8);

                    // A missing table entry is logged and sets a placeholder description. It does
                    // not fail the check.
                    bool found = AlgoIfnTraveoConstants.IdToDeviceDescription.TryGetValue(BriteroPsoc6Data.chipSiliconID, out string deviceDescription);

                    if (!found)
                    {
                        Logger.Info(" chipSiliconID: 0x{0:X8} - No entry in 'IdToDeviceDescription' found", BriteroPsoc6Data.chipSiliconID);
                        BriteroPsoc6Data.BriteroPsoc6DeviceDescription = "Device Information not available!";
                    }
                    else
                    {
                        BriteroPsoc6Data.BriteroPsoc6DeviceDescription = deviceDescription;
                    }

                    // Only the family ID and silicon ID bytes are compared, in the order HexID[0]
                    // to HexID[3], so HexID needs at least four bytes. A different revision never
                    // makes the check fail.
                    if (chipFamilyId1 != HexID[0] || chipFamilyId2 != HexID[1] || chipSiliconIDHiByte != HexID[2] || chipSiliconIDLoByte != HexID[3])
                    {
                        Logger.Info(" Expected: 0x{0:X2}-{1:X2}-{2:X2}-{3:X2} - From Chip: 0x{4:X2}-{5:X2}-{6:X2}-{7:X2}",
                                                               HexID[0], HexID[1], HexID[2], HexID[3],
                                                               chipFamilyId1, chipFamilyId2, chipSiliconIDHiByte, chipSiliconIDLoByte);
                        // Both raw result words are logged next to the call words that produced
                        // them, which is why lData and lData2 are kept separate.
                        Logger.Error(" CheckSiliconID: Register 0x{0:X8} - Value 0x{1:X8}", sysCallType0, lData);
                        Logger.Error(" CheckSiliconID: Register 0x{0:X8} - Value 0x{1:X8}", sysCallType1, lData2);
                        retValue = BriteroPsoc6ErrorCode.ERROR_CHECK_SILICON_ID;
                    }
                    else
                        retValue = BriteroPsoc6ErrorCode.ERROR_OK;
                   
                }
            }
            return retValue;
        }

        /// <summary>
        /// Try to read the unique id from the device which is in virgin state.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadUniqueId(SwdIfnTraveoParameters swdIfnTraveoParameters, AlgoIfnTraveoData briteroPsoc6Data)
        {
            // Reads one 512-byte block at the parameter object's unique-ID address into a local
            // buffer. It then copies the first chipUniqueID.Length bytes into the data object, so
            // Array.Copy throws if chipUniqueID is longer than 512. Any read failure becomes
            // ERROR_READ_UNIQUE_ID with no level-1 detail.
            byte[] lData = new byte[SromBlockSize];

            BriteroPsoc6ErrorCode retValue = ReadFlash(swdIfnTraveoParameters, swdIfnTraveoParameters.AddressChipUniqueId, 0, lData);

            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_UNIQUE_ID;
            }
            else
            {
                Array.Copy(lData, briteroPsoc6Data.chipUniqueID, briteroPsoc6Data.chipUniqueID.Length);
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;
            }

            return retValue;
        }


        /// <summary>
        /// Sets the main-flash safety register and then the work-flash safety register to
        /// FlashWriteEnable, reading each back after the write. A failed write, a failed read or a
        /// read-back value other than 1 stops at that register. In each case it returns
        /// L3_ERROR_ERASE_SECTOR_FLASH_SROM_API OR-ed with the mapped link status.
        /// </summary>
        public BriteroPsoc6ErrorCode EnableWrite(SwdIfnTraveoParameters parameters)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // Main flash is handled first. If it fails, the work-flash register is left untouched.
            uint Status = WriteIO(parameters, parameters.AddressFlashCMainFlashSafety, FlashWriteEnable);

            if ( Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            uint data32;
            Status = ReadIO(parameters, parameters.AddressFlashCMainFlashSafety, out data32);

            // A value mismatch after a clean read leaves Status at 0, so the level-1 part of the
            // returned code is L1_ERROR_UNKNOWN.
            if (Status != 0 || data32 != FlashWriteEnable)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            Status = WriteIO(parameters, parameters.AddressFlashCWorkFlashSafety, FlashWriteEnable);
            if ( Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            Status = ReadIO(parameters, parameters.AddressFlashCWorkFlashSafety, out data32);

            if (Status != 0 || data32 != FlashWriteEnable)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        /// <summary>
        /// Mirrors EnableWrite with FlashWriteDisable. It uses the same register order, the same
        /// read-back check expecting 0 and the same error codes.
        /// </summary>
        public BriteroPsoc6ErrorCode DisableWrite(SwdIfnTraveoParameters parameters)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            uint Status = WriteIO(parameters, parameters.AddressFlashCMainFlashSafety, FlashWriteDisable);

            if (Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            uint data32;
            Status = ReadIO(parameters, parameters.AddressFlashCMainFlashSafety, out data32);

            if (Status != 0 || data32 != FlashWriteDisable)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            Status = WriteIO(parameters, parameters.AddressFlashCWorkFlashSafety, FlashWriteDisable);
            if (Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            Status = ReadIO(parameters, parameters.AddressFlashCWorkFlashSafety, out data32);

            if (Status != 0 || data32 != FlashWriteDisable)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(Status);
                return retValue;
            }

            return BriteroPsoc6ErrorCode.ERROR_OK;
        }

        /// <summary>
        /// Erase all flash of the device (currently using sectored erase)
        /// </summary>
        public BriteroPsoc6ErrorCode EraseMainFlashBySector(SwdIfnTraveoParameters parameters, AlgoIfnTraveoData data, out uint data32)
        {
            // Walks the main flash from MainFlashStartAddress, erasing MainFlashLargeSectorCount
            // large sectors and then MainFlashSmallSectorCount small ones. For example, start S,
            // two large sectors of 0x8000 and one small sector of 0x2000 erase S, S + 0x8000 and S
            // + 0x10000. The first failing sector ends the walk, and data32 is the last raw
            // syscall result. With both counts zero, nothing is sent and ERROR_OK is returned.
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            data32 = 0;

            UInt32 Address = parameters.MainFlashStartAddress;

            // Erase large sectors first, then all small sectors

            for (UInt32 i = 0; i < parameters.MainFlashLargeSectorCount; i++, Address += parameters.MainFlashLargeSectorSize)
            {
                // DoSectorErase returns the raw link status and reports the SROM result through
                // retValue, so a syscall failure with a clean link status ends the loop too.
                uint Status = DoSectorErase(parameters, data, Address, out retValue, out data32);
                if (Status != 0 || retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    return retValue;
            }

            // Address is not reset here, so the small sectors start where the large ones ended.
            for (UInt32 i = 0; i < parameters.MainFlashSmallSectorCount; i++, Address += parameters.MainFlashSmallSectorSize)
            {
                uint Status = DoSectorErase(parameters, data, Address, out retValue, out data32);
                if (Status != 0 || retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    return retValue;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Performs the same walk as EraseMainFlashBySector over the work flash, using the
        /// WorkFlash start address, counts and sizes from the parameter object.
        /// </summary>
        public BriteroPsoc6ErrorCode EraseWorkFlashBySector(SwdIfnTraveoParameters parameters, AlgoIfnTraveoData data, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            data32 = 0;

            UInt32 Status;
            UInt32 Address = parameters.WorkFlashStartAddress;

            // Erase large sectors first, then all small sectors

            for (UInt32 i = 0; i < parameters.WorkFlashLargeSectorCount; i++, Address += parameters.WorkFlashLargeSectorSize)
            {
                // A nonzero link status and a failed SROM result both end the walk. The returned
                // code is DoSectorErase's retValue, which already carries the layered error.
                Status = DoSectorErase(parameters, data, Address, out retValue, out data32);
                if (Status != 0 || retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    return retValue;
            }


            // Continues from the address after the last large sector. The small-sector size then
            // sets the step.
            for (UInt32 i = 0; i < parameters.WorkFlashSmallSectorCount; i++, Address += parameters.WorkFlashSmallSectorSize)
            {
                Status = DoSectorErase(parameters, data, Address, out retValue, out data32);
                if (Status != 0 || retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    return retValue;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Erases one sector in three steps. The erase-sector code goes to scratch+0 and the sector
        /// address to scratch+4. CallSromApi then runs with the scratch address as the call word,
        /// so the device takes its arguments from SRAM. The scratch address comes from the
        /// BriteroPsoc6Data field, not from the data parameter. The return value is the status of
        /// the last WriteIO, which is 0 once the SROM call is reached, so the SROM outcome is
        /// visible only in retValue.
        /// </summary>
        private uint DoSectorErase(SwdIfnTraveoParameters parameters, AlgoIfnTraveoData data, UInt32 address, out BriteroPsoc6ErrorCode retValue, out uint data32)
        {
            retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            // If a WriteIO fails, the SROM call never runs and data32 reports this initial value.
            uint lData = 0xdead;

            uint lStatus = WriteIO(parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, AlgoIfnTraveoConstants.MXS40_SROMAPI_ERASESECTOR_CODE);

            if (0 != lStatus)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(lStatus);
            }
            else
            {
                lStatus = WriteIO(parameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, address);

                if (0 != lStatus)
                {
                    retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_ADDRESSED_TOBE_ERASED | GetLevel1ErrorCode(lStatus);
                }
                else
                {
                    retValue = CallSromApi(parameters,
                                            BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress,
                                            BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress,
                                            false,
                                            out lData);


                    // There are three outcomes: a link failure layered under
                    // ERROR_ERASE_FLASH_SECTOR, a result word whose status nibble is not 0xA, or
                    // success.
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_ERASE_FLASH_SECTOR | retValue;
                    }
                    else if (!IsSystemCallStatusSuccess(parameters, lData))
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE;
                    }
                    else
                        retValue = BriteroPsoc6ErrorCode.ERROR_OK;
                }
            }

            data32 = lData;

            return lStatus;
        }
        /// <summary>
        /// Erases flashSize / (mainFlashRowSize * mainFlashRowsPerSector) sectors from
        /// MEM_BASE_FLASH, using the same scratch layout as DoSectorErase. For example, flashSize
        /// 0x100000 with 512-byte rows and 64 rows per sector gives 0x8000-byte sectors and 32
        /// erases. The division truncates, so a trailing partial sector is not erased, and a
        /// flashSize below one sector erases nothing and returns ERROR_OK. A zero row size or row
        /// count throws DivideByZeroException. The scratch address comes from the BriteroPsoc6Data
        /// parameter.
        /// </summary>
        public BriteroPsoc6ErrorCode EraseFlashBySector(SwdIfnTraveoParameters SwdIfnTraveoParameters, AlgoIfnTraveoData BriteroPsoc6Data, uint flashSize, uint mainFlashRowSize, uint mainFlashRowsPerSector, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lStatus = 0;
            uint lData = 0;
            uint sectorSize = mainFlashRowSize * mainFlashRowsPerSector;
            uint noOfSectorToBeErased = flashSize / sectorSize;
            data32 = 0;
            for (uint i = 0; i < noOfSectorToBeErased; i++)
            {
                lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, AlgoIfnTraveoConstants.MXS40_SROMAPI_ERASESECTOR_CODE);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_FLASH_SROM_API | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }
                // Sector i starts i * sectorSize bytes past MEM_BASE_FLASH. The parameter object's
                // flash layout is not used here.
                uint sectorAddress = AlgoIfnTraveoConstants.MEM_BASE_FLASH + (i * sectorSize);
                lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, sectorAddress);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.L3_ERROR_ERASE_SECTOR_ADDRESSED_TOBE_ERASED | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }
                retValue = CallSromApi(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData);
                // data32 is updated after every call, so on exit it holds the result of the last
                // sector reached.
                data32 = lData;
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_ERASE_FLASH_SECTOR | retValue;
                    return retValue;
                }

                if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData))
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_SECTOR_ERASE_FLASH_SYSCALL_FAILURE;
                    return retValue;
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Programs one 512-byte slice of Data at FlashStartAddr through an SROM call whose
        /// arguments sit in the scratch area. The layout is: scratch+0 holds the Code word, +4 the
        /// constant NumBytes, +8 the flash address, +12 a pointer to the data, and +16 onward the
        /// 512 data bytes. The scratch region must therefore span at least 528 bytes. Each setup
        /// write has its own L3 code, so the failing step can be told apart.
        /// </summary>
        public BriteroPsoc6ErrorCode ProgramFlash(SwdIfnTraveoParameters SwdIfnTraveoParameters, AlgoIfnTraveoData BriteroPsoc6Data, uint FlashStartAddr, uint sliceNumber, byte[] Data, uint Code, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lStatus = 0;
            data32 = 0;

            // Code is the caller's SROM command word. It is written as given, without any check.
            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, Code);

            if (0 != lStatus)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_SROM_API | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            // Write #Bytes to Program high to low  

            uint NumBytes = 0x10106;

            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, NumBytes);

            if (0 != lStatus)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_DATA_AND_INTEGRITY_CHECK | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            // Write flash start address

            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 8, FlashStartAddr);

            if (0 != lStatus)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_START_ADDRESS | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            // Location where the data bytes are placed

            uint DataAddress = BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 16;

            // The pointer stored at +12 names the data area that starts directly after the four
            // argument words.
            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 12, DataAddress);

            if (0 != lStatus)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH_DATABYTE_LOCATION | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            // Fill in the data

            for (uint i = 0; i < SromBlockSize; i += 4)
            {
                // Slice sliceNumber starts at byte 512 * sliceNumber of Data, so Data needs at
                // least 512 * (sliceNumber + 1) bytes or the indexing throws. Four bytes are
                // packed little-endian: 0x11, 0x22, 0x33, 0x44 become the word 0x44332211, which
                // lands at DataAddress + i.
                uint uiData = ((uint)Data[(SromBlockSize * sliceNumber) + i + 3] << 24) +
                    ((uint)Data[(SromBlockSize * sliceNumber) + i + 2] << 16) +
                    ((uint)Data[(SromBlockSize * sliceNumber) + i + 1] << 8) +
                    ((uint)Data[(SromBlockSize * sliceNumber) + i]);

                lStatus = WriteIO(SwdIfnTraveoParameters, DataAddress + i, uiData);

                if (0 != lStatus)
                {
                    retValue = BriteroPsoc6ErrorCode.L3_ERROR_WRITEIO_NOTIFY_IPC_STRUCT | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }
            }

            uint data = 0;

            // As in the erase path, the call word is the scratch address itself, so the device
            // takes Code and the other arguments from SRAM.
            retValue = CallSromApi(SwdIfnTraveoParameters,
                                   BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress,
                                   BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out data);


            // data32 is set before the checks, so it carries the raw result even on failure.
            data32 = data;
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_PROGRAM_FLASH | retValue;
            }
            else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, data))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_FLASH_SYSCALL_FAILURE;
            }
            else
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Compares 512 bytes, starting at offset 0 of DataToBeVerified, with the device at
        /// FlashStartAddr through the SWD layer. Any reported failure becomes ERROR_VERIFY_FLASH
        /// with no finer cause.
        /// </summary>
        public BriteroPsoc6ErrorCode VerifyFlash(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint FlashStartAddr, byte[] DataToBeVerified)
        {
            MbApiResponse ReadBlockStatus = new MbApiResponse();
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            ReadBlockStatus = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_VerifyBlockBriteroPsoc6(FlashStartAddr,
                                    DataToBeVerified,
                                    0,
                                    SromBlockSize);

            if (ReadBlockStatus.Fail)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH;
                return retValue;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Gives the same pass or fail result as VerifyFlash, but for a caller-chosen length and
        /// through the SWD layer's DMA entry point. Only the address and length are passed from
        /// here, no expected data.
        /// </summary>
        public BriteroPsoc6ErrorCode VerifyFlashDma(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint FlashStartAddr, uint length)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            MbApiResponse ReadBlockStatus = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_VerifyBlockBriteroPsoc6Dma(FlashStartAddr, length);

            if (ReadBlockStatus.Fail)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH;
            }

            return retValue;
        }

        /// <summary>
        /// Works like VerifyFlashDma; only the SWD entry point differs.
        /// </summary>
        public BriteroPsoc6ErrorCode VerifyFlashDmaDword(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint FlashStartAddr, uint length)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            MbApiResponse ReadBlockStatus = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_VerifyBlockBriteroPsoc6DmaDword(FlashStartAddr, length);

            if (ReadBlockStatus.Fail)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_FLASH;
            }

            return retValue;
        }

        /// <summary>
        /// Reads one 512-byte block from FlashStartAddr into DataToBeRead, starting at offset. Any
        /// nonzero status becomes ERROR_READ_FLASH, and the raw status is dropped.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadFlash(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint FlashStartAddr, uint offset, byte[] DataToBeRead)
        {
            uint Status = 0;
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            Status = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_ReadBlockBriteroPsoc6(FlashStartAddr,
                                                                    DataToBeRead,
                                                                    offset ,
                                                                    SromBlockSize);
            if (Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_FLASH;
                return retValue;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads length bytes into data through the DMA entry point, with the same status handling
        /// as ReadFlash.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadFlashDma(SwdIfnTraveoParameters SwdIfnTraveoParameters, uint flashStartAddress, uint length, byte[] data)
        {
            uint Status = 0;
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            Status = SwdIfnTraveoParameters.AlgoSwdDesignTraveo.SWD_ReadBlockBriteroPsoc6Dma(flashStartAddress,
                                                                    length,
                                                                    data);
            if (Status != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_FLASH;
                return retValue;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads one eFuse byte with a single SROM call whose word is MXS40_SROMAPI_READ_FUSE_CODE
        /// plus byteAddr shifted left by 8; byte 43, for example, adds 0x2B00. No arguments are
        /// written to scratch beforehand, because the call word carries them all. On success the
        /// fuse value is the low byte of the result word. On any failure DataToBeRead stays 0,
        /// while data32 still holds the raw result.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadFuseByte(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                              AlgoIfnTraveoData BriteroPsoc6Data,
                                              uint byteAddr,
                                              out byte DataToBeRead,
                                              out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint sysCallType;
            uint lData = 0;

            DataToBeRead = 0;
            data32 = 0;
            sysCallType = AlgoIfnTraveoConstants.MXS40_SROMAPI_READ_FUSE_CODE;
            // The shifted address is added rather than OR-ed. With byteAddr below 256 it fills
            // only bits 8 to 15.
            sysCallType += byteAddr << 8;

            // data32 is reported before the checks, so callers can log it on failure too.
            retValue = CallSromApi(SwdIfnTraveoParameters, sysCallType, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData);
            data32 = lData;


            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_READ_EFUSE_BYTE | retValue;
            }
            else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_BYTE_SYSCALL_FAILURE;
            }
            else
            {
                DataToBeRead = (byte)lData;
              
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;
            }
            return retValue;
        }
        /// <summary>
        /// Blows one eFuse bit with a single SROM call and no scratch writes. Success needs both a
        /// clean link and a 0xA status nibble. A link failure returns L3_ERROR_BLOW_EFUSE_BYTE
        /// layered over the link code; a bad status nibble returns the syscall-failure code.
        /// </summary>
        public BriteroPsoc6ErrorCode BlowFuseBit(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                             AlgoIfnTraveoData BriteroPsoc6Data, uint eFuseOffset,
                                             uint bitPosition, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint sysCallType;
            uint lData = 0;
            data32 = 0;
            /*
             * eFuseOffset is reduced below 32; every 32 bytes skipped are counted
             * and encoded in bits 12-15 of the syscall argument, the remaining
             * offset in bits 16-23 and the bit position in bits 8-10.
             * */
            uint sysCallAdditionalParam = 0;
            // For example, eFuseOffset 43 and bitPosition 2 leave offset 11 after one 32-byte
            // step. The call word is then the blow code plus 0x0B0000 + 0x1000 + 0x200 = 0x0B1200.
            // The masks keep the step count to four bits and the bit position to three, so only
            // offsets below 512 and bit positions 0 to 7 encode without losing bits.
            while ((eFuseOffset >= 32))
            {
                eFuseOffset = eFuseOffset - 32;
                sysCallAdditionalParam++;
            }
            sysCallType = AlgoIfnTraveoConstants.MXS40_SROMAPI_BLOW_FUSE_CODE;
            sysCallType += (((UInt32)(eFuseOffset << 16) & 0xFF0000) + (((UInt32)sysCallAdditionalParam << 12) & 0xF000) + (((UInt32)bitPosition << 8) & 0x0700));

            retValue = CallSromApi(SwdIfnTraveoParameters, sysCallType, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData);
            data32 = lData;

            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.L3_ERROR_BLOW_EFUSE_BYTE | retValue;
            }
            else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_BLOW_EFUSE_BYTE_SYSCALL_FAILURE;
            }
            else
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads the 64 customer-data bytes, eFuse bytes 64 to 127, with one ReadFuseByte call each
        /// into a fresh array. The first failure returns ERROR_READ_EFUSE_CUSTOMER_DATA_SECTION
        /// layered over the read's code and leaves the rest of the array zero. data32 is the last
        /// raw result.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadFuseCustomerDataSection(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                             AlgoIfnTraveoData BriteroPsoc6Data,
                                                             out byte[] eFuseSection,
                                                             out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            eFuseSection = new byte[EFuseCustomerDataSize];
            data32 = 0;

            // i runs over the eFuse addresses 64 to 127 and is shifted back by 64 to index the
            // result array from 0.
            for (uint i = EFuseCustomerDataOffset; i < EFuseCustomerDataOffset + (uint)EFuseCustomerDataSize; i++)
            {
                retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, i, out lData, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_CUSTOMER_DATA_SECTION | retValue;
                    return retValue;
                }
                eFuseSection[i - EFuseCustomerDataOffset] = lData;
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Treats a fuse byte as empty only when it reads as 0; any set bit makes it non-empty. A
        /// read failure returns the read's code unchanged with isEmpty left false, so callers check
        /// the code before isEmpty.
        /// </summary>
        public BriteroPsoc6ErrorCode CheckEFuseByteIsEmpty(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                       AlgoIfnTraveoData BriteroPsoc6Data,
                                                       uint byteAddr,
                                                       out bool isEmpty,
                                                       out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            isEmpty = false;
            data32 = 0;

            retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, byteAddr, out lData, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }
            if (lData == 0)
            {
                isEmpty = true;
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads the 16 secure-hash bytes, eFuse 20 to 35, in order. The first failure returns with
        /// the remaining bytes still zero.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadSecureHash(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                        AlgoIfnTraveoData BriteroPsoc6Data,
                                                        out byte[] SecureHash,
                                                        out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            SecureHash = new byte[EFuseSecureHashSize];
            data32 = 0;

            for (byte i = 0; i < EFuseSecureHashSize; i++)
            {
                retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseSecureHashOffset + i, out lData, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREHASH | retValue;
                    return retValue;
                }
                SecureHash[i] = lData;
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads the single hash-zeros byte at eFuse 38 into a one-element array, layering
        /// ERROR_READ_EFUSE_HASHZEROS over a failed read.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadHashZeros(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                     AlgoIfnTraveoData BriteroPsoc6Data,
                                                     out byte[] HashZeros,
                                                     out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            HashZeros = new byte[EFuseHashZerosSize];
            data32 = 0;

            retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseHashZerosOffset, out lData, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_HASHZEROS | retValue;
            }
            else
            {
                HashZeros[0] = lData;
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;
            }
            return retValue;
        }

        /// <summary>
        /// Reads the two dead-access-restrict bytes at eFuse 39 and 40, stopping at the first
        /// failed read.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadDeadAccessRestrict(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                        AlgoIfnTraveoData BriteroPsoc6Data,
                                                        out byte[] DeadAccessRestrict,
                                                        out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            DeadAccessRestrict = new byte[EFuseDeadAccessRestrictSize];
            data32 = 0;
            for (byte i = 0; i < EFuseDeadAccessRestrictSize; i++)
            {
                retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseDeadAccessRestrictOffset + i, out lData, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_DEADACCESSRESTRICT | retValue;
                    return retValue;
                }
                DeadAccessRestrict[i] = lData;
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads the two secure-access-restrict bytes at eFuse 41 and 42, stopping at the first
        /// failed read.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadSecureAccessRestrict(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                        AlgoIfnTraveoData BriteroPsoc6Data,
                                                        out byte[] SecureAccessRestrict,
                                                        out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            SecureAccessRestrict = new byte[EFuseSecureAccessRestrictSize];
            data32 = 0;
            for (byte i = 0; i < EFuseSecureAccessRestrictSize; i++)
            {
                retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseSecureAccessRestrictOffset + i, out lData, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_SECUREACCESSRESTRICT | retValue;
                    return retValue;
                }
                SecureAccessRestrict[i] = lData;
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Reads the life-cycle-stage byte at eFuse 43 into a one-element array.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadLifeCycleStage(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                        AlgoIfnTraveoData BriteroPsoc6Data,
                                                        out byte[] LifeCycleStage,
                                                        out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte lData = 0;

            LifeCycleStage = new byte[EFuseLifeCycleStageSize];
            data32 = 0;

            retValue = ReadFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseLifeCycleStageOffset, out lData, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_EFUSE_LIFECYCLESTAGE | retValue;
            }
            else
            {
                LifeCycleStage[0] = lData;
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;
            }
            return retValue;
        }

        /// <summary>
        /// Checks that the security sections are still blank, in this order: the 16 secure-hash
        /// bytes, the hash-zeros byte, the two secure-access-restrict bytes, then the two
        /// dead-access-restrict bytes. The first read failure or non-empty byte ends the check with
        /// a code that names the section. Customer data and the life-cycle stage are not examined.
        /// data32 holds the raw result of the last fuse read.
        /// </summary>
        public BriteroPsoc6ErrorCode CheckeFuseIsEmpty(SwdIfnTraveoParameters SwdIfnTraveoParameters, AlgoIfnTraveoData BriteroPsoc6Data, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            bool isEmpty = false;

            data32 = 0;
            for (byte i = 0; i < EFuseSecureHashSize; i++)
            {
                retValue = CheckEFuseByteIsEmpty(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseSecureHashOffset + i, out isEmpty, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_WHILE_CHECKING_IF_EMPTY | retValue;
                    return retValue;
                }
                if (!isEmpty)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_ISNOT_EMPTY;
                    return retValue;
                }

            }
            // Hash zeros is a single byte, so no loop is needed.
            retValue = CheckEFuseByteIsEmpty(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseHashZerosOffset, out isEmpty, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_HASH_ZEROS_WHILE_CHECKING_IF_EMPTY | retValue;
                return retValue;
            }
            else if (!isEmpty)
            {
                // This branch does not return at once, but it skips the remaining sections and
                // reaches the final return with this code.
                retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_HASH_ZEROS_ISNOT_EMPTY;
            }
            else
            {
                // Secure access restrict, at bytes 41 to 42, is checked before dead access
                // restrict, at bytes 39 to 40.
                for (byte i = 0; i < EFuseSecureAccessRestrictSize; i++)
                {
                    retValue = CheckEFuseByteIsEmpty(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseSecureAccessRestrictOffset + i, out isEmpty, out data32);
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY | retValue;
                        return retValue;
                    }
                    if (!isEmpty)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_SECURE_ACCESS_RESTRICT_ISNOT_EMPTY;
                        return retValue;
                    }
                }
                for (byte i = 0; i < EFuseDeadAccessRestrictSize; i++)
                {
                    retValue = CheckEFuseByteIsEmpty(SwdIfnTraveoParameters, BriteroPsoc6Data, (uint)EFuseDeadAccessRestrictOffset + i, out isEmpty, out data32);
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_DEAD_ACCESS_RESTRICT_WHILE_CHECKING_IF_EMPTY | retValue;
                        return retValue;
                    }
                    if (!isEmpty)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_EFUSE_DEAD_ACCESS_RESTRICT_ISNOT_EMPTY;
                        return retValue;
                    }
                }

                retValue = BriteroPsoc6ErrorCode.ERROR_OK;
            }
            return retValue;
        }

        /// <summary>
        /// Expands the first dataBytesSize bytes into one byte per bit, least significant bit
        /// first, so 0x05 becomes 1, 0, 1, 0, 0, 0, 0, 0. A dataBytesSize larger than dataBytes
        /// throws IndexOutOfRangeException. Otherwise the result is always ERROR_OK.
        /// </summary>
        public BriteroPsoc6ErrorCode FuseBytesToBits(byte[] dataBytes, long dataBytesSize, out byte[] dataBits)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            // The output is allocated with 8 entries per input byte before the loop runs.
            dataBits = new byte[8 * dataBytesSize];

            UInt32 bitsIndex = 0;
            for (UInt32 i = 0; i < dataBytesSize; i++)
            {
                for (byte j = 0; j < 8; j++)
                {
                    dataBits[bitsIndex++] = (byte)((dataBytes[i] >> j) & 0x01);
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Does the inverse of FuseBytesToBits: each group of eight entries, least significant
        /// first, rebuilds one byte, so 1, 0, 1, 0, 0, 0, 0, 0 gives 0x05. Only an entry equal to 1
        /// sets its bit; any other value counts as 0. dataBits needs at least 8 * dataBytesSize
        /// entries.
        /// </summary>
        public BriteroPsoc6ErrorCode FuseBitsToBytes(byte[] dataBits, long dataBytesSize, out byte[] dataBytes)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            dataBytes = new byte[dataBytesSize];
            UInt32 bitsIndex = 0;

            for (UInt32 i = 0; i < dataBytesSize; i++)
            {
                for (byte j = 0; j < 8; j++)
                {
                    if (dataBits[bitsIndex++] == 0x01)
                    {
                        dataBytes[i] = (byte)(dataBytes[i] | (1 << j));
                    }
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Asks the device for the flash hash and stores it in the data object. The generate-hash
        /// code is written to scratch+0 and also sent as the call word. After a successful call,
        /// the 16 hash bytes are read from the words at scratch+4 to scratch+16 into secureHash,
        /// and the low byte at scratch+20 becomes hashZeros. ProgramEFuseSecurityData later blows
        /// these two values, and secureHash must hold at least 16 bytes.
        /// </summary>
        public BriteroPsoc6ErrorCode GenerateHashOfFlashRegion(SwdIfnTraveoParameters SwdIfnTraveoParameters, AlgoIfnTraveoData BriteroPsoc6Data, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lStatus = 0, sysCallType, lData = 0, lReadData = 0, lReadStatus = 0;
            data32 = 0;

            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, AlgoIfnTraveoConstants.MXS40_SROMAPI_GENERATE_HASH_CODE);
            if (lStatus != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_WRITEIO | GetLevel1ErrorCode(lStatus);
            }
            else
            {
                sysCallType = AlgoIfnTraveoConstants.MXS40_SROMAPI_GENERATE_HASH_CODE;
                retValue = CallSromApi(SwdIfnTraveoParameters, sysCallType, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, false, out lData);
                data32 = lData;

                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI | retValue;
                }
                else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, lData))
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_CALLSROMAPI_SYSCALL_FAILURE;
                }
                else
                {
                    // For i from 0 to 3, the address is scratch + 4 * (i + 1), that is scratch+4,
                    // +8, +12 and +16. Each word fills four bytes of secureHash.
                    for (byte i = 0; i < 4; i++)
                    {
                        lReadStatus = ReadIO(SwdIfnTraveoParameters,
                                             (uint)(BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + (4 * (i + 1))),
                                             out lReadData,
                                             false);
                        if (lReadStatus != 0)
                        {
                            retValue = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_READ_HASH | GetLevel1ErrorCode(lReadStatus);
                            return retValue;
                        }
                        // Each word is split little-endian: 0x44332211 read at scratch+4 gives
                        // secureHash[0] to [3] = 0x11, 0x22, 0x33, 0x44.
                        BriteroPsoc6Data.secureHash[(i * 4) + 0] = (byte)((lReadData) & 0xFF);
                        BriteroPsoc6Data.secureHash[(i * 4) + 1] = (byte)((lReadData >> 8) & 0xFF);
                        BriteroPsoc6Data.secureHash[(i * 4) + 2] = (byte)((lReadData >> 16) & 0xFF);
                        BriteroPsoc6Data.secureHash[(i * 4) + 3] = (byte)((lReadData >> 24) & 0xFF);
                    }

                    lReadStatus = ReadIO(SwdIfnTraveoParameters,
                                         BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 20,
                                         out lReadData,
                                         false);
                    if (lReadStatus != 0)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_GENERATE_HASH_FLASHREGION_READ_HASHZEROS | GetLevel1ErrorCode(lReadStatus);
                    }
                    else
                    {
                        // Only the low byte of the word at scratch+20 is kept.
                        BriteroPsoc6Data.hashZeros = (byte)((lReadData) & 0xFF);
                        retValue = BriteroPsoc6ErrorCode.ERROR_OK;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Blows the security sections in a fixed order and stops at the first failure. Secure hash
        /// and hash zeros come from the data object's secureHash and hashZeros. Dead access
        /// restrict, secure access restrict and customer data are copied out of
        /// eFuseSectionFromHexFileInBytes at their own eFuse offsets, and the life-cycle byte comes
        /// last. Failures in the first two sections layer the inner code; the later sections return
        /// their own code alone.
        /// </summary>
        public BriteroPsoc6ErrorCode ProgramEFuseSecurityData(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                          AlgoIfnTraveoData BriteroPsoc6Data,
                                                          out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte[] deadAccessRestrict = new byte[EFuseDeadAccessRestrictSize];
            byte[] secureAccessRestrict = new byte[EFuseSecureAccessRestrictSize];
            byte[] customerData = new byte[EFuseCustomerDataSize];
            byte lifeCycle = 0;

            data32 = 0;
            // secureHash is passed whole, so its full length is programmed from offset 20 onward.
            retValue = ProgramEFuseSector(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseSecureHashOffset,
                                          BriteroPsoc6Data.secureHash, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_SECURE_HASH | retValue;
            }
            else
            {
                retValue = ProgramEFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseHashZerosOffset,
                                            BriteroPsoc6Data.hashZeros, out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_HASH_ZEROS | retValue;
                }
                else
                {
                    // eFuseSectionFromHexFileInBytes is indexed by eFuse byte offset, so the
                    // dead-access-restrict bytes come from indices 39 and 40.
                    Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, EFuseDeadAccessRestrictOffset, deadAccessRestrict,
                               0, deadAccessRestrict.Length);
                    retValue = ProgramEFuseSector(SwdIfnTraveoParameters, BriteroPsoc6Data,
                                                EFuseDeadAccessRestrictOffset, deadAccessRestrict, out data32);
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_DEAD_ACCESS_RESTRICT;
                    }
                    else
                    {
                        Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, EFuseSecureAccessRestrictOffset, secureAccessRestrict,
                             0, secureAccessRestrict.Length);
                        retValue = ProgramEFuseSector(SwdIfnTraveoParameters, BriteroPsoc6Data,
                                                    EFuseSecureAccessRestrictOffset, secureAccessRestrict, out data32);
                        if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                        {
                            retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_SECURE_ACCESS_RESTRICT;
                        }
                        else
                        {
                            Array.Copy(BriteroPsoc6Data.eFuseSectionFromHexFileInBytes, EFuseCustomerDataOffset, customerData,
                             0, customerData.Length);
                            retValue = ProgramEFuseSector(SwdIfnTraveoParameters, BriteroPsoc6Data,
                                                        EFuseCustomerDataOffset, customerData, out data32);
                            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                            {
                                retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_CUSTOMER_DATA;
                            }
                            else
                            {
                                // The life-cycle stage is programmed only after every other
                                // section has succeeded.
                                lifeCycle = BriteroPsoc6Data.eFuseSectionFromHexFileInBytes[EFuseLifeCycleStageOffset];
                                retValue = ProgramEFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, EFuseLifeCycleStageOffset, lifeCycle, out data32);

                                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                                {
                                    retValue = BriteroPsoc6ErrorCode.ERROR_PROGRAM_EFUSE_LIFE_CYCLE_STAGE;
                                }
                                else
                                    retValue = BriteroPsoc6ErrorCode.ERROR_OK;
                            }
                        }
                    }
                }
            }
            return retValue;
        }
        
        /// <summary>
        /// Programs eFuseData byte by byte at consecutive eFuse offsets from eFuseOffset, through
        /// ProgramEFuseByte. The offset is a byte, so eFuseOffset + i wraps past 255. The first
        /// failing byte ends the loop, and its code is returned unchanged. An empty array returns
        /// ERROR_OK without any device call.
        /// </summary>
        public BriteroPsoc6ErrorCode ProgramEFuseSector(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                    AlgoIfnTraveoData BriteroPsoc6Data,
                                                    byte eFuseOffset,
                                                    byte[] eFuseData,
                                                    out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            data32 = 0;
            for (byte i = 0; i < (eFuseData.Length); i++)
            {
                retValue = ProgramEFuseByte(SwdIfnTraveoParameters, BriteroPsoc6Data, (byte)(eFuseOffset + i), eFuseData[i], out data32);
                if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                {
                    return retValue;
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Blows one fuse bit for each 1 bit of eFusedata, lowest bit first; 0x05 at offset 43
        /// blows bit 0, then bit 2. A zero byte makes no call and returns ERROR_OK with data32 = 0.
        /// The first failing bit stops the loop, and any lower bits are already blown by then.
        /// </summary>
        public BriteroPsoc6ErrorCode ProgramEFuseByte(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                  AlgoIfnTraveoData BriteroPsoc6Data,
                                                  byte eFuseOffset, byte eFusedata, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            data32 = 0;
            for (byte j = 0; j < 8; j++)
            {
                if ((((eFusedata >> j) & 0x01) == 0x01))
                {
                    retValue = BlowFuseBit(SwdIfnTraveoParameters, BriteroPsoc6Data, eFuseOffset, j, out data32);
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        return retValue;
                    }
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Reads each security section back and compares it with the expected values. Secure hash
        /// is checked against secureHash and hash zeros against hashZeros. Dead access restrict,
        /// secure access restrict and customer data are checked against
        /// eFuseSectionFromHexFileInBytes, passed with the section's offset and size. After each
        /// match except customer data, the value goes into the matching chipEfuse field, so those
        /// fields are filled only up to the first mismatch. Read failures return the reader's
        /// layered code, and mismatches return an ERROR_VERIFY_EFUSE code naming the section.
        /// </summary>
        public BriteroPsoc6ErrorCode ReadVerifyEfuses(SwdIfnTraveoParameters SwdIfnTraveoParameters,
                                                 AlgoIfnTraveoData SwdBriteroPsoc6Data,
                                                 AlgoIfnTraveoHelper SwdBriteroPsoc6Helper,
                                                 out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            byte[] customerEfuseData = new byte[EFuseCustomerDataSize];
            byte[] lifeCycleStage = new byte[EFuseLifeCycleStageSize];
            byte[] deadRestrict = new byte[EFuseDeadAccessRestrictSize];
            byte[] secureRestrict = new byte[EFuseSecureAccessRestrictSize];
            byte[] eFuseSecureHash = new byte[EFuseSecureHashSize];
            byte[] hashZeros = new byte[EFuseHashZerosSize];
            data32 = 0;

            // Each section is read fresh from the device; no value read earlier is reused.
            retValue = ReadSecureHash(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out eFuseSecureHash, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }

            if (!SwdBriteroPsoc6Helper.CompareArrays(SwdBriteroPsoc6Data.secureHash, eFuseSecureHash))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_SECURE_HASH;
                return retValue;
            }
            // The expected hash is stored; it equals the chip value because the arrays matched.
            Array.Copy(SwdBriteroPsoc6Data.secureHash, 0, SwdBriteroPsoc6Data.chipEfuseSecureHash, 0, SwdBriteroPsoc6Data.secureHash.Length);


            retValue = ReadHashZeros(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out hashZeros, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }

            // hashZeros is compared as a single byte against the one byte read from eFuse 38.
            if (SwdBriteroPsoc6Data.hashZeros != hashZeros[0])
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_HASH_ZERO;
                return retValue;
            }
            SwdBriteroPsoc6Data.chipEfuseHashZeros[0] = SwdBriteroPsoc6Data.hashZeros;

            retValue = ReadDeadAccessRestrict(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out deadRestrict, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }

            if (!(SwdBriteroPsoc6Helper.CompareArrays(deadRestrict, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes,
                                                                                 0L,
                                                                                 EFuseDeadAccessRestrictOffset,
                                                                                 EFuseDeadAccessRestrictSize
                                                 )))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_DAR;
                return retValue;
            }
            Array.Copy(deadRestrict, 0, SwdBriteroPsoc6Data.chipEfuseDAR, 0, deadRestrict.Length);

            retValue = ReadSecureAccessRestrict(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out secureRestrict, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }

            if (!(SwdBriteroPsoc6Helper.CompareArrays(secureRestrict, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes,
                                                                                 0L,
                                                                                 EFuseSecureAccessRestrictOffset,
                                                                                 EFuseSecureAccessRestrictSize)))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_SAR;
                return retValue;
            }
            Array.Copy(secureRestrict, 0, SwdBriteroPsoc6Data.chipEfuseSAR, 0, secureRestrict.Length);

            retValue = ReadFuseCustomerDataSection(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out customerEfuseData, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }

            if (!(SwdBriteroPsoc6Helper.CompareArrays(customerEfuseData, SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes,
                                                                                 0L,
                                                                                 EFuseCustomerDataOffset,
                                                                                 EFuseCustomerDataSize)))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_CUSTOMER_DATA;
                return retValue;
            }

            retValue = ReadLifeCycleStage(SwdIfnTraveoParameters, SwdBriteroPsoc6Data, out lifeCycleStage, out data32);
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                return retValue;
            }
            var hexFileLifeCycle = SwdBriteroPsoc6Data.eFuseSectionFromHexFileInBytes[EFuseLifeCycleStageOffset];
            // The life-cycle byte passes when every bit set in the hex file is also set on the
            // chip; extra chip bits are allowed. For example, an expected 0x02 passes with chip
            // value 0x03 and fails with chip value 0x01.
            if ((lifeCycleStage[0] & hexFileLifeCycle) != hexFileLifeCycle)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_VERIFY_EFUSE_LIFE_CYCLE_STAGE;
                return retValue;
            }
            SwdBriteroPsoc6Data.chipEfuseLifeCycle[0] = lifeCycleStage[0];
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Asks the device to hash Size bytes at Address. In the scratch area, +0 holds the Code
        /// word, +4 a pointer to +8, +8 Size and +12 Address, and the SROM call uses the scratch
        /// address as its call word. Bits 8 to 15 of Code decide the rest. With 0xFF the method
        /// ends after reading back scratch+0, and Hash stays a zero-filled array of Size bytes. Any
        /// other value makes it read the response pointer, hash length and hash address and copy
        /// the hash out.
        /// </summary>
        public BriteroPsoc6ErrorCode SendRegionHash(SwdIfnTraveoParameters SwdIfnTraveoParameters, AlgoIfnTraveoData BriteroPsoc6Data, uint Address, uint Code, uint Size, out byte[] Hash, out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;
            uint lStatus = 0;
            Hash = new byte[Size];
            data32 = 0;

            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, Code);
            if (lStatus != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH_00 | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            // The pointer at scratch+4 tells the device where the size and address pair sits, here
            // directly behind it at scratch+8.
            uint scratch2Address = BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 8;

            lStatus = WriteIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, scratch2Address);

            if (lStatus != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH_04 | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            lStatus = WriteIO(SwdIfnTraveoParameters, scratch2Address, Size);

            if (lStatus != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH2 | GetLevel1ErrorCode(lStatus);
                return retValue;
            }

            lStatus = WriteIO(SwdIfnTraveoParameters, scratch2Address + 4, Address);

            if (lStatus != 0)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SRAM_SCRATCH2_04 | GetLevel1ErrorCode(lStatus);
                return retValue;
            }
            uint data;
            // This SROM call runs with debug set to true, unlike the other SROM calls in this
            // class.
            retValue = CallSromApi(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress,
                                   BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, true, out data);
            data32 = data;
            if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_SEND_REGION_HASH_SROM_API | retValue;
            }
            else if (!IsSystemCallStatusSuccess(SwdIfnTraveoParameters, data))
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_SYSCALL_FAILURE;
            }
            else
            {
                uint lReadData = 0;

                // The word read here is not interpreted; only the link status of the read counts.
                lStatus = ReadIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress, out lReadData, false);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_RESPONSE_STATUS | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }


                // ProcessEntranceExam always builds Code with 0xFF in bits 8 to 15, so on that
                // path the method returns here.
                uint hashResponseType = ((Code & 0xFF00) >> 8);
                if (hashResponseType == 0xFF)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_OK;
                    return retValue;
                }
                uint responseScratch2Address = 0;

                lStatus = ReadIO(SwdIfnTraveoParameters, BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress + 4, out responseScratch2Address, false);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_SCRATCH2_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }

                uint hashSize = 0;
                // responseScratch2Address is a pointer the device wrote back into scratch+4. The hash
                // size is at that pointer and the hash address is 4 bytes after it.
                lStatus = ReadIO(SwdIfnTraveoParameters, responseScratch2Address, out hashSize, false);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_NUMBER_OF_BYTES_FROM_RESPONSE | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }

                uint hashAddress = 0;
                lStatus = ReadIO(SwdIfnTraveoParameters, responseScratch2Address + 4, out hashAddress, false);
                if (lStatus != 0)
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_READ_ADDRESS_FROM_RESPONSE | GetLevel1ErrorCode(lStatus);
                    return retValue;
                }

                byte[] hashBuffer;
                byte remainder;
                // The hash is read in whole words, so the buffer is rounded up to a multiple of 4.
                // A hashSize of 10 has remainder 2, which gives a 12-byte buffer read as three
                // words, of which the first 10 bytes are returned.
                if ((remainder = (byte)(hashSize % 4)) != 0)
                {
                    hashBuffer = new byte[hashSize + 4 - remainder];
                }
                else
                {
                    hashBuffer = new byte[hashSize];
                }
                for (uint i = 0; i < hashBuffer.Length; i = i + 4)
                {
                    uint hashWord;
                    lStatus = ReadIO(SwdIfnTraveoParameters, hashAddress + i, out hashWord, false);
                    if (lStatus != 0)
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_REGION_HASH_RESPONSE | GetLevel1ErrorCode(lStatus);
                        return retValue;
                    }
                    // Unpacks little-endian, in the same byte order that GenerateHashOfFlashRegion
                    // uses.
                    hashBuffer[i + 3] = (byte)((hashWord >> 24) & 0xFF);
                    hashBuffer[i + 2] = (byte)((hashWord >> 16) & 0xFF);
                    hashBuffer[i + 1] = (byte)((hashWord >> 8) & 0xFF);
                    hashBuffer[i + 0] = (byte)((hashWord) & 0xFF);
                }

                // Hash is replaced by an array of the device-reported length, which can differ
                // from Size.
                Hash = new byte[hashSize];
                Array.Copy(hashBuffer, Hash, hashSize);
                retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            }

            return retValue;
        }

        /// <summary>
        /// Parse the partial content of the entrance exam file, to see if there is a parameter area defined
        /// </summary>
        ///
        /// <param name="BriteroPsoc6Data"> general instance variables </param>
        /// <param name="BriteroPsoc6Helper"> helper providing the base64url decoding </param>
        /// <param name="payloadString"> payload of the Entrance Exam file </param>
        ///
        /// <returns>
        /// ERROR_OK
        /// ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT
        /// ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT
        /// ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_ABSENT
        /// ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_SIZE_ABSENT
        ///</returns>
        /// @throws FormatException if it encounters exception when parsing
        ///

        public BriteroPsoc6ErrorCode GetPartialContentsOfEntranceExam(SwdIfnTraveoParameters swdIfnTraveoParameters,
                                                                  AlgoIfnTraveoData BriteroPsoc6Data,
                                                                  AlgoIfnTraveoHelper BriteroPsoc6Helper,
                                                                  string payloadString)
        {
            // The parsed addresses are stored into the BriteroPsoc6Data parameter, where the SROM
            // methods that take the same object find the scratch address.
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            // The payload is base64url-decoded, read as ASCII and parsed as a JSON object.
            // JObject.Parse throws on malformed JSON or on a top-level value that is not an
            // object.
            byte[] payloadDecodedByte = BriteroPsoc6Helper.base64urldecode(payloadString);

            string payloadDecoded = System.Text.Encoding.ASCII.GetString(payloadDecodedByte);

            Newtonsoft.Json.Linq.JObject entranceExamObject = Newtonsoft.Json.Linq.JObject.Parse(payloadDecoded);

            // type must be present and equal ENTRANCE_EXAM, ignoring case. Otherwise no other
            // field is read.
            string type = (string)entranceExamObject["type"];
            if (type != null)
            {
                if (!(type.Equals("ENTRANCE_EXAM", StringComparison.OrdinalIgnoreCase)))
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT;
                    return retValue;
                }
            }
            else
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT;
                return retValue;
            }

            // Hex strings may carry an optional 0x or 0X prefix, and the rest is parsed as
            // hexadecimal. So "0x1000" and "1000" both give 0x1000. A non-hex character throws
            // FormatException, and a value above 0xFFFFFFFF throws OverflowException.
            string payloadParameterRegion = (string)entranceExamObject["parameter_region"];
            if (payloadParameterRegion != null)
            {
                if (payloadParameterRegion.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    payloadParameterRegion = payloadParameterRegion.Substring(2);
                }
                uint payloadParameterRegionValue = uint.Parse(payloadParameterRegion, NumberStyles.HexNumber);
                // This value becomes the scratch address where ProgramFlash, SendRegionHash and
                // the other SROM methods here write their arguments.
                BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddress = payloadParameterRegionValue;
            }
            else
            {
                Console.WriteLine(" parameter_region == null  ");
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_ABSENT;
                return retValue;
            }
            string payloadParameterRegionSize = (string)entranceExamObject["parameter_region_size"];

            if( payloadParameterRegionSize != null)
            {
                if (payloadParameterRegionSize.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    payloadParameterRegionSize = payloadParameterRegionSize.Substring(2);
                }
                uint payloadParameterRegionSizeValue = uint.Parse(payloadParameterRegionSize, NumberStyles.HexNumber);
                BriteroPsoc6Data.BriteroPsoc6EntranceExamSramScratchAddressSize = payloadParameterRegionSizeValue;
            }
            else
            {
                Console.WriteLine(" parameter_region_size == null  ");
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_PARAMETER_REGION_SIZE_ABSENT;
                return retValue;
            }

            string payloadIpcAddress = (string)entranceExamObject["ipc_address"];
            if(payloadIpcAddress != null)
            {
                if (payloadIpcAddress.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    payloadIpcAddress = payloadIpcAddress.Substring(2);
                }
                uint payloadIpcAddressValue = uint.Parse(payloadIpcAddress, NumberStyles.HexNumber);
                BriteroPsoc6Data.BriteroPsoc6IpcStructureAddress = payloadIpcAddressValue;
            }
            else
            {
                Console.WriteLine(" ipc_address == null  ");
                // Without ipc_address, the structure address falls back to the IPC base plus
                // IPC_STRUCT2, and parsing still succeeds.
                BriteroPsoc6Data.BriteroPsoc6IpcStructureAddress = BriteroPsoc6Data.AddressMemBaseIpc + AlgoIfnTraveoConstants.IPC_STRUCT2;
            }

            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }
        /// <summary>
        /// Runs the checks described in an entrance-exam payload, decoded as in
        /// GetPartialContentsOfEntranceExam. Each ahb_reads entry reads one word and compares it
        /// under its mask. Each region_hashes entry sends a region-hash request through the scratch
        /// area held in the data object. Either array may be missing. A missing field, read
        /// failure, mismatch or failed request ends processing, so later entries are not run.
        /// </summary>
        public BriteroPsoc6ErrorCode ProcessEntranceExam(SwdIfnTraveoParameters swdIfnTraveoParameters,
                                                    AlgoIfnTraveoData BriteroPsoc6Data,
                                                    AlgoIfnTraveoHelper BriteroPsoc6Helper,
                                                    string payloadString,
                                                    out uint data32)
        {
            BriteroPsoc6ErrorCode retValue = BriteroPsoc6ErrorCode.ERROR_UNKNOWN;

            byte[] payloadDecodedByte = BriteroPsoc6Helper.base64urldecode(payloadString);
            string payloadDecoded = System.Text.Encoding.ASCII.GetString(payloadDecodedByte);

            uint status = 0;
            data32 = 0;

            // Parsing repeats GetPartialContentsOfEntranceExam's steps, so the same exceptions
            // apply.
            Newtonsoft.Json.Linq.JObject entranceExamObject = Newtonsoft.Json.Linq.JObject.Parse(payloadDecoded);

            string type = (string)entranceExamObject["type"];
            if (type != null)
            {
                if (!(type.Equals("ENTRANCE_EXAM", StringComparison.OrdinalIgnoreCase)))
                {
                    retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_INCORRECT;
                    return retValue;
                }
            }
            else
            {
                retValue = BriteroPsoc6ErrorCode.ERROR_READ_ENTRANCE_EXAM_FILE_TYPE_ABSENT;
                return retValue;
            }

            // The cast throws InvalidCastException if ahb_reads is present but not a JSON array.
            // The foreach cast does the same for an element that is not an object.
            Newtonsoft.Json.Linq.JArray ahbReadsObject = (Newtonsoft.Json.Linq.JArray)entranceExamObject["ahb_reads"];
            if (ahbReadsObject != null)
            {
                foreach (Newtonsoft.Json.Linq.JObject child in ahbReadsObject)
                {
                    uint value = 0;
                    uint uiAddress = 0, mask = 0, expectedValue = 0;

                    string payloadAddress = (string)child.GetValue("address");
                    if (payloadAddress != null)
                    {
                        if (payloadAddress.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            payloadAddress = payloadAddress.Substring(2);
                        }
                        uiAddress = uint.Parse(payloadAddress, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_AHBREADS_ADDRESS_NULL;
                        return retValue;
                    }

                    string payloadMask = (string)child.GetValue("mask");
                    if (payloadMask != null)
                    {
                        if (payloadMask.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            payloadMask = payloadMask.Substring(2);
                        }
                        mask = uint.Parse(payloadMask, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_AHBREADS_MASK_NULL;
                        return retValue;
                    }

                    string payloadValue = (string)child.GetValue("value");
                    if (payloadValue != null)
                    {
                        if (payloadValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            payloadValue = payloadValue.Substring(2);
                        }
                        expectedValue = uint.Parse(payloadValue, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_AHBREADS_VALUE_NULL;
                        return retValue;
                    }

                    // A read failure is logged and layered with the level-1 mapping. The masked
                    // compare is reached only after a clean read.
                    status = ReadIO(swdIfnTraveoParameters, uiAddress, out value, false);
                    if (status != 0)
                    {
                        Console.WriteLine(" ReadIO - error: Status={0} -  uiData32: 0x{1:X8} ", status, value);
                        retValue = BriteroPsoc6ErrorCode.ERROR_READING_AHBREADS | GetLevel1ErrorCode(status);
                        return retValue;
                    }

                    // Only masked bits are compared. Reading 0x12345678 with mask 0x0000FF00 and
                    // value 0x00005600 passes, because both sides reduce to 0x00005600.
                    if ((value & mask) != (expectedValue & mask))
                    {
                        Console.WriteLine(" Entrance Exam - Compare error: Expected: 0x{0:X8} -  actual 0x{1:X8} - mask: 0x{2:X8} ", expectedValue, value, mask);
                        retValue = BriteroPsoc6ErrorCode.ERROR_VERIFYING_AHBREADS;
                        return retValue;
                    }
                }
            }

            // Each region_hashes entry needs address, size, hash_id and value, each a hex string
            // with an optional 0x prefix. The first missing field ends processing with its own
            // code.
            Newtonsoft.Json.Linq.JArray regionHashesObject = (Newtonsoft.Json.Linq.JArray)entranceExamObject["region_hashes"];

            if (regionHashesObject != null)
            {
                foreach (Newtonsoft.Json.Linq.JObject child in regionHashesObject)
                {
                    uint uiAddress = 0, size = 0, theHashId = 0, theValue = 0;
                    string theAddress = (string)child.GetValue("address");
                    if (theAddress != null)
                    {
                        if (theAddress.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            theAddress = theAddress.Substring(2);
                        }
                        uiAddress = uint.Parse(theAddress, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_ADDRESS_NULL;
                        return retValue;
                    }

                    string theSize = (string)child.GetValue("size");
                    if (theSize != null)
                    {
                        if (theSize.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            theSize = theSize.Substring(2);
                        }
                        size = uint.Parse(theSize, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_SIZE_NULL;
                        return retValue;
                    }

                    string theHashIdString = (string)child.GetValue("hash_id");
                    if (theHashIdString != null)
                    {
                        if (theHashIdString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            theHashIdString = theHashIdString.Substring(2);
                        }
                        theHashId = uint.Parse(theHashIdString, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_HASHID_NULL;
                        return retValue;
                    }

                    string theValueString = (string)child.GetValue("value");
                    if (theValueString != null)
                    {
                        if (theValueString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        {
                            theValueString = theValueString.Substring(2);
                        }
                        theValue = uint.Parse(theValueString, NumberStyles.HexNumber);
                    }
                    else
                    {
                        retValue = BriteroPsoc6ErrorCode.ERROR_REGIONHASH_VALUE_NULL;
                        return retValue;
                    }

                    byte[] hash;

                    // value goes into bits 16 and up of the call word, while bits 8 to 15 stay
                    // 0xFF, which makes SendRegionHash stop after its status read. For example,
                    // value 0x1 gives 0x3101FF00.
                    uint code = 0x3100FF00 | (theValue << 16);
                    // Only the request's result code is checked here. A failure ends processing at
                    // this entry.
                    retValue = SendRegionHash(swdIfnTraveoParameters, BriteroPsoc6Data, uiAddress, code, size, out hash, out data32);
                    if (retValue != BriteroPsoc6ErrorCode.ERROR_OK)
                    {
                        return retValue;
                    }
                }
            }
            retValue = BriteroPsoc6ErrorCode.ERROR_OK;

            return retValue;
        }

        /// <summary>
        /// Class-wide logger. CheckSiliconID logs table misses and ID mismatches through it.
        /// </summary>
        protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();
    }
}
