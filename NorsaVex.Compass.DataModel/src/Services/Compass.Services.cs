namespace NorsaVex.Compass.Services
{
	using System.Windows.Forms;

	using log4net;

	using NorsaVex.Compass.LogViewServer;
	using NorsaVex.Compass.DataController.DataSetChannelTableAdapters;
	using NorsaVex.Compass.Services;
	using NorsaVex.Compass.UserPreference;
    using schemaVersion = NorsaVex.Compass.DataController.DataSetChannel.schemaVersionDataTable;
    using System.Web.Services;

    using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.GridDataConverters;
    using NorsaVex.Compass.CvmLicence;


}
