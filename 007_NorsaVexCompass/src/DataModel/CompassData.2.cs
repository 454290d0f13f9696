using log4net;

using NorsaVex.Compass.Common;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.GridDataConverters;

using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;

namespace NorsaVex.Compass.DataModel
{
}
