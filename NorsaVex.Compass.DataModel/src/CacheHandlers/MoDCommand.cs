/*
 * A server command of kind System that requests MoDInformation and carries the caller's argument
 * list.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class MoDCommand : ServerCommand
  {
    public MoDCommand(List<object> argList)
    {
      Command = ServerCommandType.System;
      Request = ConnectionRequestType.MoDInformation;
      ArgList = argList;
    }
  }
}
