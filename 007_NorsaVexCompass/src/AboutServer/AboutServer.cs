using System.Windows.Forms;

using NorsaVex.Compass.LogViewServer;
using NorsaVex.Compass.DataController.DataSetChannelTableAdapters;
using NorsaVex.Compass.Services;
using NorsaVex.Compass.UserPreference;
using schemaVersion = NorsaVex.Compass.DataController.DataSetChannel.schemaVersionDataTable;

using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.CvmLicence;
using System.Web.Services;

namespace NorsaVex.Compass.AboutServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void infoCompletedEventHandler(object sender, infoCompletedEventArgs e);
}
