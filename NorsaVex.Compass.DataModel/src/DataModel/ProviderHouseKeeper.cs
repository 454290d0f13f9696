/*
 * Keeps a list of registered providers so they can be refreshed or released together: Add
 * registers a handler on a provider, Remove unregisters one, EnsureUpdate asks each to push an
 * event, and CleanUp unregisters all and empties the list.
 */
namespace NorsaVex.Compass.DataModel
{
    using System;
    using System.Collections;
    using System.Threading;
    using log4net;
    using WebServiceDef.PlotServer;
    using CompassCore.DataCollectorFacade.DataModel;
    using CommonDataModel;
    using NorsaVex.Compass.DataCollector.DataCollector;
    using System.Timers;
    using Timer = System.Timers.Timer;

    public class ProviderHouseKeeper
    {
        private ArrayList providers = new ArrayList();

        public void Add( IProvider provider, EventHandler handler )
        {
            this.providers.Add( provider );
            provider.Register( handler );
        }

        public void Remove( IProvider provider )
		{
			provider.Unregister();
			this.providers.Remove( provider );
		}

        public void EnsureUpdate()
        {
            // Iterates over a snapshot copy, so a provider added or removed during PushEvent does
            // not disturb the loop.
            object[] keys = this.providers.ToArray();
            foreach( IProvider provider in keys )
            {
                provider.PushEvent();
            }
        }

        public void CleanUp()
        {
            object[] keys = this.providers.ToArray();
            foreach( IProvider provider in keys )
            {
                provider.Unregister();
            }
            this.providers.Clear();
        }
    }
}
