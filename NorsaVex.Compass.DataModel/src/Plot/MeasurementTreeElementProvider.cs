/*
 * Finds the raw tachometer measurement connected to a tree element and reports it through a
 * callback. GetConnectedTachoMeasurement builds a PhysicalsProvider for the element and registers
 * HandlePhysicalProviderEvent on it. If physicals are already present, it calls that handler at
 * once; otherwise it forces an update. The handler locates the tacho channel, prefetches its
 * children and stores the TACHO_RAW_DAQ child in tachoMeasurement. It then invokes the
 * constructor's handler, unless Unregister has cleared it. The static helpers resolve child keys
 * through DataCollector.DataCollector.DataCache and skip keys that do not yield an ITreeElement.
 */
using System;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataCollector;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;
namespace NorsaVex.Compass.Plot
{
   public class MeasurementTreeElementProvider
    {

        private ITreeElement ele;
        /// <summary>
        /// Null until HandlePhysicalProviderEvent finds a tacho channel, and still null afterwards
        /// if that channel has no TACHO_RAW_DAQ child.
        /// </summary>
        private ITreeElement tachoMeasurement = null;
        /// <summary>
        /// Callback raised after each tacho lookup; Unregister sets it to null so that later
        /// provider events are no longer forwarded.
        /// </summary>
        private EventHandler handler = null;


        public MeasurementTreeElementProvider(ITreeElement ele, EventHandler handler)
        {
            this.ele = ele;
            this.handler = handler;
        }

        /// <summary>
        /// Serves to unregister the event handler registered at the instantiation stage.
        /// </summary>
        public void Unregister()
        {
            // Only drops the local callback; the registration on the PhysicalsProvider stays, and
            // ConnectedTacho_OnChange simply stops forwarding.
            handler = null;
        }

        public ITreeElement TachoMeasurement
        {
            get { return tachoMeasurement; }
        }

        public void GetConnectedTachoMeasurement()
        {
            PhysicalsProvider physProvider = new PhysicalsProvider(ele);
            physProvider.Register(HandlePhysicalProviderEvent);

            // When physicals are already known, the lookup and callback run before this method
            // returns; otherwise they wait for the provider to call the registered handler.
            if (physProvider.Physicals == null)
                physProvider.ForceUpdate();
            else
                HandlePhysicalProviderEvent(physProvider, new EventArgs());

        }

        /// <summary>
        /// Returns the first direct child of type Measurement whose measurement name equals
        /// measName. It returns null when there are no children or no match.
        /// </summary>
        public static ITreeElement GetChildMeasurementOfType(ITreeElement ele, LogViewService.MeasName measName)
        {
            if (ele.Children == null)
                return null;

            foreach (CacheKey child in ele.Children)
            {
                ITreeElement childele = DataCollector.DataCollector.DataCache.Get(child) as ITreeElement;
                if ((childele != null) && (childele.Type == NodeType.Measurement))
                {
                    if (childele.Id.Measurement.Type.MeasNameEnum == measName)
                        return childele;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks machine children, then their MeasPoint children, then those points' measurements,
        /// and adds at most one match per measurement point because of the break. Returns an empty
        /// list rather than null when nothing matches.
        /// </summary>
        public static List<ITreeElement> GetAllAdapetdChildMeasurementOfType(ITreeElement machine, LogViewService.MeasName measName)
        {
            List<ITreeElement> measList = new List<ITreeElement>();
            if (machine.Children == null)
                return measList;

            foreach (CacheKey child in machine.Children)
            {
                ITreeElement machine1 = DataCollector.DataCollector.DataCache.Get(child) as ITreeElement;
                if ((machine1 == null) || (machine1.Children == null))
                    continue;
                foreach (CacheKey child1 in machine1.Children)
                {
                    ITreeElement mp = DataCollector.DataCollector.DataCache.Get(child1) as ITreeElement;
                    if ((mp != null) && (mp.Type == NodeType.MeasPoint) && (mp.Children != null))
                    {
                        foreach (CacheKey child2 in mp.Children)
                        {
                            ITreeElement m = DataCollector.DataCollector.DataCache.Get(child2) as ITreeElement;
                            if ((m != null) && (m.Id.Measurement.Type.MeasNameEnum == measName))
                            {
                                measList.Add(m);
                                break;
                            }
                        }
                    }
                }

            }
            return measList;
        }

        public static ITreeElement GetUpdatedTreeElement(ITreeElement ele)
        {
            // Re-reads the element from the cache under a key built from its PlotKey, so callers
            // get the newest cached instance; the passed element is the fallback.
            ITreeElement newELe = DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(ele.PlotKey.ToString())) as ITreeElement;
            if (newELe != null)
                return newELe;
            return ele;
        }

        private void HandlePhysicalProviderEvent(object sender, EventArgs e)
        {
            PhysicalsProvider physProvider = sender as PhysicalsProvider;
            // With no tacho channel, tachoMeasurement keeps its previous value and the callback is
            // not raised.
            if (physProvider == null || physProvider.Physicals.TachoChannel == null)
                return;

            ITreeElement channel = physProvider.Physicals.TachoChannel;

            // Prefetch all childs
            DataModel.Plot.FilteredOrbitPrefetcher.GetChildrenSynchronized(channel);

            // Get the measurement 	
            tachoMeasurement = GetChildMeasurementOfType(channel, LogViewService.MeasName.TACHO_RAW_DAQ);
            // Raised even when no TACHO_RAW_DAQ child was found, so listeners must check
            // TachoMeasurement for null.
            ConnectedTacho_OnChange(this, new EventArgs());

        }

        private void ConnectedTacho_OnChange(object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
