/*
 * A server command that syncs ancestors: the kind is set to Sync, the request to Ancestors, and
 * the caller's argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.CacheHandlers
{
  public class SyncAncestorsCommand : ServerCommand
  {
    public SyncAncestorsCommand(List<object> argList)
    {
      Command = ServerCommandType.Sync;
      Request = ConnectionRequestType.Ancestors;
      ArgList = argList;
    }
  }
}
