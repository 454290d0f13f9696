/*
 * Builds a three-level view of segment data for plotting. SegDataCollection holds one
 * SingleSegData per received SegData. Each SingleSegData exposes the rows of its Values as
 * SingleAirGap series, and each SingleAirGap exposes its pole values as points that share one
 * time. Both enumerators walk by position through the owning interface's Count and indexer, so
 * they read live data rather than a snapshot.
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
  public class SegDataCollection : ISegDataList
  {
    #region Fields

    private readonly NodeKey key;
    private string name;
    private readonly SingleSegData[] segDataList;

    #endregion Fields

    #region Constructors

    public SegDataCollection(NodeKey key, DateTime start, DateTime end, SegData[] segList)
    {
      this.key = key;
      IsLoaded = true;
      // Every SegData is wrapped up front, in the same order. segList must not be null.
      segDataList = new SingleSegData[segList.Length];
      for (int i = 0; i < segList.Length; i++)
        segDataList[i] = new SingleSegData(segList[i]);
      // MinZ and MaxZ hold the requested window converted to Unix time, not the range of the
      // segments actually received.
      MinZ = UnixTime.FromDateTime(start);
      MaxZ = UnixTime.FromDateTime(end);
    }

    #endregion Constructors

    #region Protected Classes

    protected class Enumerator : IEnumerator
    {
      #region Fields

      private readonly ISegDataList collection;
      private int position = -1;

      #endregion Fields

      #region Constructors

      internal Enumerator(ISegDataList collection)
      {
        this.collection = collection;
      }

      #endregion Constructors

      #region Methods

      #region Public Methods

      #region IEnumerator Members

      public bool MoveNext()
      {
        // The position starts at -1 and is incremented before the check. The first call therefore
        // lands on index 0, and an empty collection returns false immediately.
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
            // Reading Current before the first MoveNext, or after MoveNext has returned false,
            // indexes outside the array and throws.
            return collection[position];
          }
      }

      #endregion IEnumerator Members

      #endregion Public Methods

      #endregion Methods
    }
        #endregion Protected Classes

    #region Public Events

    public event EventHandler Changed;

    #endregion Public Events

    #region Properties

    public bool IsLoaded { get; private set; }
    public bool IsTracking { get { return true; } }
    public int Count
    {
      get
        {
          if (segDataList != null)
            return segDataList.Length;
          return 0;
        }
    }
    public double MinZ { get; private set; }
    public double MaxZ { get; private set; }

    /// <summary>
    /// This indexer is an explicit implementation, so it is reachable only through an ISegDataList
    /// reference, which is how the Enumerator reads it.
    /// </summary>
    SingleSegData ISegDataList.this[int index]
    {
      get
        {
          return segDataList[index];
        }

    }

    #endregion Properties

    #region Public Methods

    #region IEnumerable Members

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
  /// Wraps one SegData record. A null record counts as not loaded and yields zero rows.
  /// </summary>
  [Serializable]
  public class SingleSegData : ScalarDataBaseclass, IScalarDataList
  {
    #region Fields

    SegData segData;
    /// <summary>
    /// channels starts as an empty list, so Channels is non-null until a caller assigns null.
    /// </summary>
    List<string> channels = new List<string>();


    #endregion Fields

    #region Constructors

    public SingleSegData(SegData segData)
    {
      this.segData = segData;
    }

    #endregion Constructors

    #region Protected Classes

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
            return collection[position];
          }
      }

      #endregion IEnumerator Members

      #endregion Public Methods

      #endregion Methods
    }

        #endregion Protected Classes

    #region Properties

    public bool IsLoaded { get { return (segData != null); } }

    public int Count
    {
      get
        {
          // Count is the number of rows in Values. It is 0 when either the record or its Values is
          // null.
          return segData == null || segData.Values == null ? 0 : segData.Values.Length;
        }
    }

    public bool IsTracking { get { return true; } }

    /// <summary>
    /// These get-only properties are not set in the constructor, so they stay 0.
    /// </summary>
    public double MinZ { get; }
    public double MaxZ { get; }

    public double? TimeStamp
    {
      get
        {
          return segData == null ? null : (double?)segData.TimeStamp;
        }
    }

    public string NodeKey { get { return segData == null ? string.Empty : segData.NodeKey; } }

    public SegData SegData { get { return segData; } }

    public IScalarData this[int index]
    {
      get
        {
          // Each read creates a new SingleAirGap from one row, carrying the record's TimeStamp and
          // MaxSpeed. An out-of-range index throws from the array.
          return segData == null ? null : new SingleAirGap(segData.Values[index], segData.TimeStamp, segData.MaxSpeed);
        }
    }

    public List<string> Channels { get { return channels; } set { channels = value; } }

    #endregion Properties

    #region Public Methods

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion IEnumerable Members

    #endregion Public Methods

        #region Public Properties

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

        #endregion
  }
  /// <summary>
  /// Holds one row of pole values taken at a single time and speed.
  /// </summary>
  [Serializable]
  public class SingleAirGap : ScalarDataBaseclass, IScalarData
  {
    #region Fields

    float[] poles;
    double time;
    float rpm;

    #endregion Fields

    #region Constructors

    public SingleAirGap(float[] poles, double? time, float rpm)
    {
      this.poles = poles;
      // A null time leaves the field at its default of 0.
      if (time.HasValue)
        this.time = time.Value;
      this.rpm = rpm;
    }

    #endregion Constructors

    #region Public Methods

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion IEnumerable Members

    #endregion Public Methods

    #region Properties

    public bool IsLoaded { get { return poles != null; } }

    public int Count
    {
      get { return poles == null ? 0 : poles.Length; }
    }
    public IScalarPoint this[int index]
    {
      get
      {
        DutDataPoint? sdp = null;
        // An index past the last pole returns null instead of throwing.
        if (poles != null && poles.Length > index)
          sdp = new DutDataPoint(poles[index], (float)time);
        // When the nullable has no value, it converts to a null IScalarPoint reference.
        return sdp;
      }
    }

    public double MinX { get; }
    public double MaxX { get; }
    public DateTime TimeStamp
    {
      get
        {
          try
          {
            // time is interpreted as an OLE Automation date. A value outside the range FromOADate
            // accepts makes it throw, and the current local time is returned instead.
            return DateTime.FromOADate(time);
          }
          catch (Exception)
          {
            return DateTime.Now;
          }
        }
    }

    public DateTime LastTimeStamp
    {
      get
      {
        try
        {
          return DateTime.FromOADate(time);
        }
        catch (Exception)
        {
          return DateTime.Now;
        }
      }
    }
    /// <summary>
    /// Like MinX and MaxX, these have no setter and keep the default 0.
    /// </summary>
    public double XResolution { get; }
    public float Rpm { get { return rpm; } }
    public float MaxRpm { get { return Rpm; } }
    public float[] Poles { get { return poles; } }
    public int CPBOffset { get; }

    #endregion Properties


  }
}
