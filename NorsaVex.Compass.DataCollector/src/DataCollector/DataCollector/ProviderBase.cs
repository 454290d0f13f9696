using System;
using System.Collections;
using System.Linq;
using NorsaVex.Compass.DataCollector.DataCollector.Extensions;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    /// <summary>
    /// A base class for all providers.
    /// </summary>
    public class ProviderBase : IProvider
    {
        /// <summary>
        /// Backing field for Changed. Derived classes may override Changed to use their own event
        /// instead, in which case Notify does not reach those subscribers.
        /// </summary>
        protected event EventHandler changed;
        protected event EventHandler myHandler;

        protected virtual event EventHandler Changed
        {
            add
            {
                changed += value;
            }
            remove
            {
                changed -= value;
            }
        }

        /// <summary>
        /// A node key
        /// </summary>
        protected String nodeKey;
        protected CacheKey cacheKey;
        protected IProvider dependency;
        protected ArrayList providerList = new ArrayList();

        /// <summary>
        /// Returns the provider's load status.
        /// </summary>
        /// <returns>Provider is loaded.</returns>
        public virtual Boolean IsLoaded
        {
            get
            {
                return false;
            }
        }

        public IProvider Dependency
        {
            get
            {
                return dependency;
            }
            set
            {
                dependency = value;
            }
        }

        /// <summary>
        /// <para>
        /// Register dependent objects </para>
        /// </summary>
        /// <param name="handler">
        /// <para>
        /// A EventHandler instance param.</para></param>
        public virtual void Register(EventHandler handler)
        {
            // Only one handler is held at a time; registering again replaces the previous handler.
            if (myHandler != null)
                Unregister();
            myHandler = handler;
            Changed += handler;
        }

        /// <summary>
        /// <para>
        /// Unregister dependent objects </para>
        /// </summary>
        public virtual void Unregister()
        {
            Cleanup();
        }

        /// <summary>
        /// <para>
        /// Registers a provider waiting this event </para>
        /// </summary>
        /// <param name="provider">
        /// <para>
        /// A provider waiting this event </para></param>
        public void RegisterWaitingEvent(IProvider provider)
        {
            if (!providerList.Contains(provider))
                providerList.Add(provider);
        }

        /// <summary>
        /// <para>
        /// Shove events to listeners </para>
        /// </summary>
        public void PushEvent()
        {
            // Does nothing until the provider is loaded. Waiting providers are pushed from the
            // dependency's Notify.
            if (IsLoaded)
                Updated(cacheKey);
        }

        /// <summary>
        /// <para>
        /// Cleans up the provider </para>
        /// </summary>
        protected virtual void Cleanup()
        {
            if (myHandler != null)
            {
                Changed -= myHandler;
                myHandler = null;
            }
        }

        /// <summary>
        /// <para>
        /// Notifies when the data are available </para>
        /// </summary>
        protected void Notify()
        {
            // Copying the event first avoids a race with concurrent unsubscription between the
            // null check and the call.
            var handler = changed;
            if (handler != null)
                handler.Raise(this, EventArgs.Empty);
            // Pushes to the providers that were waiting on this one, iterating over a snapshot.
            // The list is then cleared, so each waiting provider is pushed only once.
            lock (providerList.SyncRoot)
            {
                foreach (IProvider prov in providerList.Cast<IProvider>().ToList())
                {
                    prov.PushEvent();
                }
            }
            // The clear runs outside the lock, so a provider registered between the loop and the
            // clear is dropped without being pushed.
            providerList.Clear();
        }

        /// <summary>
        /// <para>
        /// Notifies owner </para>
        /// </summary>
        /// <param name="sender">
        /// <para>
        /// Notification sender </para></param>
        protected void Notify(Object sender)
        {
            var handler = changed;
            if (handler == null)
                return;
            handler.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// <para>
        /// Called when an update has been received from the data cache </para>
        /// </summary>
        /// <param name="cKey">
        /// <para>
        /// the cache's key </para></param>
        protected virtual void Updated(CacheKey cKey)
        {
            // When a dependency is not loaded yet, this provider waits for it and is notified
            // through PushEvent later.
            if (Dependency != null)
            {
                if (Dependency.IsLoaded)
                    Notify();
                else
                    Dependency.RegisterWaitingEvent(this);
            }
            else
                Notify();
        }

    }
}
