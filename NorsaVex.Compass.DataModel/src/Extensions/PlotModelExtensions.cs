/*
 * Helpers around plots: clearing measurements, folding segmented values into one scalar series,
 * and deep-copying objects through an XML serialization round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Xml.Serialization;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Extensions
{
  public static class PlotModelExtensions
  {
    /// <summary>
    /// The loop ends only when RemoveShowMeasurement shortens ShowMeasurements.
    /// </summary>
    public static void RemoveAllMeasurements(this PlotModel settings)
    {
      while (settings.ShowMeasurements.Length != 0)
      {
        var measurement = settings.ShowMeasurements[0];
        settings.RemoveShowMeasurement(measurement);
      }
    }

    /// <summary>
    /// Folds the rows column by column using max, or min for peak and unbalance values. For
    /// example, rows [1,5] and [3,2] give [3,5] with max and [1,2] with min. The column index
    /// becomes the point's x value. The results are written into data.Values[0] itself.
    /// </summary>
    public static IScalarData ConvertToScalarData(this SegData data, MeasName measurement, IList<SensorInfo> selectedSensors)
    {
      if (!selectedSensors.Any() || data == null) return null;

      Func<float, float, float> add = (first, second) => Math.Max(first, second);

      if ((measurement == MeasName.mnPeakValues) || (measurement == MeasName.mnUnbalValues))
        add = (first, second) => Math.Min(first, second);

      var tmp = data.Values[0];
      for (var i = 0; i < data.Values.Length; i++)
      {
        for (var j = 0; j < tmp.Length; j++)
        {
          tmp[j] = add(tmp[j], data.Values[i][j]);
        }
      }

      var list = new List<SpectrumDataPoint>();
      for (var i = 0; i < tmp.Length; i++)
      {
        list.Add(new SpectrumDataPoint(i, tmp[i]));
      }

      return new ScalarDataWrapper(null)
      {
        TimeStamp = UnixTime.ToDateTime(data.TimeStamp.Value),
        List = list,
      };
    }

    /// <summary>
    /// Serializes using the object's runtime type, so a null object throws when GetType is called
    /// on it.
    /// </summary>
    public static byte[] ToBytes(this object graph)
    {
      using (var memoryStream = new MemoryStream())
      {
        var serializer = new XmlSerializer(graph.GetType());
        serializer.Serialize(memoryStream, graph);
        memoryStream.Flush();
        return memoryStream.ToArray();
      }
    }

    public static T ToObj<T>(this byte[] value)
    {
      using (MemoryStream memoryStream = new MemoryStream(value))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        return (T)serializer.Deserialize(memoryStream);
      }
    }

    /// <summary>
    /// Deep-copies the value by serializing it to bytes and reading them back as T.
    /// </summary>
    public static T Copy<T>(this T value)
    {
      var bytes = value.ToBytes();
      return bytes.ToObj<T>();
    }
  }
}
