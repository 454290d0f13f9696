namespace NorsaVex.Compass.DataModel
{
    using System.Web.Caching;
    using System.Windows.Forms;

    using log4net;

    using NorsaVex.Compass.Duplicate;
    using NorsaVex.Compass.ServerCommunication;
    using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
    using MeasurementEnum = NorsaVex.Compass.CommonDataModel.MeasurementEnum;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.GridDataConverters;

}
