namespace AlgoIfnTraveo
{
	/// <summary>
	/// UNKNOWN is zero, so default or uninitialised values read as undefined protection, never as a
	/// real state. States run consecutively from VIRGIN to DEAD.
	/// </summary>
	public enum BriteroPsoc6ProtectionState : byte
	{
		/// <summary>
		/// If the protection bits are undefined
		/// </summary>
		UNKNOWN = 0x00,

		/// <summary>
		/// If the device is virgin. No secure application are there. The project name (JWT token) is also not there in flash
		/// </summary>
		VIRGIN = 0x01,

		/// <summary>
		/// If the device is normal mode. One valid secure application is there.
		/// </summary>
		NORMAL = 0x02,

		/// <summary>
		/// If the device is secure mode. One valid secure application is there.
		/// </summary>
		SECURE = 0x03,

		/// <summary>
		/// If the device is dead mode.
		/// </summary>
		DEAD = 0x04
	}
}
