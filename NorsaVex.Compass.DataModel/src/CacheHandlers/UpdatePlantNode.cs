/*
 * A server command that pulls update checks: the kind is set to Pull, the request to
 * CheckForUpdates, and the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class UpdatePlantNode : ServerCommand
  {
    public UpdatePlantNode(List<object> argList)
    {
      Command = ServerCommandType.Pull;
      Request = ConnectionRequestType.CheckForUpdates;
      ArgList = argList;
    }
  }
}
