using NorsaVex.Diagnostics;

using NorsaVex.Compass.Setup.CLKit;
using NorsaVex.Compass.Setup.ConfigurableProperties;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.ImageHandling;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.NetworkDiscovery;
using NorsaVex.Compass.Setup.VC6000ComDriver;
using NorsaVex.Compass.Setup.VimCom;
using NorsaVex.Compass.Setup.XmlTransmitter;

using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Service;


namespace NorsaVex.Compass.Setup.Controller
{
}
