/*
 * A server command that pushes a traffic light: the kind is Push, the request is TrafficLight, and
 * the argument list is kept.
 */
using System.Collections.Generic;

using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.CacheHandlers
{
  public class PushTrafficLight : ServerCommand
  {
    public PushTrafficLight(List<object> argList)
    {
      Command = ServerCommandType.Push;
      Request = ConnectionRequestType.TrafficLight;
      ArgList = argList;
    }
  }
}
