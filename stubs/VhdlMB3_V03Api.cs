// Stand-in for the hardware: the FPGA board, the MicroBlaze (MB) running the VSwdTraveo program and the
// Traveo II chip on SWD. It answers the MB mailbox the way AlgoSwdDesignTraveo and AlgoIfnTraveoCommands
// expect, computing every answer from its own state. Choices made here (the code leaves them open):
// - generate hash (SROM 0x1E): the first 16 bytes of SHA-256 over the supervisory flash
//   (0x17000000, 0x8000 bytes); the zero count is the number of zero bits in those 16 bytes;
// - region hash (SROM 0x31): type 0xFF answers status only (success); any other type answers the
//   SHA-256 of the region, {32, scratch+0x20} at scratch+0x10 and the hash bytes at scratch+0x20.
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Security.Cryptography;
using DataIO.Logger;

namespace AlgoPhy
{
    /// <summary>
    /// Simulates a programmer board and its target: supply and pin state, a MicroBlaze mailbox kept
    /// as a word dictionary, sparse 0x1000-byte pages that start as 0xFF in flash ranges and 0
    /// elsewhere, SWD register values and a fuse array. Releasing reset with a program loaded puts
    /// a handshake value in Status. After that, writing a nonzero word to Command runs Execute,
    /// which takes Address, DataLength and the parameters from the mailbox, works on target memory,
    /// stores the result in Status and clears Command. Write and verify commands consume the bytes
    /// last given to StartWriteDmaTransfer, and read commands fill a buffer that
    /// StartReadDmaTransfer copies out; each records a CRC-32. Command 0x1A dispatches SROM calls
    /// on the top byte of the call word. Compare mismatches report actual, expected, address and
    /// mask in ParamC to ParamF.
    /// </summary>
    public class VhdlMB3_V03Api : IAlgoFpgaApi
    {
        private static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // Mailbox offsets and values, as AlgoSwdDesignTraveo defines them.
        private const uint Status = 0x0, Command = 0x4, DataLength = 0x8, Address = 0xC, Data = 0x10, Scratch = 0x24;
        private const uint ParamA = 0x38, ParamB = 0x3C, ParamC = 0x40, ParamD = 0x44, ParamE = 0x48, ParamF = 0x4C;
        private const uint DebugSwdId = 0x78, CrcValue = 0x7C, HsCode1 = 0x120055AA, HsCode2 = 0x6700AA55;
        private const uint SwdOk = 0x0, SwdAckWait = 0x1, SwdFailure = 0xA, SwdCmpBlk = 0xB, SwdUnexpectedId = 0xE;
        private const uint SromSuccess = 0xA0000000, SromFail = 0xF0000001;
        private const uint PageSize = 0x1000, RowSize = 0x200;

        private readonly Dictionary<uint, uint> _mb = new();
        private readonly Dictionary<uint, byte[]> _pages = new();
        private readonly Dictionary<uint, uint> _swdRegisters = new();
        private readonly byte[] _fuses = new byte[512];
        private byte[] _program = Array.Empty<byte>();
        private byte[] _readStream = Array.Empty<byte>();
        private byte[] _writeStream = Array.Empty<byte>();
        private byte[] _uniqueId;

        public VhdlMB3_V03Api()
        {
            UniqueId = new byte[] { 0x54, 0x56, 0x49, 0x49, 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };
        }

        // Chip identity; the defaults describe the AlgoIfnTraveo part.
        public uint FamilyId { get; set; } = 0x106;
        public uint SiliconId { get; set; } = 0xE818;
        public uint RevisionMajor { get; set; } = 2;
        public uint RevisionMinor { get; set; } = 2;
        public uint SwdIdCode { get; set; } = 0x6BA02477;
        public byte[] UniqueId
        {
            get => _uniqueId;
            set { _uniqueId = value; WriteBytes(0x16000600, value); }
        }

        // Flash sector layout, large sectors first, then small.
        public uint MainFlashLargeSectorCount { get; set; } = 190;
        public uint WorkFlashLargeSectorCount { get; set; } = 48;

        // Board state.
        public Dictionary<string, bool> Pins { get; } = new();
        public float VccVolts { get; private set; }
        public float VioVolts { get; private set; }
        public bool MbInReset { get; private set; }
        public byte[] Fuses => _fuses;

        public void SetPin(string pin, bool high) => Pins[pin] = high;
        public void VccPowerUp(float volts) => VccVolts = volts;
        public void VioPowerUp(float volts) => VioVolts = volts;
        public void VccPowerDown() => VccVolts = 0;
        public void VioPowerDown() => VioVolts = 0;

