/*
 * Loads the physicals of one measurement, then starts one PhysicalsProvider per sensor key named
 * in those physicals, in place of the base class's Y channel step. The override can run during the
 * base constructor, through StartInititalizationOrbit. This class keeps its own loading and
 * invalid flags, finished event, Notify and Available, separate from the base members of the same
 * names, so handlers registered here hear only the override's results.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot
{
    public class PlotPhysicalsMulti : PlotPhysicals
    {
        public List<PhysicalsProvider> PhysicalsProviders { get; private set; }
        private List<ITreeElement> dependentElements;
        private bool invalid;
        private bool loading;

        private event EventHandler finished;

        public PlotPhysicalsMulti(ITreeElement measurement)
            : base(measurement)
        {
            this.PhysicalsProviders = new List<PhysicalsProvider>();
        }

        public void RegisterForFinished(EventHandler handler)
        {
            this.finished += handler;
        }

        public void Unregister(EventHandler handler)
        {
            this.finished -= handler;
        }

        public bool Available
        {
            get
            {
                return (!this.loading && !this.invalid);
            }
        }

        protected void Notify()
        {
            if (this.finished != null)
            {
                this.finished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Any earlier provider list is dropped. A missing sensor key array marks this object
        /// invalid. An empty array completes at once with no providers. Sensor providers are
        /// started but not waited for: completion follows right after every key has been requested,
        /// and SyncUpdate is called on a key's cache key when its element is not cached.
        /// </summary>
        protected override void PhysicalsX_Updated(object sender, EventArgs e)
        {
            this.PhysicalsProviders = new List<PhysicalsProvider>();
            NodeKey[] sensorKeys = this.PhysicalsX.Physicals.SensorKeys;
            NodeKey tachoKey = this.PhysicalsX.Physicals.TachoChannel?.PlotKey;

            if (sensorKeys == null)
            {
                this.loading = false;
                this.invalid = true;
                this.Notify();
                return;
            }

            foreach (NodeKey key in sensorKeys)
            {
                PhysicalsProvider physicals = new PhysicalsProvider(key);
                if (!physicals.IsLoaded)
                {
                    physicals.ForceUpdate();
                }
                this.PhysicalsProviders.Add(physicals);
                if (TreeElementProvider.GetElementFromCache(key) == null)
                {
                    TreeElementProvider.SyncUpdate(TreeElementProvider.GetCacheKey(key));
                }
            }
            this.TreeElementUpdated();
        }

        /// <summary>
        /// Sets only this class's own flags to loaded and valid. The base flags are left as the
        /// start set them (loading true, invalid false), so the base Available stays false.
        /// </summary>
        private void TreeElementUpdated()
        {
            this.loading = false;
            this.invalid = false;
            this.PhysicalsX.Unregister();
            this.Notify();
        }
    }
}
