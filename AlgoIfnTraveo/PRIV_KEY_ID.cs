namespace AlgoIfnTraveo
{
	/// <summary>
	/// Defines the private key IDs
	/// </summary>
	public enum PRIV_KEY_ID : byte
	{ 
		/// <summary>
		/// Private key for HSM key pair
		/// </summary>
		HSM_PRIV_KEY = 0x01,
	}
}
