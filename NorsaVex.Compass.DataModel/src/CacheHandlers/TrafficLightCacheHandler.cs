/*
 * Writes traffic-light states from the server into the data cache, one TrafficLightInfo per node
 * key, and logs how long each batch took at debug level. Validate reduces a request to the keys
 * whose state is not cached yet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;

namespace NorsaVex.Compass.CacheHandlers
{
    public class TrafficLightCacheHandler : ICacheHandler
    {
        private readonly ILog log = LogManager.GetLogger(typeof(TrafficLightCacheHandler));

        public void Convert(System.Type type, object requests, object o)
        {
            NodeState[] nodeState = (NodeState[])o;

            // An empty batch returns before anything is logged, so no timing line is written for
            // it.
            if (nodeState.Length == 0)
            {
                return;
            }

            log.Debug(string.Format(CultureInfo.InvariantCulture, "Processing {0} Trafficlight updates", nodeState.Length));
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();

            foreach (NodeState ns in nodeState)
            {
                // Each state goes under its node key with the TrafficLightInfo type, which is the
                // same key form that Validate checks.
                DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), ns.nodeKey), new TrafficLightInfo(ns));
            }
            
            stopWatch.Stop();
            log.Debug("NorsaVex.Compass.CacheHandlers.TrafficLightCacheHandler.Convert.Performance [ms]: " + stopWatch.ElapsedMilliseconds);
        }

        public object Validate(object requests)
        {
            string[] keys = (string[])requests;
            var containedKeys = new List<string>();
            int pos = 0;

            // keys[pos] and dummy are always the same element, because pos advances once per pass;
            // missing keys come back in request order.
            foreach (string dummy in keys)
            {
                if (!DataCollector.DataCollector.DataCache.Contains(new CacheKey(typeof(TrafficLightInfo), keys[pos])))
                {
                    containedKeys.Add(dummy);
                }
                pos++;
            }

            return containedKeys.ToArray();
        }
    }
}
