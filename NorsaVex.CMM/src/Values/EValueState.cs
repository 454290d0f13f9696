namespace NorsaVex.CMM.Values
{
	/// <summary>
	/// Enum that represents the state of a measured value
	/// </summary>
	public enum EValueState
	{
		/// <summary>
		/// Zero is the default for an unset field, so a value that was never assigned reads as
		/// Undefined.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// A value register that was never filled holds an undefined value.
		/// </summary>
		Void = Undefined,
		Deactivated = 1,
		Valid = 2,
		Invalid = 3
	}
}
