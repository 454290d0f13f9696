/*
 * OPC server parameter names; OPCServerUrl and OpcServerURL differ only in letter case but are
 * separate members, with values 0 and 3.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EOPCServerParameterNames ---

	[CLEnum]
  public enum EOPCServerParameterNames
	{
    OPCServerUrl,
    OPCServerProtocol,
    // Parameter names used by the setup controller (002).
    IPAddress,
    OpcServerURL,
    Server,
	}
  #endregion
}
