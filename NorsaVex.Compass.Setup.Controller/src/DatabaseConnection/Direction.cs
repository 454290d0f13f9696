#region Using directives

#endregion

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	#region Direction

	/// ----------------------------------------------------------------
	/// Namespace:		NorsaVex.Compass.Setup.Controller.DatabaseConnection
	/// Class:			Direction
	/// <summary>
	/// Defines the direction of the data: save to file or load from file
	/// </summary>
	/// ----------------------------------------------------------------
	public enum Direction
	{
		/// <summary>
		/// Save is the default value (zero), so an unassigned Direction means save to file.
		/// </summary>
		Save,

		/// <summary>
		/// New members go after Load so the values that are already stored keep their meaning.
		/// </summary>
		Load,

		/// <summary>
		/// The database handlers write ToDB for the save direction.
		/// </summary>
		ToDB = Save
	}

	#endregion
}
