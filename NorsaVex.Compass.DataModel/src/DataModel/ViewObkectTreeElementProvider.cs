/*
 * Watches one tree element's DataCache entry and turns its updates into provider notifications.
 * Adding a Changed handler subscribes Updated to that cache key, and removing one unsubscribes;
 * once the cached element is loaded, the provider also binds once to the element's own Changed
 * event and forwards it. When a dependency is set, notifications wait until the dependency has
 * loaded.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    using NorsaVex.Compass.GridDataConverters;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
    using NorsaVex.Compass.DataCollector.DataCollector;

    public class ViewObkectTreeElementProvider : ProviderBase
    {
        /// <summary>
        /// Set when element_Changed is attached to the element, so Updated and Register never
        /// attach it twice; Cleanup clears it.
        /// </summary>
        private bool bindToChanges;

        public ViewObkectTreeElementProvider(ITreeElement treeElement)
        {
            this.nodeKey = ((TreeElement)treeElement).key.ToString();
            this.cacheKey = treeElement.CacheKeyObj;
        }
        public ViewObkectTreeElementProvider(string key)
        {
            this.nodeKey = key;
            this.cacheKey = TreeElement.CreateCacheKey(key);
        }

        public ViewObkectTreeElementProvider( CacheKey cachekey )
        {
            this.nodeKey = cachekey.NodeKey;
            this.cacheKey = cachekey;
        }

        public ITreeElement element
        {
            // Read from DataCache on every access, so it is null once the entry is absent.
            get { return DataCache.Get(cacheKey) as ITreeElement; }
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        protected override void Updated(CacheKey cacheKey)
        {
            if (!bindToChanges && elementIsLoaded)
            {
                bindToChanges = true;
                element.Changed += element_Changed;
            }

            // If the dependency has not loaded yet, this provider is registered with it as waiting
            // instead of notifying now.
            if (this.Dependency != null)
            {
                if (this.Dependency.IsLoaded)
                    Notify();
                else
                    Dependency.RegisterWaitingEvent(this);
            }
            else
            {
                Notify();
            }
        }

        public override void Register(EventHandler handler)
        {
            base.Register(handler);

            if (!bindToChanges && elementIsLoaded)
            {
                bindToChanges = true;
                element.Changed += element_Changed;
            }
        }

        /// <summary>
        /// With a dependency, both this element and the dependency must be loaded.
        /// </summary>
        public override bool IsLoaded
        {
            get 
            {
                if (Dependency != null)
                {
                    return elementIsLoaded && Dependency.IsLoaded;
                }
                return elementIsLoaded; 
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Unbinds only when bound and the element is still cached and loaded.
            if (bindToChanges && elementIsLoaded)
            {
                element.Unbind();
                element.Changed -= element_Changed;
                bindToChanges = false;
            }
        }

        void element_Changed(object sender, EventArgs e)
        {
            Notify(sender);
        }

        private bool elementIsLoaded
        {
            get { return element != null && element.IsLoaded; }
        }
    }
}
