/*
 * A server command that prefetches plant tree elements: the kind is set to Prefetch, the request
 * to PlantTreeElement, and the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.CacheHandlers
{
  public class FindPlantNodes : ServerCommand
  {
    public FindPlantNodes(List<object> argList)
    {
      Command = ServerCommandType.Prefetch;
      Request = ConnectionRequestType.PlantTreeElement;
      ArgList = argList;
    }
  }
}
