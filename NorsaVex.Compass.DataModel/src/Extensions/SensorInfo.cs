/*
 * Holds a sensor's colour and a tab-separated readout line that the properties split on each read.
 * Each property needs one more field than its index: Value needs at least two fields, and
 * SensorIndex needs six.
 */
using System.Drawing;

namespace NorsaVex.Compass.Extensions
{
  public class SensorInfo
  {
    public Color ItemColor { get; set; }

    public string ReadoutLine { get; set; }

    public string Value
    {
      get
      {
        string[] parts = ReadoutLine.Split('\t');
        return parts.Length > 1 ? parts[0] : string.Empty;
      }
    }

    public string Unit
    {
      get
      {
        string[] parts = ReadoutLine.Split('\t');
        return parts.Length > 2 ? parts[1] : string.Empty;
      }
    }

    public string Channel
    {
      get
      {
        string[] parts = ReadoutLine.Split('\t');
        return parts.Length > 3 ? parts[2] : string.Empty;
      }
    }

    public string MeasurementKey
    {
      get
      {
        string[] parts = ReadoutLine.Split('\t');
        return parts.Length > 4 ? parts[3] : string.Empty;
      }
    }

    public string SensorIndex
    {
      get
      {
        string[] parts = ReadoutLine.Split('\t');
        return parts.Length > 5 ? parts[4] : string.Empty;
      }
    }
  }
}
