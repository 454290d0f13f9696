using NorsaVex.Diagnostics;

using NorsaVex.Compass.Setup.VC6000Data;
using NorsaVex.Compass.Setup.VC6000ComDriver;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Utility;
using NorsaVex.Compass.Setup.OpcConnector6000;
using NorsaVex.Compass.Setup.OpcConnector6000.OPCDA;
using NorsaVex.Compass.Setup.Controller.DataSource;
using NorsaVex.Compass.Setup.Controller.CMMConnection; //Modbus UI Generation

using NorsaVex.Compass.Setup.VC6000ComDriver.CLM;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller.Helpers;

namespace NorsaVex.Compass.Setup.Controller
{
}
