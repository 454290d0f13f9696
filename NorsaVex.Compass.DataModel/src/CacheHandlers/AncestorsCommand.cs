/*
 * A server command that pulls ancestors: the command kind is set to Pull, the request to
 * Ancestors, and the caller's argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class AncestorsCommand : ServerCommand
  {
    public AncestorsCommand(List<object> argList)
    {
      Command = ServerCommandType.Pull;
      Request = ConnectionRequestType.Ancestors;
      ArgList = argList;
    }
  }
}
