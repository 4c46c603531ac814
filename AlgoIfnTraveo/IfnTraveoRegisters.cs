namespace AlgoIfnTraveo
{
    /// <summary>
    /// These are register addresses used for flash control. The comments beside them name each
    /// register.
    /// </summary>
    public class IfnTraveoRegisters
    {
        public static uint FLASH_KEYR => 0x40022004; //Keys Register
        public static uint FLASH_OPTKEYR => 0x40022008; // (Optional) Key Register for Flash Option Bytes
        public static uint FLASH_SR => 0x4002200C; // Status Register
        public static uint FLASH_CR => 0x40022010; //Control Register
        public static uint FLASH_OBR => 0x4002201C; //Optional Byte Register
        public static uint FLASH_WRPR => 0x40022020; //Write Protection Register
    }

    public class IfnTraveoRegisterValues
    {
        public static uint FLASH_SR_MSK => 0xFFFFFFEA;
        public static uint FLASH_CR_UNLOCKED_MSK => 0xFFFFC908;

        public static uint FLASH_CR_PG => 1;  // Flash programming Choice
        public static uint FLASH_CR_PER => 2;  // Page Erase Bit
        public static uint FLASH_CR_MER => 4;  // Mass Erase Bit
        public static uint FLASH_CR_OPTPG => 0x10;
        public static uint FLASH_CR_OPTER => 0x20;

        public static uint FLASH_CR_START => 0x40;  // Starting an erasure
        public static uint FLASH_CR_LOCK => 0x80;  // Flash Lock Bit

        public static uint FLASH_CR_OPTWRE => 0x200;
        public static uint FLASH_CR_OBL_LAUNCH => 0x2000;  // Force Reload from Flash

        //half key word values
        public static uint FLASH_KEY1 => 0x45670123;
        public static uint FLASH_KEY2 => 0xCDEF89AB;
    }

}
