using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.GridDataConverters;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// Baseclass for class implementing IDataProvider.
	/// </summary>
    public class ProviderBase : IProvider
    {

        #region Protected and private declarations
        /// <summary>
        /// Node key for subscriper
        /// </summary>
        protected string nodeKey;
        /// <summary>
        /// The cache entry whose update drives this provider's notifications.
        /// </summary>
        protected CacheKey cacheKey;
        protected IProvider dependency;

        /// <summary>
        /// Notification event.
        /// </summary>
        protected event EventHandler changed;
        /// <summary>
        /// Used for handling removing of EventHandler after use.
        /// </summary>
        protected event EventHandler myHandler;

        /// <summary>
        /// List of providers that wait for we to load.
        /// </summary>
        protected ArrayList providerList = new ArrayList();

        #endregion

        #region Implementartion of IProvider

        /// <summary>
        /// Adds event that should be notified on change.
        /// </summary>
        /// <param name="handler">EventHandler to notify.</param>
        public virtual void Register(EventHandler handler)
        {
            // Only one handler is kept; registering again removes the previous one first.
            if (myHandler != null)
                this.Unregister();

            myHandler = handler;
            this.Changed += handler;
        }

        /// <summary>
        /// Removes handlers registerd.
        /// </summary>
        /// <remarks>We wont use this again. Build for efficiency.</remarks>
        public virtual void Unregister()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Check if all data is loaded
        /// </summary>
        public virtual bool IsLoaded
        {
            get { return false; }
        }

        /// <summary>
        /// Adds Iprovider to be notified when i load.
        /// </summary>
        /// <param name="provider"></param>
        public void RegisterWaitingEvent(IProvider provider)
        {
            // A provider that is already waiting is not added again, so it is notified only once
            // per load.
            if (!providerList.Contains(provider))
                providerList.Add(provider);
        }

        /// <summary>
        /// Pushes an event
        /// </summary>
        public void PushEvent()
        {
            // No event is pushed while this provider reports not loaded, and the base IsLoaded
            // always returns false.
            if (this.IsLoaded == true)
            {
                Updated(this.cacheKey);
            }
        }

        /// <summary>
        /// Set Dependency for this provider
        /// </summary>
        public IProvider Dependency
        {
            get { return this.dependency; }
            set { this.dependency = value; }
        }

        //Class specific implementations that are NOT a part of the Iprovider interface.



        /// <summary>
        /// Clear events
        /// </summary>
        protected virtual void Cleanup()
        {
            if (myHandler != null)
            {
                this.Changed -= myHandler;
                myHandler = null;
            }
        }

        /// <summary>
        /// A wrapping event that should be used from derfined concrete providers.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Raise event.
        /// </summary>
        protected void Notify()
        {
            // The listeners are called before the waiting providers are pushed.
            if (changed != null)
                changed(this, EventArgs.Empty);

            //handle wating listner
            foreach (IProvider prov in providerList)
            {
                prov.PushEvent();
            }
            // The waiting list is emptied after each notify, so a provider must register again to
            // be notified on the next load.
            providerList.Clear();
        }

        /// <summary>
        /// Raise event.
        /// </summary>
        /// <param name="sender">The object to which fire event.</param>
        /// <remarks>Support for delegating events.</remarks>
        protected void Notify(object sender)
        {
            // This overload does not push the waiting providers.
            if (changed != null)
                changed(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Should be overidden to implement correct provider logic.
        /// </summary>
        /// <param name="cacheKey">The CacheKey for the object that has been updated.</param>
        protected virtual void Updated(CacheKey cacheKey)
        {
            // When a dependency exists but is not loaded yet, the notification is put off until it
            // loads and pushes this provider.
            if (this.Dependency != null)
            {
                if (this.Dependency.IsLoaded)
                {
                    this.Notify();
                }
                else
                {
                    this.Dependency.RegisterWaitingEvent((IProvider)this);
                }
            }
            else
            {
                this.Notify();
            }
        }

    }
}
