namespace NorsaVex.Compass.DataController.DataSetMeasurementTableAdapters
{
    using System.Data.SqlClient;
}
