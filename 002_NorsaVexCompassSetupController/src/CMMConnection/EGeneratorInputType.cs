using System.Security;
using System.Net.NetworkInformation;
using System.Windows.Forms;

using Microsoft.Win32;

using NorsaVex.Diagnostics;
using NorsaVex.Compass.Setup.DataModel;

using NorsaVex.Compass.Setup.CLKit;

using NorsaVex.Compass.Setup.Controller.DataProvider;
using NorsaVex.Compass.Setup.Controller.DataSource;

using NorsaVex.Compass.Setup.DataModel.TaggedValueList;

using NorsaVex.Compass.Setup.ModbusEditorControl;

using NorsaVex.Compass.Setup.SetupRepository;

using NorsaVex.Compass.Setup.VC6000OpcDriver;

using NorsaVex.Compass.Setup.Controller.Service;

using NorsaVex.Compass.Setup.CLKit.DataAccess;
using NorsaVex.Compass.Setup.CLKit.HTTP_Library;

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
