using System.Security;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Microsoft.Win32;

using NorsaVex.Compass.Setup.DataModel;









namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
	#region public enum EGeneratorInputType
	/// <summary>
	/// Chooses which input block kind is generated for a value: OPC, fast packet or sampler.
	/// </summary>
	public enum EGeneratorInputType
	{
		/// <summary>/// Fetched as type CLOPCInputBlock</summary>
		OPC,

		/// <summary>/// Fetched as type CLFastInputBlock</summary>
		Fast,

		/// <summary>/// Always sampler - type CLSampleBlock</summary>
		Sample
	}
	#endregion
}
