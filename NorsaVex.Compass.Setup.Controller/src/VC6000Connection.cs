
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.Controller.CMMConnection; //Modbus UI Generation

using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller
{
}
