/*
 * Keeps per-node machine states in the shared cache and reports which nodes have none yet. Convert
 * writes states from a CurMachineState list, and Validate returns the node keys still missing.
 */
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
  public class MachineStateCacheHandler : ICacheHandler
  {

    public void Convert(System.Type type, object requests, object o)
    {
      List<CurMachineState> machineStates = (List<CurMachineState>)o;
      if (machineStates != null)
      {
        foreach (CurMachineState mState in machineStates)
        {
          CacheKey key = new CacheKey(typeof(DataModel.MachineState), mState.nodekey);
          object log = DataCollector.DataCollector.DataCache.Get(key);
          // Writes only when the cached value is absent, of another type, or a different state, so
          // an unchanged state leaves the entry alone. The key uses the DataModel MachineState
          // type, while the stored value is the LogViewService MachineState.
          if (!(log is Compass.WebServiceDef.LogViewService.MachineState) || (Compass.WebServiceDef.LogViewService.MachineState)log != mState.machineState)
            DataCollector.DataCollector.DataCache.Insert(key, mState.machineState);
        }
      }
    }

    public object Validate(object requests)
    {
      string[] nodeKeys = (string[])requests;
      List<string> result = new List<string>();          
      int i = 0;
      foreach (string nodeKey in nodeKeys)
      {
        CacheKey key = new CacheKey(typeof(DataModel.MachineState), nodeKeys[i]);
        if (!DataCollector.DataCollector.DataCache.Contains(key))
        {
          result.Add(nodeKey);
        }
        i++;
      }
      // The array is empty when every requested key is already cached.
      return result.ToArray();
    }
  }
}
