using NorsaVex.Diagnostics;

using NorsaVex.Compass.Setup.XmlTransmitter;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.TaggedValueList;

using NorsaVex.Compass.Setup.SetupRepository;

using NorsaVex.Compass.Setup.ModbusEditorControl;

using NorsaVex.Compass.Setup.Controller.DataProvider;
using NorsaVex.Compass.Setup.Controller.Service;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.SetupInterface;

namespace NorsaVex.Compass.Setup.Controller
{
}
