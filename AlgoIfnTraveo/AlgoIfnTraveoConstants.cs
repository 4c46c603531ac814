/*
 * Gathers the fixed numbers shared by the algorithm classes in this namespace: flash and
 * scratch-SRAM addresses, system-call opcodes and status masks, IPC structure offsets, row and
 * sector geometry, eFuse field offsets and lengths, buffer sizes, and a read-only table from
 * device ID to description text. AlgoIfnTraveoData sizes its buffers from these values and derives
 * its IPC structure address from them. The flash write operation passes the program-row opcode
 * with every slice it writes.
 */
using System.Collections.ObjectModel;

namespace AlgoIfnTraveo
{
    /// <summary>
    /// It has no access modifier, so it is internal to this assembly. Every member is a constant or
    /// the one static read-only table, so no instance is needed.
    /// </summary>
    class AlgoIfnTraveoConstants
    {

        #region API param defs.

        public const uint MEM_BASE_FLASH = 0x10000000U;

        // SRAM Scratch addresses
        public const uint SRAM_ENTRANCE_EXAM_SCRATCH_ADDR = 0x080EC000U;
        /// <summary>
        /// Together with the scratch address above, the area runs from 0x080EC000 up to 0x080F0000.
        /// AlgoIfnTraveoData.Init copies only this size; the scratch address it stores comes from
        /// its own parameter.
        /// </summary>
        public const uint SRAM_ENTRANCE_EXAM_SCRATCH_ADDR_SIZE = 0x00004000U;      // 16 kB


        // SROM API defines 
        public const uint MXS40_SROMAPI_PROGRAMROW_CODE = 0x06000100U;
        public const uint MXS40_SROMAPI_WRITEROW_CODE = 0x05000100U;
        public const uint MXS40_SROMAPI_SILID_CODE = 0x00000001U;
        public const uint MXS40_SROMAPI_ERASEALL_CODE = 0x0A000001U;
        public const uint MXS40_SROMAPI_ERASESECTOR_CODE = 0x14000100U; // for use on PSoC6(transparent)
        public const uint MXS40_SROMAPI_ERASEROW_CODE = 0x1C000100U;     // for use on PXP 
        public const uint MXS40_SROMAPI_READ_FUSE_CODE = 0x03000001U;
        public const uint MXS40_SROMAPI_BLOW_FUSE_CODE = 0x01000001U;
        public const uint MXS40_SROMAPI_CHECK_FACTORY_HASH_CODE = 0x27000001;
        public const uint MXS40_SROMAPI_GENERATE_HASH_CODE = 0x1E000000U;


        /// <summary>
        /// Masking a status word with this keeps only its top four bits, e.g. 0xA0000123 &amp;
        /// 0xF0000000 = 0xA0000000, which equals MXS40_SROMAPI_STAT_SUCCESS.
        /// </summary>
        public const uint MXS40_SROMAPI_STATUS_MSK = 0xF0000000U;
        public const uint MXS40_SROMAPI_STAT_SUCCESS = 0xA0000000U;


        //
        // IPC Structure control
        //

        public const uint IPC_STRUCT_SIZE = 0x20U;                 // IPC Structure Size in Bytes
        /// <summary>
        /// This equals two structure sizes (2 × 0x20). AlgoIfnTraveoData.Init adds it to the IPC
        /// base address to form BriteroPsoc6IpcStructureAddress.
        /// </summary>
        public const uint IPC_STRUCT2 = 0x40U;                     // IPC2 Structure offset from IPC base address

        public const uint IPC_STRUCT_ACQUIRE_OFFSET = 0x00000000U;
        public const uint IPC_STRUCT_NOTIFY_OFFSET = 0x00000008U;
        public const uint IPC_STRUCT_DATA_OFFSET = 0x0000000CU;

        public const uint IPC_STRUCT_ACQUIRE_SUCCESS_MSK = 0x80000000U;
        public const uint IPC_STRUCT_LOCK_STATUS_ACQUIRED_MSK = 0x80000000U;

        public const uint MXS40_SROMAPI_DATA_LOCATION_MSK = 0x00000001U;

        public const uint IPC_INTR_STRUCT0_INTR_MASK = 0x00000008U;


        //
        // SROM API Constants
        //

        public const uint SROM_API_SUCCESS = 0xA0000000U;
        /// <summary>
        /// Its top four bits are 0xF, so under MXS40_SROMAPI_STATUS_MSK it gives 0xF0000000 and
        /// does not match the success value.
        /// </summary>
        public const uint SROM_API_COMMAND_IN_PROGRESS = 0xF0000009U;


        //
        // CPUSS Registers Bias Addresses (Such as CPUSS debug, Protection info, Revision, ROM Table Address)
        //

        public const uint CPUSS_PROTECTION = 0x402C082BU;          // Protection Context


        //
        // ROW Constants
        //

        public const uint ROW_SIZE = 0x200;                         // Row Size in Bytes
        public const uint NUM_OF_ROWS_PER_SECTOR = 0x200;           // Number of rows per sector
        /// <summary>
        /// 0x200 rows of 0x200 bytes give these 0x40000 bytes (256 kB) per sector, and four sectors
        /// give 0x100000 bytes (1 MB).
        /// </summary>
        public const uint SECTOR_SIZE = 0x40000;                    // Sector Size in Bytes
        public const uint NUM_OF_SECTORS = 0x4;                     // Number of sectors
        public const uint METADATA_SIZE = 0xC;                      // Metadata size in Bytes

