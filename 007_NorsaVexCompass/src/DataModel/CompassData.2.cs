using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.GridDataConverters;


namespace NorsaVex.Compass.DataModel
{
}
