using System.Windows.Forms;
using System.Xml.XPath;

using NorsaVex.Compass.Setup.DataModel;

using CompassProtocol = NorsaVex.Compass.Setup.Controller.CMMConnection.CLCMMConfig;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using System.Drawing.Imaging;

namespace NorsaVex.Compass.Setup.Controller
{
}
