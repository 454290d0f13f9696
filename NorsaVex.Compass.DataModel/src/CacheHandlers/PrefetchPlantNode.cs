/*
 * A server command that prefetches update checks: the kind is set to Prefetch, the request to
 * CheckForUpdates, and the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class PrefetchPlantNode : ServerCommand
  {
    public PrefetchPlantNode(List<object> argList)
    {
      Command = ServerCommandType.Prefetch;
      Request = ConnectionRequestType.CheckForUpdates;
      ArgList = argList;
    }
  }
}