        public void MBControl(MBControlE control, bool on)
        {
            MbInReset = on;
            _mb[Status] = !on && _program.Length > 0 ? HsCode1 : 0;
        }

        /// <summary>Loads the MB program image; the MB runs it once reset is released.</summary>
        public void LoadProgram(byte[] image) => _program = image ?? Array.Empty<byte>();

        /// <summary>Host side of a DMA write or verify: the bytes the next DMA command consumes.</summary>
        public void StartWriteDmaTransfer(byte[] data, int length) => _writeStream = data[..length];

        /// <summary>Host side of a DMA read: hands over the bytes the last read command produced.</summary>
        public void StartReadDmaTransfer(byte[] data, int length) =>
            Array.Copy(_readStream, data, Math.Min(length, Math.Min(_readStream.Length, data.Length)));

        public virtual uint MBReadMemory(uint address, bool debug = false)
        {
            uint value = _mb.GetValueOrDefault(address);
            if (debug) Logger.Info("MB[0x{0:X}] = 0x{1:X8}", address, value);
            return value;
        }

        public virtual void MBWriteMemory(uint value, uint address)
        {
            _mb[address] = value;
            if (address == Command && value != 0 && !MbInReset && _program.Length > 0)
            {
                _mb[Status] = Execute(value);
                _mb[Command] = 0;
            }
        }

        private uint Mb(uint address) => _mb.GetValueOrDefault(address);

        private uint Execute(uint command)
        {
            uint address = Mb(Address), length = Mb(DataLength);
            switch (command)
            {
                case 15:
                    return HsCode2;
                case 0x01:
                    _swdRegisters[SwdRegister(Mb(ParamA))] = Mb(ParamB);
                    return SwdOk;
                case 0x02:
                    _mb[Data] = _swdRegisters.GetValueOrDefault(SwdRegister(Mb(ParamA)));
                    return SwdOk;
                case 0x11:
                    if (Mb(ParamA) == SwdIdCode) return SwdOk;
                    _mb[DebugSwdId] = SwdIdCode;
                    return SwdUnexpectedId;
                case 0x18:
                    WriteWord(Mb(ParamA), Mb(ParamB));
                    return SwdOk;
                case 0x19:
                    _mb[Data] = ReadWord(Mb(ParamA));
                    return SwdOk;
                case 0x13:
                    for (uint i = 0; i < length; i += 4) _mb[address + i] = ReadWord(Mb(ParamA) + i);
                    return SwdOk;
                case 0x12:
                    for (uint i = 0; i < length; i += 4)
                    {
                        uint actual = ReadWord(Mb(ParamA) + i), expected = Mb(address + i);
                        if (actual != expected) return Mismatch(SwdCmpBlk, actual, expected, Mb(ParamA) + i, 0xFFFFFFFF);
                    }
                    return SwdOk;
                case 0x1A:
                    uint result = CallSrom(Mb(ParamA), Mb(Scratch));
                    _mb[Data] = result;
                    if ((Mb(ParamA) & 1) == 0) WriteWord(Mb(Scratch), result);
                    return SwdOk;
                case 0x20:
                    _readStream = ReadBytes(address, length);
                    _mb[CrcValue] = Crc32.HashToUInt32(_readStream);
                    return SwdOk;
                case 0x22:
                case 0x23:
                case 0x24:
                    byte[] stream = _writeStream[..(int)Math.Min(length, (uint)_writeStream.Length)];
                    if (command == 0x24)
                        for (uint row = address & ~(RowSize - 1); row < address + length; row += RowSize)
                            WriteBytes(row, Blank(RowSize));
                    WriteBytes(address, stream);
                    _mb[CrcValue] = Crc32.HashToUInt32(stream);
                    return SwdOk;
                case 0x21:
                case 0x30:
                    _mb[CrcValue] = Crc32.HashToUInt32(_writeStream);
                    for (uint i = 0; i + 4 <= length && i + 4 <= _writeStream.Length; i += 4)
                    {
                        uint actual = ReadWord(address + i), expected = BitConverter.ToUInt32(_writeStream, (int)i);
                        if (actual != expected) return Mismatch(SwdAckWait, actual, expected, address + i, 0xFFFFFFFF);
                    }
                    return SwdOk;
                default:
                    return SwdFailure;
            }
        }

