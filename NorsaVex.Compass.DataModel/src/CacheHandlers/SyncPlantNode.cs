/*
 * A server command that syncs update checks: the kind is Sync, the request is CheckForUpdates, and
 * the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.CacheHandlers
{
  public class SyncPlantNode : ServerCommand
  {
    public SyncPlantNode(List<object> argList)
    {
      Command = ServerCommandType.Sync;
      Request = ConnectionRequestType.CheckForUpdates;
      ArgList = argList;
    }
  }
}
