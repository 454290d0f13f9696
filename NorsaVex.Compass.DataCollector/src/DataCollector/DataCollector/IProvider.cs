/*
 * Contract for providers that register an event handler, link a dependency provider, report
 * loading, and push events.
 */
using System;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
  public interface IProvider
  {
    void Register(EventHandler handler);
    void Unregister();
    void RegisterWaitingEvent(IProvider provider);
    IProvider Dependency { get; set; }
    bool IsLoaded { get; }
    void PushEvent();
  }
}