        private uint Mismatch(uint status, uint actual, uint expected, uint address, uint mask)
        {
            _mb[ParamC] = actual;
            _mb[ParamD] = expected;
            _mb[ParamE] = address;
            _mb[ParamF] = mask;
            return status;
        }

        /// <summary>Bit 0 set: the call word holds the arguments; clear: they are in SRAM at scratch.</summary>
        private uint CallSrom(uint callWord, uint scratch)
        {
            uint word = (callWord & 1) != 0 ? callWord : ReadWord(scratch);
            switch (word >> 24)
            {
                case 0x00 when ((word >> 8) & 0xFF) == 0:
                    return SromSuccess | (RevisionMajor & 0xF) << 20 | (RevisionMinor & 0xF) << 16 | (FamilyId & 0xFFFF);
                case 0x00 when ((word >> 8) & 0xFF) == 1:
                    return SromSuccess | (SiliconId & 0xFFFF);
                case 0x03 when ((word >> 8) & 0xFFFF) < _fuses.Length:
                    return SromSuccess | _fuses[(word >> 8) & 0xFFFF];
                case 0x01:
                    _fuses[((word >> 12) & 0xF) * 32 + ((word >> 16) & 0xFF)] |= (byte)(1 << (int)((word >> 8) & 0x7));
                    return SromSuccess;
                case 0x14:
                    uint sector = ReadWord(scratch + 4);
                    uint size = SectorSize(sector);
                    WriteBytes(sector & ~(size - 1), Blank(size));
                    return SromSuccess;
                case 0x05:
                case 0x06:
                    WriteBytes(ReadWord(scratch + 8), ReadBytes(ReadWord(scratch + 12), RowSize));
                    return SromSuccess;
                case 0x1E:
                    byte[] hash = SHA256.HashData(ReadBytes(0x17000000, 0x8000))[..16];
                    WriteBytes(scratch + 4, hash);
                    int zeros = 0;
                    foreach (byte b in hash) zeros += 8 - System.Numerics.BitOperations.PopCount(b);
                    WriteWord(scratch + 20, (uint)zeros);
                    return SromSuccess;
                case 0x31:
                    if (((word >> 8) & 0xFF) == 0xFF) return SromSuccess;
                    uint request = ReadWord(scratch + 4);
                    WriteBytes(scratch + 0x20, SHA256.HashData(ReadBytes(ReadWord(request + 4), ReadWord(request))));
                    WriteWord(scratch + 0x10, 32);
                    WriteWord(scratch + 0x14, scratch + 0x20);
                    WriteWord(scratch + 4, scratch + 0x10);
                    return SromSuccess;
                default:
                    return SromFail;
            }
        }

        private uint SectorSize(uint address)
        {
            if (address >> 24 == 0x10)
                return address - 0x10000000 < MainFlashLargeSectorCount * 0x8000 ? 0x8000u : 0x2000u;
            return address - 0x14000000 < WorkFlashLargeSectorCount * 0x800 ? 0x800u : 0x80u;
        }

        /// <summary>The key of an AP/DP register in an SWD request: APnDP and A[3:2], without RnW.</summary>
        private static uint SwdRegister(uint request) => (request >> 1) & 0xD;

        private static bool IsFlash(uint address) => address >> 24 is 0x10 or 0x14 or 0x17;

        private static byte[] Blank(uint length)
        {
            byte[] bytes = new byte[length];
            Array.Fill(bytes, (byte)0xFF);
            return bytes;
        }

        private byte[] Page(uint address)
        {
            uint key = address & ~(PageSize - 1);
            if (!_pages.TryGetValue(key, out byte[] page))
            {
                page = new byte[PageSize];
                if (IsFlash(key)) Array.Fill(page, (byte)0xFF);
                _pages[key] = page;
            }
            return page;
        }

        public byte[] ReadBytes(uint address, uint length)
        {
            byte[] bytes = new byte[length];
            for (uint i = 0; i < length; i++) bytes[i] = Page(address + i)[(address + i) & (PageSize - 1)];
            return bytes;
        }

        public void WriteBytes(uint address, byte[] bytes)
        {
            for (uint i = 0; i < bytes.Length; i++) Page(address + i)[(address + i) & (PageSize - 1)] = bytes[i];
        }

        private uint ReadWord(uint address) => BitConverter.ToUInt32(ReadBytes(address, 4));

        private void WriteWord(uint address, uint value) => WriteBytes(address, BitConverter.GetBytes(value));
    }
}
