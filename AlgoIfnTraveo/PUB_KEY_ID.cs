namespace AlgoIfnTraveo
{
  /// <summary>
  /// DATA is zero, so default(PUB_KEY_ID) already equals DATA.
  /// </summary>
  public enum PUB_KEY_ID : byte
  { 
		/// <summary>
		/// Public key for data key pair
		/// </summary>
		DATA = 0x00,
	}
}
