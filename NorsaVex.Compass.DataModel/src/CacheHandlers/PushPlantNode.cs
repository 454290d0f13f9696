/*
 * A server command that pushes update checks: the kind is Push, the request is CheckForUpdates,
 * and the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class PushPlantNode : ServerCommand
  {
    public PushPlantNode(List<object> argList)
    {
      Command = ServerCommandType.Push;
      Request = ConnectionRequestType.CheckForUpdates;
      ArgList = argList;
    }
  }
}
