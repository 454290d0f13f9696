using System.Xml.XPath;


using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander;


namespace NorsaVex.Compass.Setup.Controller
{
}
