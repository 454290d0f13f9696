using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport {
	/// <summary>
	/// Representation of colors in a view designer.
	/// </summary>
	public enum RptParameterColor {
		/// <summary>
		/// Color is not specified
		/// </summary>
		Value,

		/// <summary>
		/// Color is title color (darkblue/white)
		/// </summary>
		Title,

		/// <summary>
		/// Color is caption color (lightblue/black)
		/// </summary>
		Caption,

		/// <summary>
		/// Color is danger color (red/black)
		/// </summary>
		Danger,

		/// <summary>
		/// Color is alert color (yellow/black)
		/// </summary>
		Alert,

		/// <summary>
		/// Color is alarm color (orange/black)
		/// </summary>
		Alarm,

		/// <summary>
		/// Color is reference color (darkgreen/white)
		/// </summary>
		Reference,
	}
} // end of namespace
