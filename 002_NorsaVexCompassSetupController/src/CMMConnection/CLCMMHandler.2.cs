using NorsaVex.Diagnostics;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.ModbusEditorControl;
using NorsaVex.Compass.Setup.SetupRepository;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
}
