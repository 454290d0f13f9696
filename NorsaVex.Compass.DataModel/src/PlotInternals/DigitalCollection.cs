/*
 * Wraps an array of digital-state samples as a scalar data series for plotting. Each sample's
 * Passive, Delayed and Active flags are mapped to the levels 1, 2 and 3. The constructor stores
 * the array and fixes the X range from the first and last samples. Each indexer read wraps one
 * stored sample in a new DigitalPoint.
 */
using System;
using System.Collections;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotInternals
{
  internal class DigitalCollection : ScalarDataBaseclass, IScalarData
  {
    #region Fields

    private readonly Di[] diData;
    #endregion Fields

    #region Constructors

    public DigitalCollection(NodeKey key, DateTime start, DateTime end, Di[] digital)
    {
      Key = key;
      StartTime = start;
      EndTime = end;
      diData = digital;
      // MinX and MaxX come from the first and last elements, not from a scan, so they are the true
      // range only when the array is in time order. An empty or null array sets both to 0.
      MinX = Count > 0 ? this[0].X : 0;
      MaxX = Count > 0 ? this[Count - 1].X : 0;
      isLoaded = true;
    }

    #endregion Constructors

    public bool IsLoaded
    {
      get
        {
          return isLoaded;
        }
    }

    private bool isLoaded;

    public DateTime StartTime
    {
      get;
      set;
    }

    public DateTime EndTime
    {
      get;
      set;
    }

    public int MaxPoints
    {
      get;
      set;
    }

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion IEnumerable Members

    public int Count
    {
      get
        {
          if (diData != null)
            return diData.Length;
          return 0;
        }
    }

    public IScalarPoint this[int index]
    {
      get
        {
          // Each read builds a fresh DigitalPoint around the stored sample, so nothing is cached
          // between accesses.
          return new DigitalPoint(diData[index]);
        }
    }

    [Serializable]
    private struct DigitalPoint : IScalarPoint
    {
      #region Fields

      private readonly Di point;

      internal DigitalPoint(Di point)
      {
        this.point = point;
      }

      #endregion Fields

      #region Properties

      public double X { get { return point.Time; } }
      /// <summary>
      /// YMin checks the flags from lowest to highest: Passive 1, Delayed 2, Active 3, and
      /// InvalidValue when none is set. For a sample with both Passive and Active set, YMin is 1
      /// and YMax is 3.
      /// </summary>
      public MeasurementValue YMin { get { return new MeasurementValue(point.Value.Passive ? 1.0f : (point.Value.Delayed ? 2.0f : (point.Value.Active ? 3.0f : (float)MeasurementValue.InvalidValue))); } }
      /// <summary>
      /// YMax checks the same flags from highest to lowest, so YMin and YMax together span every
      /// state flagged in the sample.
      /// </summary>
      public MeasurementValue YMax { get { return new MeasurementValue(point.Value.Active ? 3.0f : (point.Value.Delayed ? 2.0f : (point.Value.Passive ? 1.0f : (float)MeasurementValue.InvalidValue))); } }
      /// <summary>
      /// YLast compares the single Last state against the same 1/2/3 scale.
      /// </summary>
      public MeasurementValue YLast { get { return new MeasurementValue(point.Last == DiEnum.Passive ? 1.0f : (point.Last == DiEnum.Delayed ? 2.0f : (point.Last == DiEnum.Active ? 3.0f : (float)MeasurementValue.InvalidValue))); } }

      #endregion Properties
    }

    public string Name { get; set; }

    public double MinX { get; set; }
    public double MaxX { get; set; }

    public DateTime TimeStamp
    {
      get
        {
          // Both timestamps are the last sample's time, MaxX, read as Unix time. An empty
          // collection gives Unix time 0.
          return (UnixTime.ToDateTime(MaxX));
        }
    }
    public DateTime LastTimeStamp
    {
      get
      {
        return (UnixTime.ToDateTime(MaxX));
      }
    }
    public double XResolution
    {
      get
        {
          // This is the average spacing per sample. For example, MinX 100, MaxX 200 and Count 5
          // give 20. An empty collection returns 1 so the division never uses a zero Count.
          return Count == 0 ? 1 : (MaxX - MinX) / Count;
        }
    }

    /// <summary>
    /// Rpm is fixed at 0, and MaxRpm just returns it.
    /// </summary>
    public float Rpm { get { return 0; } }

    public float MaxRpm { get { return Rpm; } }
    public int CPBOffset { get { return 0; } }

    public NodeKey Key { get; set; }

  }
}
