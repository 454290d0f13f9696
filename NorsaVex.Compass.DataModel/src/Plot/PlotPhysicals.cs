/*
 * Loads the physicals of an X and a Y tree element through two PhysicalsProvider instances, then
 * raises the finished event once both have loaded or the load has failed. Each start method resets
 * the loading and invalid flags, checks the X element's node type and creates the X provider. It
 * then creates a Y provider either for the given Y element or, on the single-element path, for the
 * element cached under the X physicals' Y channel key. The loaded callbacks meet in
 * PhysicalsY_Updated, which completes only once X is loaded too, so whichever provider loads last
 * triggers completion.
 */
using System;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using log4net;


namespace NorsaVex.Compass.Plot
{
    public class PlotPhysicals
    {
        /// <summary>
        /// Set only by a start method that passes its node-type check; on the single-element path
        /// its loaded physicals supply the Y channel key.
        /// </summary>
        public PhysicalsProvider PhysicalsX { get; private set; }
        public PhysicalsProvider PhysicalsY { get; private set; }

        private ITreeElement elementX;
        private ITreeElement elementY;
        /// <summary>
        /// Together with loading, this forms the state that Available reads: while the providers
        /// load, loading is true and invalid is false; after success both are false; after a
        /// rejected or failed start, invalid is true.
        /// </summary>
        private bool invalid;
        private bool loading;

        /// <summary>
        /// Raised only by Notify; handlers are added and removed through RegisterForFinished and
        /// Unregister.
        /// </summary>
        private event EventHandler finished;

        /// <summary>
        /// Single-element path: the element is X, and the Y provider is found later through the X
        /// physicals' Y channel key. If the type check in StartInititalizationOrbit fails, the
        /// object stays invalid with no provider.
        /// </summary>
        public PlotPhysicals(ITreeElement measurement)
        {
            this.elementX = measurement;
            this.invalid = true;
            this.loading = false;
            this.StartInititalizationOrbit();
        }

        /// <summary>
        /// All setup happens in StartInitializationWithTwoMeas; a null Y element leaves the object
        /// invalid and not loading.
        /// </summary>
        public PlotPhysicals(ITreeElement measurementX, ITreeElement measurementY)
        {
            this.StartInitializationWithTwoMeas(measurementX, measurementY);
        }

        /// <summary>
        /// Follows the same steps as StartInitializationWithTwoMeas, except that X is always
        /// replaced, even by null, and must be an online orbit object. With a null Y the method
        /// returns before X's type is read.
        /// </summary>
        public void StartInitializationForOnlineOrbit(ITreeElement measurementX, ITreeElement measurementY)
        {
            this.invalid = true;
            this.loading = false;

            this.elementX = measurementX;

            if (measurementY == null)
            {
                return;
            }

            this.elementY = measurementY;

            if (elementX.Type != NodeType.bkCompassNodeTypeCompassOrbitOnlineObject)
            {
                return;
            }

            this.PhysicalsX = new PhysicalsProvider(this.elementX);
            this.loading = true;
            this.invalid = false;

            // When X is already loaded, no handler is registered here, and completion depends only
            // on the Y provider's handler or the direct call below.
            if (!this.PhysicalsX.IsLoaded)
            {
                this.PhysicalsX.Register(this.PhysicalsXWithY_Updated);
                this.PhysicalsX.ForceUpdate();
            }

            // Load yChannelX in order to get the physicals of the measurement key
            this.PhysicalsY = new PhysicalsProvider(this.elementY);
            if (!this.PhysicalsY.IsLoaded)
            {
                this.PhysicalsY.Register(this.PhysicalsY_Updated);
                this.PhysicalsY.ForceUpdate();
            }
            else
            {
                // An already loaded Y provider is handled right away. finished may then fire
                // before this method returns, once X has loaded as well.
                this.PhysicalsY_Updated(this.PhysicalsY, new EventArgs());
            }
        }

