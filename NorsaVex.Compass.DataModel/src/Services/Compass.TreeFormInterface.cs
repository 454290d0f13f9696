// log4net
using log4net;

// datacontroller

// Input / Output

// Datacontroller
using NorsaVex.Compass.DataController.DataSetChannelTableAdapters;
using NorsaVex.Compass.LogViewServer;

namespace NorsaVex.Compass.Services
{
}
