/*
 * Holds the state that the algorithm operations share: IPC and scratch-SRAM addresses, eFuse
 * images taken from a hex file, and chip identity and eFuse values. It also has helpers that log
 * byte arrays as hex and long strings in chunks. Init must run before the state is used; until
 * then every array property is null and every address is zero. The flash write operation reads the
 * scratch address and the four IPC values from here for each slice.
 */
using DataIO.Logger;
using System;
using System.Text;

namespace AlgoIfnTraveo
{
    /// <summary>
    /// Because it derives from MarshalByRefObject, a caller in another application domain reaches
    /// this one instance through a proxy instead of a copy.
    /// </summary>
    public class AlgoIfnTraveoData : MarshalByRefObject
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();


        public AlgoIfnTraveo Ref;
        public uint ScriptDeviceContext;

        public byte[] eFuseSectionFromHexFileInBits { get; set; }
        public byte[] eFuseSectionFromHexFileInBytes { get; set; }
        public byte[] secureHash { get; set; }
        public byte hashZeros { get; set; }
        public byte[] isEfuseDataAvailable { get; set; }
        public byte[] chipFamilyID { get; set; }
        public byte[] chipRevisionMajor { get; set; }
        public byte[] chipRevisionMinor { get; set; }
        public uint chipSiliconID { get; set; }
        public byte[] chipSiliconIDHiLo { get; set; }
        public byte[] chipEfuseLifeCycle { get; set; }
        public byte[] chipEfuseDAR { get; set; }
        public byte[] chipEfuseSAR { get; set; }

        public byte[] chipEfuseSecureHash { get; set; }
        public byte[] chipEfuseHashZeros { get; set; }
        public byte[] chipUniqueID { get; set; }

        public bool isTOC2Available { get; set; }
        public bool isRTOC2Available { get; set; }



        /// <summary>
        /// Stores only the owner reference; all other state keeps its default until Init runs.
        /// </summary>
        public AlgoIfnTraveoData(AlgoIfnTraveo classRef)
        {
            Ref = classRef;
        }

        public byte[] BriteroPsoc6ProductProperties { get; set; }
        public string BriteroPsoc6DeviceID { get; set; }
        public uint BriteroPsoc6EntranceExamSramScratchAddress { get; set; }
        public uint BriteroPsoc6EntranceExamSramScratchAddressSize { get; set; }
        public uint BriteroPsoc6IpcStructureAddress { get; set; }
        public bool BriteroPsoc6PutModuleInUnusableState { get; set; }
        public string BriteroPsoc6DeviceDescription { get; set; }
        public bool BriteroPsoc6ReadingGroupKeyInitialized { get; set; }
        public string BriteroPsoc6ChipProtectionState { get; set; }
        public uint AddressMemBaseIpc { get; set; }
        public uint AddressIpcIntrStruct { get; set; }
        public uint OffsetIpcStructLockStatus { get; set; }
        public uint IpcId { get; set; }

        /// <summary>
        /// Initialize global script variables
        /// </summary>
        public void Init(uint memBaseIpc, uint addrVtBase, uint addrIpcIntrStruct, uint offsetIpcStructLockStatus,
            uint defaultSramScratchAddr, uint ipcId)
        {
            // These are stored as given, and FlashWriteOperation passes all four with every slice
            // write.
            AddressMemBaseIpc = memBaseIpc;
            AddressIpcIntrStruct = addrIpcIntrStruct;
            OffsetIpcStructLockStatus = offsetIpcStructLockStatus;
            IpcId = ipcId;

            ScriptDeviceContext = 0xFFFF;

            // Allocates 0x80 × 8 = 1024 entries, one per bit, next to the 0x80-byte image.
            eFuseSectionFromHexFileInBits = new byte[AlgoIfnTraveoConstants.EFUSE_SECTION_SIZE_IN_BYTES * 8];
            eFuseSectionFromHexFileInBytes = new byte[AlgoIfnTraveoConstants.EFUSE_SECTION_SIZE_IN_BYTES];

            secureHash = new byte[AlgoIfnTraveoConstants.EFUSE_SECURE_HASH_LENGTH];
            // hashZeros is a single byte reset to 0, while chipEfuseHashZeros is a one-byte array.
            hashZeros = 0;

            isEfuseDataAvailable = new byte[1];

            chipFamilyID = new byte[2];
            chipRevisionMajor = new byte[1];
            chipRevisionMinor = new byte[1];
            chipSiliconID = 0;
            chipSiliconIDHiLo = new byte[2];


            chipEfuseLifeCycle = new byte[1];
            isTOC2Available = false;
            isRTOC2Available = false;

            chipEfuseDAR = new byte[2];
            chipEfuseSAR = new byte[2];

            chipEfuseSecureHash = new byte[AlgoIfnTraveoConstants.EFUSE_SECURE_HASH_LENGTH];
            chipEfuseHashZeros = new byte[1];

            chipUniqueID = new byte[AlgoIfnTraveoConstants.METADATA_SIZE];

            // This is the text "null", not a null reference, so a null check does not see the ID
            // as unset.
            BriteroPsoc6DeviceID = "null";
            BriteroPsoc6EntranceExamSramScratchAddress = defaultSramScratchAddr;
            BriteroPsoc6EntranceExamSramScratchAddressSize = AlgoIfnTraveoConstants.SRAM_ENTRANCE_EXAM_SCRATCH_ADDR_SIZE;
            // The IPC base address plus 0x40.
            BriteroPsoc6IpcStructureAddress = AddressMemBaseIpc + AlgoIfnTraveoConstants.IPC_STRUCT2;
            BriteroPsoc6PutModuleInUnusableState = false;
            // These two stay null until something assigns them, unlike the device ID.
            BriteroPsoc6DeviceDescription = null;
            BriteroPsoc6ChipProtectionState = null;
        }

        /// <summary>
        /// Writes two hex digits per byte; with prefix each pair is preceded by a space, so {0x0A,
        /// 0xFF} gives " 0A FF", and without it gives "0AFF". A null buffer returns null and an
        /// empty one returns "".
        /// </summary>
        public string ConvertByteToString(byte[] buffer, bool prefix = true)
        {
            if (buffer == null)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (byte value in buffer)
            {
                sb.Append(prefix ? $" {value:X2}" : $"{value:X2}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one log entry: the start text, then two hex digits and a space per byte, e.g.
        /// "ID: " with {0x01, 0x2B} gives "ID: 01 2B ". A null buffer logs only the text.
        /// </summary>
        public void WriteBufferToLogFile(string startText, byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(startText);

            if (buffer != null)
            {
                foreach (byte value in buffer)
                {
                    sb.Append($"{value:X2} ");
                }
            }
            Logger.Info(sb.ToString());
        }

        /// <summary>
        /// Logs the start text as its own entry, then the data in entries of 128 characters, so 300
        /// characters give entries of 128, 128 and 44.
        /// </summary>
        public void WriteStringToLogFile(string startText, string data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(startText);
            Logger.Info(sb.ToString());

            sb.Clear();
            int cnt = 0;
            if (data != null)
            {
                foreach (char c in data)
                {
                    sb.Append(c);
                    cnt++;
                    if (cnt == 128)
                    {
                        Logger.Info(sb.ToString());
                        sb.Clear();
                        cnt = 0;
                    }
                }
            }
            // After an exact multiple of 128 characters, such as 256, cnt is back at 0, so no
            // empty entry is written. Null or empty data logs only the start text.
            if (cnt != 0)
                Logger.Info(sb.ToString());
        }
    }
}