        /// <summary>
        /// Keeps the previous X element when measurementX is null. X must be a measurement node;
        /// otherwise the flags stay invalid and any providers from an earlier call remain in place.
        /// </summary>
        public void StartInitializationWithTwoMeas(ITreeElement measurementX, ITreeElement measurementY)
        {
            this.invalid = true;
            this.loading = false;

            if (measurementX != null)
            {
                this.elementX = measurementX;
            }

            if (measurementY == null)
            {
                return;
            }

            this.elementY = measurementY;

            if (elementX.Type != NodeType.bkCompassNodeTypeMeasurement)
            {
                return;
            }

            this.PhysicalsX = new PhysicalsProvider(this.elementX);
            this.loading = true;
            this.invalid = false;

            if (!this.PhysicalsX.IsLoaded)
            {
                this.PhysicalsX.Register(this.PhysicalsXWithY_Updated);
                this.PhysicalsX.ForceUpdate();
            }

            // Load yChannelX in order to get the physicals of the measurement key
            this.PhysicalsY = new PhysicalsProvider(this.elementY);
            if (!this.PhysicalsY.IsLoaded)
            {
                this.PhysicalsY.Register(this.PhysicalsY_Updated);
                this.PhysicalsY.ForceUpdate();
            }
            else
            {
                this.PhysicalsY_Updated(this.PhysicalsY, new EventArgs());
            }
        }

        /// <summary>
        /// The single-element constructor calls this with elementX already set. An already loaded X
        /// goes straight to PhysicalsX_Updated, so finished can fire before the constructor
        /// returns, when no handler can be registered yet.
        /// </summary>
        public void StartInititalizationOrbit()
        {
            if (elementX.Type != NodeType.bkCompassNodeTypeMeasurement)
            {
                return;
            }

            this.PhysicalsX = new PhysicalsProvider(this.elementX);
            this.loading = true;
            this.invalid = false;

            if (!this.PhysicalsX.IsLoaded)
            {
                this.PhysicalsX.Register(this.PhysicalsX_Updated);
                this.PhysicalsX.ForceUpdate();
            }
            else
            {
                this.PhysicalsX_Updated(this.PhysicalsX, new EventArgs());
            }
        }

        public void RegisterForFinished(EventHandler handler)
        {
            this.finished += handler;
        }

        public void Unregister(EventHandler handler)
        {
            this.finished -= handler;
        }

        /// <summary>
        /// True only after a successful load; for example, after a missing Y channel key, loading
        /// is false and invalid is true, so this yields false.
        /// </summary>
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

        protected virtual void PhysicalsX_Updated(object sender, EventArgs e)
        {
            // If the measurement's physicals name no Y channel, the load ends as invalid straight
            // away.
            if (this.PhysicalsX.Physicals.YChannelKey == null)
            {
                this.loading = false;
                this.invalid = true;
                this.Notify();
                return;
            }

            // When the Y channel element is not cached, YChannel fetches it from the server and it
            // is prefetched; the load then goes on with whatever the cache holds, so a channel that
            // could not be fetched ends the load as invalid.
            if (TreeElementProvider.GetElementFromCache(this.PhysicalsX.Physicals.YChannelKey) == null)
            {
                TreeElementProvider.Prefetch(this.PhysicalsX.Physicals.YChannel, 1);
            }

            this.TreeElementYChUpdated();
        }

        private void PhysicalsY_Updated(object sender, EventArgs e)
        {
            // Completion is signalled only once both the X and the Y provider have loaded.
            if (!this.PhysicalsX.IsLoaded)
            {
                return;
            }

            this.loading = false;
            this.invalid = false;
            this.Notify();
        }

        /// <summary>
        /// Handles X finishing after the Y setup began. It completes only if Y has already loaded;
        /// otherwise Y's own handler completes later. PhysicalsY is null if this runs before the Y
        /// provider is assigned.
        /// </summary>
        private void PhysicalsXWithY_Updated(object sender, EventArgs e)
        {
            if (this.PhysicalsY != null && this.PhysicalsY.IsLoaded)
            {
                this.PhysicalsY_Updated(this.PhysicalsY, e);
            }
        }

        /// <summary>
        /// Builds the Y provider from the cached Y channel element. A cache miss, even after the
        /// prefetch, marks the load invalid and notifies subscribers.
        /// </summary>
        private void TreeElementYChUpdated()
        {
            ITreeElement element = TreeElementProvider.GetElementFromCache(this.PhysicalsX.Physicals.YChannelKey);
            if (element == null)
            {
                this.loading = false;
                this.invalid = true;
                this.Notify();
            }
            else
            {
                this.PhysicalsY = new PhysicalsProvider(element);
                if (!this.PhysicalsY.IsLoaded)
                {
                    this.PhysicalsY.Register(this.PhysicalsY_Updated);
                    this.PhysicalsY.ForceUpdate();
                }
                else
                {
                    this.PhysicalsY_Updated(this.PhysicalsY, new EventArgs());
                }
            }
        }
    }
}
