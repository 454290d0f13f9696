/*
 * Turns one-day plot responses into cached point lists. Convert pairs each PlotAllUnion with the
 * query at the same index, wraps its combined and plain points in the two nested IScalarPoint
 * adapters, and stores the resulting ArrayList in the shared DataCollector cache under a
 * HistoryOneDay key.
 */
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.CommonDataModel;
using log4net;

namespace NorsaVex.Compass.CacheHandlers
{
  public class LastDayCacheHandler : ICacheHandler
  {


    public void Convert(System.Type type, object request, object o)
    {
      Query[] queries = (Query[])request;
      PlotAllUnion[] responses = (PlotAllUnion[])o;
      int i = 0;
      // i keeps responses[n] paired with queries[n].key, so both arrays must line up by index. A
      // response with no points of either kind still gets an empty list inserted.
      foreach (PlotAllUnion response in responses)
      {
        CacheKey key = new CacheKey(typeof(HistoryOneDay), queries[i].key);
        ArrayList collection = new ArrayList();
        if (response.cPoints != null)
        {
          // Combined points are added first and event points after them. For example, 2 cPoints
          // and 3 points give 5 entries in that order, not sorted by time.
          foreach (CPoint p in response.cPoints)
            collection.Add(new CombinedScalarPoint(p));
        }
        if (response.points != null)
        {
          foreach (Point p in response.points)
            collection.Add(new EventScalarPoint(p));
        }
        DataCollector.DataCollector.DataCache.Insert(key, collection);
        i++;
      }
    }


    public object Validate(object requests)
    {
      throw new System.NotImplementedException();
    }



    /// <summary>
    /// Exposes a combined point's pTime as X and its min, max and last readings as the three Y
    /// values.
    /// </summary>
    private struct CombinedScalarPoint : IScalarPoint
    {
      private CPoint point;

      internal CombinedScalarPoint(CPoint point)
      {
        this.point = point;
      }

      public double X
      {
        get
        {
          return point.pTime;
        }
      }
      public MeasurementValue YMin
      {
        get
        {
          return new MeasurementValue(point.pMin);
        }
      }
      public MeasurementValue YMax
      {
        get
        {
          return new MeasurementValue(point.pMax);
        }
      }
      public MeasurementValue YLast
      {
        get
        {
          return new MeasurementValue(point.pLast);
        }
      }
    }

    /// <summary>
    /// Wraps a single-value point by reporting the same pVal as YMin, YMax and YLast, so it fits
    /// the min/max/last shape.
    /// </summary>
    private struct EventScalarPoint : IScalarPoint
    {
      private Point point;

      internal EventScalarPoint(Point point)
      {
        this.point = point;
      }

      public double X
      {
        get
        {
          return point.pTime;
        }
      }
      public MeasurementValue YMin
      {
        get
        {
          return new MeasurementValue(point.pVal);
        }
      }
      public MeasurementValue YMax
      {
        get
        {
          return new MeasurementValue(point.pVal);
        }
      }
      public MeasurementValue YLast
      {
        get
        {
          return new MeasurementValue(point.pVal);
        }
      }
    }

  }
}