        //
        // Efuse addresses
        //
        public const uint EFUSE_SECURE_HASH_ADDRESS = 0x0014;
        public const uint EFUSE_HASH_ZEROS_ADDRESS = 0x0026;
        public const uint EFUSE_DAR_ADDRESS = 0x0027;
        public const uint EFUSE_SAR_ADDRESS = 0x0029;
        public const uint EFUSE_LIFE_CYCLE_ADDRESS = 0x002B;
        public const uint EFUSE_CUSTOMER_DATA_ADDRESS = 0x0040;

        /// <summary>
        /// The fields lie inside the 0x80-byte eFuse section: hash 0x14 to 0x23, hash zeros 0x26,
        /// DAR 0x27 to 0x28, SAR 0x29 to 0x2A, life cycle 0x2B, and customer data 0x40 to 0x7F,
        /// which is the section's last byte.
        /// </summary>
        public const uint EFUSE_SECURE_HASH_LENGTH = 0x10;
        public const uint EFUSE_HASH_ZEROS_LENGTH = 0x1;
        public const uint EFUSE_DAR_LENGTH = 0x2;
        public const uint EFUSE_SAR_LENGTH = 0x2;
        public const uint EFUSE_LIFE_CYCLE_LENGTH = 0x1;
        public const uint EFUSE_CUSTOMER_DATA_LENGTH = 0x40;

        //
        //  Certificate
        //
        public const uint ECC_PUBLIC_KEY_SIZE = 64;
        public const uint CERTIFICATE_SIZE = 0x2000;

        //
        // GET_PROPERTIES API defines
        //
        public const uint GET_PROPERTIES_SIZE = 198;

        //
        // SYSCALL buffers max sizes
        //
        public const uint SYSCALL_MAX_SIZE_AREA = 8192;

        /// <summary>
        /// AlgoIfnTraveoData.Init allocates one array of this many bytes and one of eight times as
        /// many entries (1024), one per bit.
        /// </summary>
        public const uint EFUSE_SECTION_SIZE_IN_BYTES = 0x80;
        public const uint CERT_SERIAL_NUMBER_SIZE = 20;

        public const uint REGION_HASH_OPCODE = 0x31000000;
        public const uint ROT_OR_PROV_OPCODE = 0x33000000;
        public const uint ROT_CMD = 0x00;
        public const uint PROV_CMD = 0x01;

        public const uint REGION_HASH_OPCODE_COMPARE = 0xFF;
        public const uint REGION_HASH_OPCODE_SHA256 = 0x02;
        #endregion

        /// <summary>
        /// The ReadOnlyDictionary wrapper lets callers look IDs up but not add or remove them. The
        /// initializer calls Add for each entry, so a repeated key would throw while the type
        /// initializes; the 14 keys here are distinct. Reading an absent ID through the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static readonly ReadOnlyDictionary<uint, string> IdToDeviceDescription = new ReadOnlyDictionary<uint, string>(new System.Collections.Generic.Dictionary<uint, string>()
        {
            {0xE3E22300,"CYT2B77CADQ0AZ-GS, TVIIBE4M/CYT2BL, 144-TQFP, 4160k, 96k"},
            {0xE3EA2300,"CYT2B78CADQ0AZ-GS, TVIIBE4M/CYT2BL, 176-TQFP, 4160k, 96k"},
            {0xE6E21300,"CYT2B97CACQ0AZ-GS, TVIIBE4M/CYT2BL, 144-TQFP, 2112k, 128k"},
            {0xE6EA1300,"CYT2B98CACQ0AZ-GS, TVIIBE4M/CYT2BL, 176-TQFP, 2112k, 128k"},
            {0xEA081100,"CYT2BL7CAAQ1AZ-GS, TVIIBE4M/CYT2BL, 144-TQFP, 4160k, 128k"},
            {0xEA0A1100,"CYT2BL8CAAQ1AZ-GS, TVIIBE4M/CYT2BL, 176-TQFP, 4160k, 128k"},
            {0xEC031100,"CYT2CL7BAAQ0AZ-GS, TVIICE4M/CYT2CL, 144-LQFP, 4160k, 128k"},
            {0xEC011100,"CYT2CL8BAAQ0AZ-GS, TVIICE4M/CYT2CL, 176-LQFP, 4160k, 128k"},
            {0xE91A1200,"CYT3BB7CEBQ0AE-GS, TVIIBH4M/CYT3, 144-TEQFP, 4160k, 256k"},
            {0xE91B1200,"CYT3BB8CEBQ0AE-GS, TVIIBH4M/CYT3, 176-TEQFP, 4160k, 256k"},
            {0xE91C1200,"CYT3BBBCEBQ0BZ-GS, TVIIBH4M/CYT3, 272-BGA, 4160k, 256k"},
            {0xE91E1200,"CYT4BB7CEBQ0AE-GS, TVIIBH4M/CYT3, 144-TEQFP, 4160k, 256k"},
            {0xE91F1200,"CYT4BB8CEBQ0AE-GS, TVIIBH4M/CYT3, 176-TEQFP, 4160k, 256k"},
            {0xE8182200,"CYT4DNJBHSQ1BZ-GS, TVIIBH4M/CYT4, 327-FBGA, 6336k, 128k"}
      });

    }
}
