/*
 * Holds per-device settings on top of SwdParameters: sizes, counts and start addresses of main,
 * work and SFlash, three further addresses, the expected family and silicon IDs, and the design
 * and command objects the operations call through.
 */
namespace AlgoIfnTraveo
{
    using System;

    using AlgoSwd;

    using AlgoSwdDesignIfnTraveo;

    [Serializable]
    public class SwdIfnTraveoParameters : SwdParameters
    {
        public uint MainFlashStartAddress;
        /// <summary>
        /// The read operation's bank B offset uses half of the large or small sector count times
        /// the matching sector size.
        /// </summary>
        public uint MainFlashLargeSectorSize;
        public uint MainFlashSmallSectorSize;
        public uint MainFlashLargeSectorCount;
        public uint MainFlashSmallSectorCount;
        public uint MainFlashSize;
        public uint MainFlashRowSize;
        public uint MainFlashRowCount;

        public uint WorkFlashStartAddress;
        public uint WorkFlashLargeSectorSize;
        public uint WorkFlashSmallSectorSize;
        public uint WorkFlashLargeSectorCount;
        public uint WorkFlashSmallSectorCount;
        public uint WorkFlashSize;
        public uint WorkFlashRowSize;
        public uint WorkFlashRowCount;

        public uint SFlashStartAddress;
        public uint SFlashSectorSize;
        public uint SFlashSectorCount;
        public uint SFlashSize;
        public uint SFlashRowSize;
        public uint SFlashRowCount;

        public uint AddressFlashCMainFlashSafety;
        public uint AddressFlashCWorkFlashSafety;
        public uint AddressChipUniqueId;

        public AlgoSwdDesignTraveo AlgoSwdDesignTraveo;

        public uint FamilyId;
        public uint SiliconId;

        /// <summary>
        /// Starts null and is copied by each operation's constructor, so it must be set before
        /// those are created.
        /// </summary>
        public AlgoIfnTraveoCommands IfnTraveoCommands = null;

        public SwdIfnTraveoParameters() : base()
        {
            this.AlgoSwdDesignTraveo = null;
        }

    }
}
