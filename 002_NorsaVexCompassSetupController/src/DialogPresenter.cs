using System.Windows.Forms;
using System.Xml.XPath;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.ModbusEditorControl;

using CompassProtocol = NorsaVex.Compass.Setup.Controller.CMMConnection.CLCMMConfig;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.VC6000ComDriver.CLM;
using NorsaVex.Compass.Setup.Controller.Service;
using System.Drawing.Imaging;
using NorsaVex.Diagnostics;

namespace NorsaVex.Compass.Setup.Controller
{
}
