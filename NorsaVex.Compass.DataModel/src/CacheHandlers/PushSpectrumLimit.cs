/*
 * A server command that pushes a spectrum limit: the kind is set to Push, the request to
 * SpectrumLimit, and the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;


namespace NorsaVex.Compass.CacheHandlers
{
  public class PushSpectrumLimit : ServerCommand
  {
    public PushSpectrumLimit(List<object> argList)
    {
      Command = ServerCommandType.Push;
      Request = ConnectionRequestType.SpectrumLimit;
      ArgList = argList;
    }
  }
}
