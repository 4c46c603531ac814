/*
 * Four adjacent, non-overlapping bit masks covering bits 0–30 of a uint.
 */
namespace AlgoIfnTraveo
{
	public enum BriteroPsoc6ErrorCodesThreshold : uint {
		/// <summary>
		/// Bits 26–30; bit 31 lies in no mask.
		/// </summary>
		L1  = 0x7C000000,
		L2  = 0x3F00000,
		L3  = 0xFF800,
		L4  = 0x7FF
	}
}
