/*
 * Byte-sized pass/fail result code, with PASS equal to zero.
 */
namespace AlgoIfnTraveo;

public enum CYPSOC6PASSFAIL : byte
{
    PASS = 0,
    FAIL = 1
}
