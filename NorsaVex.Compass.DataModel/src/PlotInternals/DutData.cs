/*
 * Exposes dual-channel time-waveform records as plottable scalar data. DutCollection holds an
 * array of Dut records for a time window and hands out one DualTime wrapper per record through its
 * indexer. DualTime lays a record's X and Y sample arrays out on one flat index range and turns
 * each sample into a DutDataPoint whose X is its time, computed from timeSpan and triggerDelay.
 * DualTime also derives tacho-pulse sample positions and X/Y magnitudes from the same record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotInternals
{
  /// <summary>
  /// Dual-channel time waveforms. Tracking, trigger type and trigger delay are taken from the first
  /// record only.
  /// </summary>
  public class DutCollection : ScalarDataBaseclass, IScalarDataList
  {
    #region Fields

    private readonly NodeKey key;
    private string name;
    /// <summary>
    /// The caller's array is stored by reference. It may be null, and Count then reports zero.
    /// </summary>
    private readonly Dut[] dutData;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// IsLoaded is set true even for an empty or null record array. The window bounds are kept as
    /// Unix time in MinZ and MaxZ.
    /// </summary>
    public DutCollection(NodeKey key, DateTime start, DateTime end, Dut[] dtdata)
    {
      this.key = key;
      IsLoaded = true;
      dutData = dtdata;
      MinZ = UnixTime.FromDateTime(start);
      MaxZ = UnixTime.FromDateTime(end);
    }

    #endregion Constructors

    #region Protected Classes

    /// <summary>
    /// Walks the collection only through its Count and indexer, so with a DutCollection each
    /// Current builds a fresh DualTime.
    /// </summary>
    protected class Enumerator : IEnumerator
    {
      #region Fields

      private readonly IScalarDataList collection;
      private int position = -1;

      #endregion Fields

      #region Constructors

      internal Enumerator(IScalarDataList collection)
      {
        this.collection = collection;
      }

      #endregion Constructors

      #region Methods

      #region Public Methods

      #region IEnumerator Members

      /// <summary>
      /// Past the end, position keeps growing and every further call returns false.
      /// </summary>
      public bool MoveNext()
      {
        position++;
        return (position < collection.Count);
      }

      public void Reset()
      {
        position = -1;
      }

      public Object Current
      {
        get
          {
            // There is no bounds check here, so what happens before the first MoveNext or after
            // the last is up to the collection's indexer.
            return collection[position];
          }
      }

      #endregion IEnumerator Members

      #endregion Public Methods

      #endregion Methods
    }

        #endregion Protected Classes

    #region Properties

    public bool IsLoaded { get; private set; }
    /// <summary>
    /// The Count &gt; 0 test short-circuits, so dutData[0] is never read when the array is empty or
    /// null.
    /// </summary>
    public bool IsTracking { get { return Count > 0 && dutData[0].Tracking; } }
    public bool IsTachoTrigger { get { return Count > 0 && dutData[0].triggerValue == analyzerTriggerEnum.TachoPulse; } }
    /// <summary>
    /// -1 signals that there are no records.
    /// </summary>
    public float TriggerDelay { get { return Count <= 0 ? -1 : dutData[0].triggerDelay; } }
    public int Count
    {
      get
        {
          if (dutData != null)
            return dutData.Length;
          return 0;
        }
    }

    public double MinZ { get; private set; }
    public double MaxZ { get; private set; }
    /// <summary>
    /// An index outside 0..Count-1 fails on the array access. Name is read at access time, so a
    /// later rename affects only wrappers built afterwards.
    /// </summary>
    public IScalarData this[int index]
    {
      get
        {
          // A new DualTime wrapper is built on each access, carrying the collection's name.
          return new DualTime(dutData[index])
            {
              Name = name
            };
        }

    }

    #endregion Properties

    #region Public Methods

    #region IEnumerable Members

    /// <summary>
    /// Each call returns a new enumerator, so separate loops do not share a position.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion IEnumerable Members

    #region Inamed Members

    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }

    #endregion Inamed Members

    #endregion Public Methods
  }
  /// <summary>
  /// One dual-channel waveform. Indexes 0 to X.Length-1 are channel X, and the rest are channel Y
  /// on the same time axis.
  /// </summary>
  [Serializable]
  public class DualTime : ScalarDataBaseclass, IScalarData
  {
    #region Fields

    /// <summary>
    /// GetDut returns this same Dut instance.
    /// </summary>
    private readonly Dut dualTime;
    private string name;

    #endregion Fields

    #region Constructors
    public DualTime(Dut dualTime)
    {
      this.dualTime = dualTime;
    }
    #endregion

    #region Public Methods

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion IEnumerable Members

    public Dut GetDut()
    {
      return dualTime;
    }

    #endregion Public Methods
    #region Properties

    /// <summary>
    /// Only X is checked, and Count relies on this to decide whether Y is read.
    /// </summary>
    public bool IsLoaded { get { return dualTime.X != null; } }

    public int Count
    {
      get
        {
          // Assumes Y is non-null whenever X is.
          return !IsLoaded ? 0 : dualTime.X.Length + dualTime.Y.Length;
        }
    }
    public IScalarPoint this[int index]
    {
      get
        {
          // The sample spacing is timeSpan/X.Length, and both channels reuse it. For example,
          // timeSpan 2 with 1000 samples gives 0.002 per sample, offset by triggerDelay.
          int sec = dualTime.X.Length;
          // With X.Length 1000, index 1500 reads Y[500] at time 500 * timeSpan / 1000 +
          // triggerDelay, the same time as X[500]. An empty X yields null even if Y has samples.
          return
            dualTime.X.Length == 0
              ? (IScalarPoint)null
              : new DutDataPoint(
                index < dualTime.X.Length
                  ? dualTime.X[index]
                  : dualTime.Y[index - dualTime.X.Length],
                index < dualTime.X.Length
                  ? (index * (dualTime.timeSpan / sec)) + dualTime.triggerDelay
                  : ((index - dualTime.X.Length) * (dualTime.timeSpan / sec)) + dualTime.triggerDelay);
        }
    }
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }
    public double MinX
    {
      get { return dualTime.triggerDelay; }
    }
    /// <summary>
    /// For an empty record MaxX is 0, but MinX still returns triggerDelay.
    /// </summary>
    public double MaxX { get { return Count == 0 ? 0f : dualTime.timeSpan + dualTime.triggerDelay; } }

    public DateTime TimeStamp
    {
      get
        {
          return (UnixTime.ToDateTime(dualTime.Time));
        }
    }
    /// <summary>
    /// A record carries a single Time, so this equals TimeStamp.
    /// </summary>
    public DateTime LastTimeStamp
    {
      get
      {
        return (UnixTime.ToDateTime(dualTime.Time));
      }
    }
    /// <summary>
    /// The fallback of 1 covers an empty record and a zero timeSpan, which would otherwise divide
    /// by zero. In all other cases it is the same spacing the indexer uses.
    /// </summary>
    public double XResolution
    {
      get
        {
          return Count == 0
                   ? 1f
                   : dualTime.timeSpan == 0
                       ? 1f
                       : dualTime.timeSpan / dualTime.X.Length;
        }
    }

    public float Rpm { get { return dualTime.Speed; } }
    /// <summary>
    /// One speed per record, so the maximum is the speed itself.
    /// </summary>
    public float MaxRpm { get { return Rpm; } }
    public int CPBOffset { get { return 0; } }
    #endregion Properties

    /// <summary>
    /// Returns sample indices of tacho pulses, assuming one pulse per unit of time. The list is
    /// empty unless tacho-triggered and tracking.
    /// </summary>
    public ArrayList GetTriggerPoints()
    {
      var points = new ArrayList();
      // X is read before the trigger check, so X must be non-null even when the method returns
      // early.
      int xSize = dualTime.X.Length;
      if (dualTime.triggerValue != analyzerTriggerEnum.TachoPulse || !dualTime.Tracking)
        return points;

      //Calc slope
      double nswx = Convert.ToDouble(xSize)/Convert.ToDouble(dualTime.timeSpan);
      double x;
      double triggerPosition;
      // nswx is samples per unit of time. With xSize 1000 and timeSpan 2 it is 500. A delay of
      // -2.3 puts the first pulse at 0.3 * 500 = 150, and a delay of 1.25 puts it at 0.75 * 500 =
      // 375. A positive whole-number delay such as 2 gives mod 0, so the first pulse lands at a
      // full nswx, not at 0.
      if (0 == dualTime.triggerDelay)
        triggerPosition = 0;
      else if (dualTime.triggerDelay < 0)
      {
        // The fractional part of the delay, always in [0, 1), gives the first pulse position.
        double sub = (double)(-dualTime.triggerDelay) % 1;
        triggerPosition = nswx*sub;
      }
      else
      {
        double mod = (double)dualTime.triggerDelay % 1;
        triggerPosition = nswx*(1 - mod);
      }
      // If even the first pulse falls beyond the buffer, no points are returned.
      if (Math.Round( triggerPosition) >= xSize)
        return points;

      // Convert.ToInt32 rounds half to even, as Math.Round does by default, so the stored index
      // matches the value that was bounds-checked.
      points.Add( Convert.ToInt32(triggerPosition));

      x= triggerPosition;
      // Each position is taken from the first pulse plus i * nswx, not accumulated step by step,
      // so rounding does not drift. With first pulse 375, nswx 500 and xSize 1000, the points are
      // 375 and 875, and 1375 ends the loop.
      for (int i = 1; i < xSize; i++)
      {
        triggerPosition = x + (i* nswx);
        if (Math.Round( triggerPosition) >= xSize)
          break;
        points.Add( Convert.ToInt32(triggerPosition));
      }

      return points;
    }

    /// <summary>
    /// A new Dut is built, so setting fields on the clone's record leaves the original record
    /// unchanged.
    /// </summary>
    public DualTime Clone()
    {
      // The sample arrays are shared with the original, not copied.
      var clone = new DualTime(new Dut
        {
          Tracking = dualTime.Tracking,
          X = dualTime.X,
          Y = dualTime.Y,
          Speed = dualTime.Speed,
          Time = dualTime.Time, 
          timeSpan=dualTime.timeSpan,
          triggerDelay = dualTime.triggerDelay,
          triggerValue = dualTime.triggerValue
        });
      clone.Name = Name;
      return clone;
    }

    /// <summary>
    /// size comes from Count, not X.Length, so the split at Count/2 falls on the X/Y boundary only
    /// when both channels have the same length.
    /// </summary>
    public float[] Magnitudes
    {
      get
      {
        // Pairs X[k] with Y[k] and returns sqrt(x²+y²) for each, so the length is half of Count.
        int size = Count/2;
        var xValues = Enumerable.Range(0, size).Select(k => this[k].YLast.Value);
        var yValues = Enumerable.Range( size,size).Select(k => this[k].YLast.Value);
        return xValues.Zip( yValues, (x,y)=>(float)Math.Sqrt( x*x + y*y)).ToArray();
      }
    }
  }

  /// <summary>
  /// An immutable time/value pair. The min, max and last Y values all report the single sample.
  /// SingleAirGap also uses it for pole readings.
  /// </summary>
  [Serializable]
  struct DutDataPoint : IScalarPoint
  {
    #region Fields

    private readonly float dataValue;
    private readonly float timeValue;

    #endregion Fields

    #region Constructors

    internal DutDataPoint(float data, float time)
    {
      dataValue = data;
      timeValue = time;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// The time is stored as float and widened on each read.
    /// </summary>
    public double X { get { return Convert.ToDouble(timeValue); } }
    public MeasurementValue YMin { get { return new MeasurementValue(dataValue); } }
    public MeasurementValue YMax { get { return new MeasurementValue(dataValue); } }
    public MeasurementValue YLast { get { return new MeasurementValue(dataValue); } }

    #endregion Properties
  }
}
