/*
 * Supplies the machine state of an SMM node, read from DataCache. SmmMachineState is the cached
 * entry; it resolves its name by matching its index against its list of state definitions, and
 * returns "-" when none matches. The provider builds its cache key from the node key. It reports
 * name, index and time only when the entry exists, the SMM key is online and the name resolved;
 * otherwise it returns "-", 0 and DateTime.MinValue. Adding a handler through Register subscribes
 * to the cache entry, and each cache update is passed on through MsChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector.DataCollector.Extensions;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    public class SmmMachineState
    {
        public string MachineStateName
        {
            get
            {
                // MachineStates must be set before this is read, since a null list throws in the
                // loop; the first definition with a matching id wins.
                foreach (var msd in MachineStates)
                {
                    if (msd.MachineStateId == MachinesStateIndex)
                        return msd.MachineStateName;
                }
                return "-";
            }
        }
        public int MachinesStateIndex { get; set; }
        public DateTime TimeStamp { get; set; }
        public List<MachineStateDefinition> MachineStates { get; set; }
    }
    /// <summary>
    /// Provides a SMM machine state from a TreePlotKey
    /// </summary>
    public class SmmMachineStateProvider : ProviderBase
    {
        private event EventHandler MsChanged;

        public SmmMachineStateProvider( NodeKey treePlotKey)
        {
            // Measurement node keys are used as they are; any other key gets
            // ResourceItem.MachineStateTag appended, so all of these providers for the same node
            // share one cache entry.
            nodeKey = treePlotKey.IsMeasurementNode ? treePlotKey.ToString() : treePlotKey + ResourceItem.MachineStateTag;
            cacheKey = new CacheKey(typeof(SmmMachineState), nodeKey);
        }

        /// <summary>
        /// False when there is no cached entry, when the SMM key derived from the node key is
        /// offline, or when the index matched no definition.
        /// </summary>
        public bool ValidMachineState
        {
            get
            {
                var machineState = (SmmMachineState) DataCache.Get(cacheKey);
                if (machineState == null)
                {
                    return false;
                }

                var smmKey = KeyHelper.GetSmmKeyFromPseudo(nodeKey);
                if (!KeyHelper.IsOnline(smmKey))
                {
                    return false;
                }

                return machineState.MachineStateName != "-";
            }
        }

        public string MachineStateName
        {
            get
            {
                var machineState = (SmmMachineState)DataCache.Get(cacheKey);
                // The validity check makes its own cache read and guards the dereference, so a
                // missing entry returns "-" instead of throwing.
                return ValidMachineState ? machineState.MachineStateName : "-";
            }
        }

        public int MachineStateIndex
        {
            get
            {
                var machineState = (SmmMachineState)DataCache.Get(cacheKey);
                return ValidMachineState ? machineState.MachinesStateIndex : 0;
            }
        }

        public DateTime Time
        {
            get
            {
                var machineState = (SmmMachineState)DataCache.Get(cacheKey);
                return ValidMachineState ? machineState.TimeStamp : DateTime.MinValue;
            }
        }
        /// <summary>
        /// Fires when available data changes
        /// </summary>
        protected override event EventHandler Changed
        {
            // Each handler added here also subscribes MstateUpdated to the cache key, and each
            // removal unsubscribes it once, so the two stay paired.
            add
            {
                MsChanged += value;
                DataCache.Subscribe(cacheKey, MstateUpdated);
            }
            remove
            {
                MsChanged -= value;
                DataCache.Unsubscribe(cacheKey, MstateUpdated);
            }
        }

        /// <summary>
        /// Notifies when the SMM machine state has changed.
        /// </summary>
        protected void NotifyMStateChanged()
        {
            if (MsChanged != null)
            {
                MsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cache data updated
        /// </summary>
        /// <param name="cKey">Cache key</param>
        void MstateUpdated(CacheKey cKey)
        {
            NotifyMStateChanged();
        }
    }
}
