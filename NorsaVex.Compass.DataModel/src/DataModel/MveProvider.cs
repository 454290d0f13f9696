/*
 * Loads the vector drawing and traffic-light positions for one tree node, then builds the list of
 * child elements to draw as lights on it. The drawing is cached in DataCache under a key derived
 * from the node. SyncUpdateMveData fetches it from the server when the cache lacks it, and
 * UpdateSunLightList then pairs each child with a position. Each child not yet cached gets a
 * provider; when that provider reports its element, elementProvider_Changed adds the light and
 * raises Changed.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ClassicViewServer;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.LogViewServer;
using log4net;

namespace NorsaVex.Compass.DataModel
{
	public class MveProvider : IModel
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MveProvider));

		/// <summary>
		/// A null Element marks a failed load; Data treats such an entry as absent.
		/// </summary>
		public class MveCacheData
		{
			public VectorDrawing drawing;
			public TrafficPosition[] trafficList;
			public ITreeElement Element;

			public MveCacheData(ITreeElement element, VectorDrawing drawing, TrafficPosition[] trafficList)
			{
				Element = element;
				this.drawing = drawing;
				this.trafficList = trafficList;
			}
		}

		private string nodeKey;
		private CacheKey cacheKey;
		private ITreeElement treeElement;
		/// <summary>
		/// Providers still waiting for their child element; each one is removed when its element
		/// arrives.
		/// </summary>
		private ArrayList providerTable = new ArrayList();
		private ArrayList tobesunLight = new ArrayList();
	
		
		private VectorDrawing drawing;
		private TrafficPosition[] trafficList;

		public MveProvider(ITreeElement treeElement)
		{
			// The element must be a TreeElement, because this cast throws for any other
			// ITreeElement.
			nodeKey = ((TreeElement)treeElement).key.ToString();
			cacheKey = new CacheKey(typeof(MveCacheData), nodeKey);
			this.treeElement = treeElement;

			// Builds the light list at once when this node's data is already cached.
			if (this.IsLoaded)
			{
				if (this.treeElement.Children != null)
					UpdateSunLightList();
			}

		}

		#region IModel Members

		public void ReleaseAll()
		{
			
				// Unregisters only the providers still waiting; those whose element arrived were
				// already removed from the table.
				foreach (ViewObkectTreeElementProvider provider in providerTable)
				{
					provider.Unregister();
				}

		}

		public bool IsLoaded
		{
			get
			{
				return (Data != null);
			}
		}

		public void SyncUpdateMveData()
		{
			// Also refetches after a failed load, because that cached entry has a null Element.
			if (Data == null || Data.Element == null)
			{
				RequestClassicView request = new RequestClassicView(nodeKey);
				request.RequestService = DataModelSubsystem.WebRequestService;

				request.BeginSync();
				if (request.FinishedResult == Request.FinishedResults.OK)
				{
					drawing = request.GetResults(out trafficList);
					DataCache.Insert(cacheKey, new MveCacheData(this.treeElement, drawing, trafficList));
					if (this.treeElement.Children != null)
						UpdateSunLightList();
				}
				else
				{
					log.Error("Error from ClassicView (Request mve drawings) ");
					// Caches an empty entry, so IsLoaded stays false and the next call tries
					// again.
					DataCache.Insert(cacheKey, new MveCacheData(null, null, null));
				}
			}
		}

		public MveCacheData Data
		{
			get
			{
				MveCacheData data = DataCache.Get(cacheKey) as MveCacheData;
				if (data != null && data.Element != null)
					return data;
				else
					return null;
			}
		}

		/// <summary>
		/// Returns the list UpdateSunLightList built last. That method replaces the list, so a
		/// reference taken before a rebuild no longer sees new lights.
		/// </summary>
		public ArrayList SonLightElements
		{
			get 
			{
				return tobesunLight;
			}
		}

		#endregion

		#region public Event's

		private event EventHandler mveChanged;
		public event EventHandler Changed
		{
			add
			{
				mveChanged += value;
			}
			remove
			{
				mveChanged -= value;
			}
		}

		protected void NotifyMveChanged(ITreeElement element)
		{
			// Passes the tree element as sender, not this provider.
			if (mveChanged != null)
				mveChanged(element, EventArgs.Empty);
		}

		#endregion

		#region private Matheds of class

		public class TrafficElement
		{
			public int X;
			public int Y;
			public ITreeElement Element;

			public TrafficElement(ITreeElement element, int x, int y)
			{
				Element = element;
				X = x;
				Y = y;
			}	
		}


		private void UpdateSunLightList()
		{
			ArrayList sunlist= new ArrayList();

			if (this.Data != null)
			{
				if (this.Data.trafficList != null && this.Data.trafficList.Length > 0)
				{
					// A child that matches several positions with its key is added once per match.
					foreach (CacheKey key in this.treeElement.Children)
					{
						TreeElement tElement = DataCache.Get(key) as TreeElement;
						if (tElement != null)
						{
							foreach (TrafficPosition position in this.Data.trafficList)
							{
								if (tElement.key.ToString() == position.key)
									sunlist.Add(new TrafficElement(tElement, position.XPosition, position.YPosition)); 
							}
						}
						else
						{
							// The child is not cached yet, so a provider waits for it, and its key
							// is queued so that one prefetch after the loop loads all missing
							// children together.
							ViewObkectTreeElementProvider provider = new ViewObkectTreeElementProvider(key.NodeKey);
							provider.Register(new EventHandler(elementProvider_Changed));
							CompassData.GetCompassData().Tree.treeElementServer.SerializedKeysAdd(key);
							providerTable.Add(provider);

						}
					}
					if (this.providerTable.Count > 0)
						CompassData.GetCompassData().Tree.treeElementServer.SerializedKeysPrefetch(); 
				}
				else
				{
					//hack - to process simple treeelement children and set the position of the light;
					int x = 50;
					int y = 100;
					// The array has one slot per child, but only uncached children fill a slot (at
					// index i), so the slots after them stay null.
					this.trafficList = new TrafficPosition[this.treeElement.Children.Length];
					int i = 0; 
					foreach (CacheKey key in this.treeElement.Children)
					{
						TreeElement tElement = DataCache.Get(key) as TreeElement;
						if (tElement != null)
						{
							sunlist.Add(new TrafficElement(tElement, x, y));
							y = y + 15;
						}
						else
						{
							ViewObkectTreeElementProvider provider = new ViewObkectTreeElementProvider(key.NodeKey);
							provider.Register(new EventHandler(elementProvider_Changed));
							CompassData.GetCompassData().Tree.treeElementServer.SerializedKeysAdd(key);
							providerTable.Add(provider);

							trafficList[i] = new TrafficPosition();
							trafficList[i].key = key.NodeKey;
							trafficList[i].XPosition = x;
							trafficList[i].YPosition = y;
							y = y + 15;
							i++;
						}
					}
					if (this.providerTable.Count > 0)
						CompassData.GetCompassData().Tree.treeElementServer.SerializedKeysPrefetch(); 
				}
			}
			// Replaces the list even when Data is null, which leaves it empty.
			tobesunLight = sunlist;
		}

		private void elementProvider_Changed(object sender, EventArgs e)
		{
			TreeElement tElement = null;
			if (this.providerTable.Contains(sender))
			{
				// Only senders found in providerTable are handled; any other sender causes no
				// change.
				tElement = (sender as ViewObkectTreeElementProvider).element as TreeElement;
				this.providerTable.Remove(sender);
			}
			if (tElement != null)
			{
				// Uses the same rule as UpdateSunLightList: server positions when present,
				// otherwise the column layout stored in this.trafficList.
				if (this.Data.trafficList != null && this.Data.trafficList.Length > 0)
				{
					foreach (TrafficPosition position in this.Data.trafficList)
					{
						if (tElement.key.ToString() == position.key)
							tobesunLight.Add(new TrafficElement(tElement, position.XPosition, position.YPosition)); 
					}
				}
				else
				{
					//hack - to process simple treeelement children and set the position of the light;
					foreach (TrafficPosition position in this.trafficList)
					{
						// The null check skips the unfilled slots left for children that were
						// already cached.
						if (position != null && tElement.key.ToString() == position.key)
							tobesunLight.Add(new TrafficElement(tElement, position.XPosition, position.YPosition)); 
					}
				}
				NotifyMveChanged(tElement);
			}
		}

		#endregion
	}
}
