using System.Xml.XPath;

using NorsaVex.Diagnostics;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.FormulaInterpreter;
using NorsaVex.Compass.Setup.DataModel.TaggedValueList;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.NetworkDiscovery;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander;
using NorsaVex.Compass.Setup.Controller.Service;

using NorsaVex.Compass.Setup.OpcConnector6000;
using NorsaVex.Compass.Setup.VC6000ComDriver;
using NorsaVex.Compass.Setup.RepositoryXmlTransmitter;
using NorsaVex.Compass.Setup.VimCom;

namespace NorsaVex.Compass.Setup.Controller
{
}
