using System;
using System.Collections;

using NorsaVex.Compass.OpcXmlClientLib.XMLService;


namespace NorsaVex.Compass.OpcXmlClientLib
{
    /// <summary>
    /// Base class for connection to opc server with sending and receiving related data
    /// </summary>
    public class Subscribtion : IDisposable
    {
        public delegate void DataChangedEventHandler(object sender, XMLService.ItemValue[] values);
        public delegate void StateChangedEventHandler(object sender, SubscriptionState state);

        /// <summary>
        /// Holds the items and the update rate (RequestedSamplingRate), which are sent as they are
        /// to Subscribe.
        /// </summary>
        internal XMLService.SubscribeRequestItemList ItemList;
        /// <summary>
        /// The server subscription handle, set and cleared by DAClient. Null means not subscribed.
        /// </summary>
        internal string Handle;

        string m_Name;

        public event DataChangedEventHandler DataChanged;
        public event StateChangedEventHandler StateChanged;

        DateTime m_LastPullTime;

        SubscriptionState m_CurrentState;

        /// <summary>
        /// Base constructor
        /// </summary>
        public Subscribtion()
        {
            ItemList = new XMLService.SubscribeRequestItemList();
            ItemList.EnableBuffering = true;
            ItemList.EnableBufferingSpecified = true;
            // The rate is always sent, including the default 0 if UpdateRate was never set.
            ItemList.RequestedSamplingRateSpecified = true;

            // Starting in Init means the first SubscribeGroup raises no Init event.
            m_CurrentState = SubscriptionState.Init;
        }
                

        #region IDisposable Members

        /// <summary>
        /// Destroys connection instance
        /// </summary>
        public virtual void Dispose()
        {
            OnDispose();
            // Any later use of items or UpdateRate throws NullReferenceException. Dispose does not
            // unsubscribe.
            ItemList = null;
        }

        /// <summary>
        /// Allows derived classes to flush unmanaged resource.
        /// </summary>
        protected virtual void OnDispose()
        {

        }

        #endregion

        /// <summary>
        /// Name of group subscription
        /// </summary>
        public string Name { get { return m_Name; } set { m_Name = value; } }

        /// <summary>
        /// Gets or sets the timespan (in milliseconds) between consecutive calls to the server
        /// </summary>
        public int UpdateRate
        {
            get { return ItemList.RequestedSamplingRate; }
            set
            {
                // Zero is rejected because the value becomes the polling timer interval in
                // milliseconds.
                if (value == 0)
                    throw new System.Exception("0 is not allowed");
                ItemList.RequestedSamplingRate = value;
            }
        }

        /// <summary>
        /// Gets of time when data was received last time at group updaterate
        /// </summary>
        public DateTime LastPullTime { get { return m_LastPullTime; } }


        /// <summary>
        /// A poll with no changes still updates LastPullTime and raises DataChanged with an empty
        /// array.
        /// </summary>
        internal void OnDataChanged(DateTime time, bool showDebug)
        {
            OnDataChanged(time, new ItemValue[0], showDebug);
        }

       
        internal void OnDataChanged(DateTime time, ItemValue[] values, bool showDebug)
        {
            m_LastPullTime = time;

            if (showDebug)
            {
                string t = "Name: " + Name + " " + values.Length + " :  ";
                foreach (ItemValue v in values)
                {
                    t += v.Value + "|";
                }

                DAClient.OutputDebugInternal(t, false);
            }

            if (DataChanged != null)
                DataChanged(this, values);
        }

        internal void OnStateChanged(SubscriptionState state)
        {
            // StateChanged fires only on a change of state.
            if (m_CurrentState == state) return;
            m_CurrentState = state;

            if (StateChanged != null)
                StateChanged(this, state);
        }
        /// <summary>
        /// Gets the collection with subscribed members
        /// </summary>
        public XMLService.SubscribeRequestItem[] Items
        {
            // Returns the stored array itself. AddItemList replaces it, so an array fetched
            // earlier does not see items added later.
            get { return ItemList.Items; }
        }

        /// <summary>
        /// Add item with URL to group for subscription
        /// </summary>
        public void AddItem(string itemUrl)
        {
            AddItem(itemUrl, 0);
        }

        public void AddItem(string itemUrl, float deadBand)
        {
            // Every item added this way gets the same ClientItemHandle.
            SubscribeRequestItem rItem = new SubscribeRequestItem()
            {
                ItemName = itemUrl,
                ClientItemHandle  = "norsavex",
                EnableBuffering = true,
                EnableBufferingSpecified = true,
                Deadband = deadBand,
                DeadbandSpecified = deadBand != 0
            };

            AddItem(rItem);
        }

        /// <summary>
        /// Adds item definition to group
        /// </summary>
        /// <param name="item"> item definition </param>
        public void AddItem(XMLService.SubscribeRequestItem item)
        {
            AddItemList(new SubscribeRequestItem[] { item });
        }

        /// <summary>
        /// Adds items array to group
        /// </summary>
        /// <param name="items"> SubscribeRequestItem collection </param>
        public void AddItemList(XMLService.SubscribeRequestItem[] items)
        {
            // Builds a new array on each call and does not filter duplicates. Items added after
            // subscribing reach the server only on the next SubscribeGroup.
            ArrayList array = new ArrayList();
            if (ItemList.Items != null)
            {
                array.AddRange(ItemList.Items);
            }
            array.AddRange(items);

            ItemList.Items = (XMLService.SubscribeRequestItem[])array.ToArray(typeof(XMLService.SubscribeRequestItem));
        }
    }
}
