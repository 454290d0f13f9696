/*
 * Rewrites the keys of alarm items returned for a request so that each key carries the requested
 * server name. It then stores the items in the log's alarm collection under that name. The payload
 * holds the alarm array at index 1 and the total count at index 2. An empty result clears the
 * stored collection instead.
 */
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;


namespace NorsaVex.Compass.CacheHandlers
{
  using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
  using System;

  public class AlarmCacheHandler : ICacheHandler
  {
    public void Convert(Type type, object request, object o)
    {
      var previousKey = (string)request;
      var list = (List<object>)o;
      var alarmItems = (AlarmItem[])list[1];
      var alarmTotal = (int)list[2];
      if (alarmItems != null)
      {
        foreach (var item in alarmItems)
        {
          // Only the server part changes: the database, node id, machine state and setup number
          // are taken from the item's own key.
          var oldKey = new NodeKey(item.key);
          var oldNewKey = new NodeKey((string)request, oldKey.Database, oldKey.NodeId,
                                      oldKey.MachineState, oldKey.SetupNo);
          item.key = oldNewKey.ToString();
        }
      }

      var collection = new AlarmCollection();
      collection.SetTotalAlarmCount(alarmTotal);
      collection.SetList(alarmItems, false);
      if (collection.Count > 0)
        CompassData.GetCompassData().Log.UpdateAlarmCollection(previousKey, collection);
      else
        CompassData.GetCompassData().Log.ClearAlarmCollection(previousKey);
    }

    public object Validate(object requests)
    {
      throw new NotImplementedException();
    }
  }
}
