using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller
{
	#region SourceReference
	/// <summary>
	/// Values 0 to 4 are fixed; code that stores or compares the number depends on them.
	/// </summary>
	internal enum SourceReference
	{
		/// <summary>Upper left.</summary>
		A			= 0,

		/// <summary>Upper right.</summary>
		B			= 1,

		/// <summary>Lower right.</summary>
		C			= 2,

		/// <summary>Structural support where a module is (supposed to be) mounted.</summary>
		ParentSocket	= 3,

		/// <summary>Unknown reference position.</summary>
		Unknown		= 4,
	}
	#endregion
}
