/*
 * Exposes the current machine state of a node, read from the shared DataCache under a key of type
 * SmmMachineState, and tells subscribers when that cache entry changes. The constructor derives
 * the node key, and the getters re-read the cache on each call, falling back to defaults when the
 * state is not valid. The overridden Changed event subscribes to the cache and forwards its
 * updates through MsChanged.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Provider for the machine state of a node.
    /// </summary>
    public class SmmMachineStateProvider : ProviderBase
    {
		/// <summary>
		/// Provider object
		/// </summary>
		/// <param name="treeElement">TreeElement</param>
	    public SmmMachineStateProvider(ITreeElement treeElement)
        {
            // A measurement node uses its plot key as is; any other node gets
            // ResourceItem.MachineStateTag appended to form the key.
            if (treeElement.PlotKey.IsMeasurementNode)
                this.nodeKey = treeElement.PlotKey.ToString();
            else
                this.nodeKey = treeElement.PlotKey + ResourceItem.MachineStateTag;

            this.cacheKey = new CacheKey(typeof(SmmMachineState), nodeKey);
        }

        #region Public interface
		
		/// <summary>
		/// Whether a valid machine state is available
		/// </summary>
        public bool ValidMachineState
        {
            get
            {
                // Valid only when a cached entry exists, the node found through
                // CompassSetup.GetSmmKeyFromPseudo is online, and the cached name is not "-".
                SmmMachineState data = (SmmMachineState)DataCache.Get(this.cacheKey);
                if (data == null)
                    return false;
                bool isOnline = ViewInfoHelper.IsOnline(CompassSetup.GetSmmKeyFromPseudo(this.nodeKey));
                if (!isOnline)
                    return false;
                return data.MachineStateName != "-";
            }
        }

		/// <summary>
		/// Machine state name
		/// </summary>
        public string MachineStateName
        {
            get
            {
                SmmMachineState data = (SmmMachineState)DataCache.Get(this.cacheKey);
                // Returns "-" whenever ValidMachineState is false, the same text ValidMachineState
                // treats as no state, so callers see a single placeholder.
                if (!this.ValidMachineState)
                    return "-";
                return data.MachineStateName;
            }
        }

		/// <summary>
		/// Machine state index
		/// </summary>
        public int MachineStateIndex
        {
            get
            {
                SmmMachineState data = (SmmMachineState)DataCache.Get(this.cacheKey);
                if (!this.ValidMachineState)
                    return 0;
                return data.MachinesStateIndex;
            }
        }

		/// <summary>
		/// Timestamp for MachinteState
		/// </summary>
        public DateTime Time
        {
            get
            {
                SmmMachineState data = (SmmMachineState)DataCache.Get(this.cacheKey);
                if (!this.ValidMachineState)
                    return DateTime.MinValue;
                return data.TimeStamp;
            }
        }

        #endregion

        #region Private methods
		/// <summary>
		/// Event handler for registering observers
		/// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                // Each added handler also subscribes MstateUpdated to the cache key, so cache
                // updates for this node raise MsChanged; remove passes a new delegate for the same
                // method to Unsubscribe.
                MsChanged += value;
                DataCache.Subscribe(this.cacheKey, new DelegateForCacheKey(this.MstateUpdated));
            }
            remove
            {
                MsChanged -= value;
                DataCache.Unsubscribe(this.cacheKey, new DelegateForCacheKey(this.MstateUpdated));
            }
        }

		/// <summary>
		/// Deladgate for data changed
		/// </summary>
		private event EventHandler MsChanged;

		/// <summary>
		/// Notify machine state changed
		/// </summary>
        protected void NotifyMStateChanged()
        {
            // Handlers added through the base Register land here by way of the overridden Changed,
            // so this is the path that reaches them when the cache entry updates.
            if (MsChanged != null)
                MsChanged(this, EventArgs.Empty);
        }

		/// <summary>
		/// Machine state updated event handler
		/// </summary>
		/// <param name="cKey">CacheKey</param>
        private void MstateUpdated(CacheKey cKey)
        {
            this.NotifyMStateChanged();
        }
        #endregion


    }
}
