/*
 * Turns one-hour plot responses into cached point lists. Each PlotAllUnion is paired by index with
 * a query, its combined and plain points are wrapped in the nested IScalarPoint adapters, and the
 * resulting ArrayList is stored in the shared DataCollector cache under a HistoryOneHour key.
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
  public class LastHourCacheHandler : ICacheHandler
  {


    public void Convert(System.Type type, object request, object o)
    {
      Query[] queries = (Query[])request;
      PlotAllUnion[] responses = (PlotAllUnion[])o;
      int i = 0;
      // i keeps responses[n] paired with queries[n].key, so both arrays must match by index. A
      // response with no points still gets an empty list inserted.
      foreach (PlotAllUnion response in responses)
      {
        CacheKey key = new CacheKey(typeof(HistoryOneHour), queries[i].key);
        ArrayList collection = new ArrayList();
        if (response.cPoints != null)
        {
          // Combined points come first and event points follow. For example, 1 cPoint and 2 points
          // give 3 entries in that order, not merged by time.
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
    /// Maps a combined point's pTime to X and its min, max and last readings to the three Y values.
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
    /// Wraps a single-value point by returning the same pVal for YMin, YMax and YLast.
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
