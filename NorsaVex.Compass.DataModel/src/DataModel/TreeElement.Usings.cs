namespace NorsaVex.Compass.DataModel
{
    using System.Web.Caching;
    using System.Windows.Forms;

    using log4net;

    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.GridDataConverters;

}
