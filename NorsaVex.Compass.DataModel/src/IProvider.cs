/*
 * Contract for providers: handler registration, dependency chaining, load state and pushed events.
 */
using System;

namespace NorsaVex.Compass
{
	public interface IProvider
	{
		void Register( EventHandler handler );
		void Unregister();
		void RegisterWaitingEvent(IProvider provider);
		IProvider Dependency { get; set; }
		bool IsLoaded { get; }
		void PushEvent();
	}
}
