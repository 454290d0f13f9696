namespace NorsaVex.Compass.DataModel
{
    using NorsaVex.Compass.CvmLicence;
    using NorsaVex.Compass.DataController.DataSetChannelTableAdapters;
    using NorsaVex.Compass.DataController.DataSetOnlineSpectrumMeasurementTableAdapters;
    using NorsaVex.Compass.DataController.DataSetOnlineOrbitMeasurementTableAdapters;
    
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.Common;
    using NorsaVex.Compass.GridDataConverters;
    using NorsaVex.Compass.LogViewServer;

    using log4net;

    using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
    using MeasurementEnum = NorsaVex.Compass.CommonDataModel.MeasurementEnum;
using NorsaVex.Compass.ModServer;

}
