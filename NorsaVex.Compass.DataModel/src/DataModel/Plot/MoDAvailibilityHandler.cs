using System;
using NorsaVex.Compass.CommonDataModel;
using log4net;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// A class that checks MachineState of TreeElement.
    /// and checks if "Measurements of Displacement" can be displayed or not;
    /// </summary>
    public class MoDAvailibilityHandler : IDisposable
    {
        /// <summary>
        /// Relative element.
        /// This element can be SpectrumMeasurementTreeElement for instance.
        /// </summary>
        public ITreeElement Element { get; private set; }
        /// <summary>
        /// Fires when ModAvailibility changed.
        /// </summary>
        public event MoDAvailibilityChanged ModAvailabilityChanged;

        // parent machineState node
        private MachineStateProvider machProv;

        /// <summary>
        /// Initializes new instance of the <see cref="MoDAvailibilityHandler"/> class.
        /// </summary>
        /// <param name="relElement">The related element.</param>
        /// <param name="modAvailabilty">The event handler that will be invoked when ModAvailability changes. </param>
        public MoDAvailibilityHandler(ITreeElement relElement, MoDAvailibilityChanged modAvailabilty)
        {

            // Element is replaced later by the cached instance in MeasurementLoaded, so it may not
            // stay the object passed in here.
            Element = relElement;
            // Subscribe before MeasurementLoaded runs below, because it raises the event
            // synchronously when the element is already loaded.
            ModAvailabilityChanged += modAvailabilty;
            // Starts loading the physicals early; IsPrimaryMeasurement falls back to a blocking
            // update when they are still not loaded.
            PhysicalsProvider prov = new PhysicalsProvider(relElement);
            if ( ! prov.IsLoaded)
                prov.ForceUpdate();


            // For an unloaded element only a prefetch is started, and no availability event is
            // raised from this constructor.
            if (! relElement.IsLoaded)
                TreeElementProvider.Prefetch(relElement, 1);
            else
                MeasurementLoaded();
        }

        /// <summary>
        /// Gets the availibility status.
        /// </summary>
        /// <returns>
        /// True if the machine state matches the machine state of the relative element
        /// or the relative element is a primary non-vector measurement;
        /// otherwise, False.</returns>
        public bool GetAvailibilityStatus()
        {
            // False until InitializeModAvailibityChecking has found a machine element and created
            // the machine state provider.
            if (machProv == null || Element == null)
                return false;

            // Machine states are compared as names for the element's server; a primary non-vector
            // measurement is available in every state.
            return machProv.MachineStateName == MachineState.Instance.AsString(Element.PlotKey.MachineState, Element.PlotKey.Server) || IsPrimaryNonVectorMeasurement(Element);
        }

        /// <summary>
        /// Measurements the valid for Mod
        /// </summary>
        /// <param name="ele">The element.</param>
        /// <returns></returns>
        public static bool MeasurementValidForMoD(ITreeElement ele)
        {
            // Id is only read once the element is loaded; an unloaded element never qualifies.
            if(!ele.IsLoaded)
                return false;

            if (((ele.Id.Measurement.Type.IsValidSpectrum) 
                || ele.Id.Measurement.Type.IsDut 
                || ele.Id.Measurement.Type.IsRpm
                || ele.Id.Measurement.Type.IsDc
                || ele.Id.Measurement.Type.IsVectorMagnitude
                || ele.Id.Measurement.Type.IsVectorPhase
                || ele.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.Envelope
                || ele.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.Temp
                || ele.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.Fas
                || IsPrimaryNonVectorMeasurement(ele)
                || ele.Id.Measurement.Type.IsSegData
                ))
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether [is vector measurement] [the specified ele].
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <returns>
        /// 	<c>true</c> if [is vector measurement] [the specified ele]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVectorMeasurement(ITreeElement ele)
        {
            if (!ele.IsLoaded)
                return false;

            // Envelope counts as a vector type here, so a primary Envelope measurement is not
            // primary non-vector.
            if ( ele.Id.Measurement.Type.IsVectorMagnitude
                || ele.Id.Measurement.Type.IsVectorPhase
                || ele.Id.Measurement.Type.MeasNameEnum == LogViewService.MeasName.Envelope)
                return true;

            return false;
        }

        private static bool IsPrimaryNonVectorMeasurement(ITreeElement ele)
        {
            return (IsPrimaryMeasurement(ele) && !IsVectorMeasurement(ele));
        }

        private static bool IsPrimaryVectorMeasurement(ITreeElement ele)
        {
            return (IsPrimaryMeasurement(ele) && IsVectorMeasurement(ele));
        }

        private static bool IsPrimaryMeasurement(ITreeElement ele)
        {
            // A new provider per call; when the physicals are still not loaded after the
            // synchronous update, the element is not treated as primary.
            PhysicalsProvider prov = new PhysicalsProvider(ele);
            if ( ! prov.IsLoaded)
            {
                prov.UpdateSync();
            }

            return ( prov.IsLoaded && prov.Physicals.MeasurementParameter == MeasurementPhysicalsEx.ParameterClass.PrimaryMeasurement);
        }

        private void MeasurementLoaded()
        {
            ITreeElement fromCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache.Get(Element.CacheKeyObj) as ITreeElement;
            // Listeners always get false first, whatever the checks below decide.
            OnModAvailabilityChanged(new MoDEventArgs(false));

            if (fromCache == null)
                return ;

            Element = fromCache;

            // Machine-level elements, unloaded elements and primary vector measurements stop here,
            // leaving availability at false.
            if (Element is  MachineMachineTreeElement
                || Element is MachineTreeElement
                || ! Element.IsLoaded
                || IsPrimaryVectorMeasurement(Element))
            {
                //Bapp to MachineTreeElement=> no data able to return yet.
                return;
            }




            AncestorTreeElementProvider prov = new AncestorTreeElementProvider(Element);
            if (prov.IsLoaded)
            {
                InitializeModAvailibityChecking(this, new EventArgs());
            }
            else
            {
                // The callback unregisters itself, so it fires at most once per provider.
                prov.Register(InitializeModAvailibityChecking);
                prov.ForceUpdate();
            }
        }

        private void InitializeModAvailibityChecking(object sender, EventArgs e)
        {
            if (sender is AncestorTreeElementProvider)
                (sender as AncestorTreeElementProvider).Unregister();
            ITreeElement machineElement = GetMachineElement();
            if (machineElement == null)
            {
                OnModAvailabilityChanged(new MoDEventArgs(false));
                return;
            }
            machProv = new MachineStateProvider(machineElement);
            // Machine-state equality or a primary non-vector measurement decides the first reported value here.
            bool available = GetAvailibilityStatus();
            OnModAvailabilityChanged(new MoDEventArgs(available));
            // Subscribed after the first report, so later events only follow state changes.
            machProv.mStateChanged += machProv_machineStateChanged;
        }


        private void OnModAvailabilityChanged(MoDEventArgs e)
        {
            if (ModAvailabilityChanged != null)
                ModAvailabilityChanged(this, e);
        }

        private ITreeElement GetMachineElement()
        {
            ITreeElement machine = null;
            // Only 6000 nodes get a machine: the parent of the node keyed
            // "server/database/nodeId", e.g. "srv/db/42". All other nodes yield null and are
            // reported unavailable.
            if (Element.Id.Is6000Node)
            {
                NodeKey key = new NodeKey(string.Format("{0}/{1}/{2}", Element.PlotKey.Server, Element.PlotKey.Database, Element.PlotKey.NodeId));
                GenericTreeElement node = DataModelSubsystem.TreeService.NodeCollection.Get(key);
                if (node == null)
                    return machine;

                GenericTreeElement machineNode = node.Parent as GenericTreeElement;
                if (machineNode != null)
                    machine = DataModelSubsystem.PlantNodeService.GetCashedTreeElement(machineNode.Key) as ITreeElement;
            }

            return machine;
        }

        private void machProv_machineStateChanged(object sender, EventArgs e)
        {
            MachineStateProvider prov = sender as MachineStateProvider;
            // Events from any provider other than the current one are ignored.
            if (machProv == null || machProv != prov)
                return;

            bool available = GetAvailibilityStatus();
            OnModAvailabilityChanged(new MoDEventArgs(available));
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only unhooks from the machine state provider so it no longer calls into this
            // handler; runs from both Dispose and the finalizer.
            if (machProv != null)
                machProv.mStateChanged -= machProv_machineStateChanged;
        }

        ~MoDAvailibilityHandler()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// Event arguments for ModAvailibilityChanged.
    /// </summary>
    public class MoDEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether [mod available].
        /// </summary>
        /// <value><c>true</c> if [mod available]; otherwise, <c>false</c>.</value>
        public bool ModAvailable { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoDEventArgs"/> class.
        /// </summary>
        /// <param name="available">if set to <c>true</c> [available].</param>
        public MoDEventArgs(bool available)
        {
            ModAvailable = available;
        }
    }
}
