
using NorsaVex.Compass.Setup.XmlTransmitter;

using NorsaVex.Compass.Setup.DataModel;



using NorsaVex.Compass.Setup.Controller.CMMConnection;

namespace NorsaVex.Compass.Setup.Controller
{
}
