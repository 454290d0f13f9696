/*
 * Keeps only the newest spectrum per measurement point. For each response paired by index with a
 * KeyAndKind query, the final Speclist entry is cached under a Spectrum key; for example, a
 * Speclist of length 3 stores element 2.
 */
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
  public class LastSpectrumCacheHandler : ICacheHandler
  {

    public void Convert(System.Type type, object request, object o)
    {
      KeyAndKind[] queries = (KeyAndKind[])request;
      PlotAllUnion[] responses = (PlotAllUnion[])o;
      int i = 0;
      foreach (PlotAllUnion response in responses)
      {
        if (response.specInfo != null && response.specInfo.Speclist.Length > 0)
        {
          // store last as last spectrum for this measurement point
          DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(Spectrum), queries[i].key), response.specInfo.Speclist[response.specInfo.Speclist.Length - 1]);
        }
        // i advances even for skipped responses so later ones stay aligned, and skipped keys keep
        // whatever was cached before.
        i++;
      }
    }

    public object Validate(object requests)
    {
      throw new System.NotImplementedException();
    }
  }
}
