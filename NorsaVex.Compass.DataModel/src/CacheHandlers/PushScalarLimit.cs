/*
 * A server command that pushes a scalar limit: the kind is Push, the request is ScalarLimit, and
 * the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class PushScalarLimit : ServerCommand
  {
    public PushScalarLimit(List<object> argList)
    {
      Command = ServerCommandType.Push;
      Request = ConnectionRequestType.ScalarLimit;
      ArgList = argList;
    }
  }
}
