namespace SystemInfrastructure.MelnovelIO
{
	/// <summary>
	/// Enumeration containing information about the types of stop bits used in the serial port connection
	/// </summary>
	public enum CommStopBits
	{
		/// <summary>
		/// 1 Stop Bit will be used
		/// </summary>
		ONE = 0,
		/// <summary>
		/// 1 and 1/2 Stop Bits will be used
		/// </summary>
		ONE_AND_HALF,
		/// <summary>
		/// 2 Stop Bits will be used
		/// </summary>
		TWO,
		/// <summary>
		/// Stop Bits have not been set
		/// </summary>
		NOT_SET
	}

	/// <summary>
	/// Enumeration containing information about the types of parity bits used in the serial port connection
	/// </summary>
	public enum CommParity
	{
		/// <summary>
		/// No parity will be used
		/// </summary>
		NONE = 0,
		/// <summary>
		/// Odd Parity will be used
		/// </summary>
		ODD,
		/// <summary>
		/// Even Parity will be used
		/// </summary>
		EVEN,
		/// <summary>
		/// Mark Parity will be used
		/// </summary>
		MARK,
		/// <summary>
		/// Space Parity will be used
		/// </summary>
		SPACE,
		/// <summary>
		/// Parity has not been set
		/// </summary>
		NOT_SET
	}
}
