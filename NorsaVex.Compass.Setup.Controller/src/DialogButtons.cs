using System;
using System.Windows.Forms;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller.CMMConnection;



namespace NorsaVex.Compass.Setup.Controller
{
	#region DialogButtons
	/// <summary>
	/// Values are separate bits, so buttons can be combined, e.g. Ok | Detail.
	/// </summary>
	[Flags]
	public enum DialogButtons
	{
		/// <summary>Has an "Ok" button</summary>
		Ok	= 1,

		/// <summary>Has a "Yes" and "No" button</summary>
		YesNo	= 2,

		/// <summary>Has a "Save" button</summary>
		Save	= 16,

		/// <summary>Has a "Detail" button. A "Detail" mode dialog is usually presented first.</summary>
		Detail	= 256,
	}
	#endregion
}
