
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
}
