/*
 * Maintains, for one tree element, the MveCacheData held in the shared data cache under the
 * element's node key, and a list of its children placed at drawing positions. UpdateSunLightList
 * turns the children into TrafficElement entries. It uses the positions stored in the cache, or a
 * default column layout when none are stored. Children not yet in the cache get a
 * ViewObjectTreeElementProvider, which is registered, subscribed and parked in providerTable. When
 * such a provider reports, ElementProviderChanged adds the child to the list and raises Changed.
 * SyncUpdateMveData asks the server for the MVE data when the cache has none, and ReleaseAll
 * unregisters providers still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.ClassicViewServer;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass {
	public class MveProvider : IModel {

		// member data
		private readonly string nodeKey;
		/// <summary>
		/// Data reads the cache through this key on every access, so IsLoaded always reflects the
		/// current cache contents.
		/// </summary>
		private readonly CacheKey cacheKey;
		private readonly ITreeElement treeElement;
		/// <summary>
		/// Holds child providers still waiting for their element; ElementProviderChanged removes
		/// each entry when it reports, and ReleaseAll unregisters the ones left.
		/// </summary>
		private readonly ArrayList providerTable = new ArrayList();
		/// <summary>
		/// Default positions for the layout used when the cache has no traffic list; only unloaded
		/// children are written, in order, so trailing slots stay null.
		/// </summary>
		private TrafficPosition[] trafficList;
		private ArrayList sonLightElements = new ArrayList();

		// properties
		public bool IsLoaded {
			get { return Data != null; }
		}

		public MveProvider(ITreeElement treeElement) {
			// The cast requires a concrete TreeElement; any other ITreeElement implementation
			// throws InvalidCastException here.
			nodeKey = ((TreeElement)treeElement).key.ToString();
			cacheKey = new CacheKey(typeof(MveCacheData), nodeKey);
			this.treeElement = treeElement;
			// The child list is built only if the cache already holds data; otherwise
			// SonLightElements stays empty.
			if (IsLoaded) {
				
				if (this.treeElement.Children != null)
					UpdateSunLightList();
			}
		}

		// api
		public void ReleaseAll() {
			foreach (ViewObjectTreeElementProvider item in providerTable )
				item.Unregister();
		}

		public void SyncUpdateMveData() {
			// The read command goes out only when there is no usable cache entry. The rebuild that
			// follows produces entries only if Data is present by then; otherwise the list is set
			// to a new empty one.
			if (Data == null || Data.Element == null) {
				var command = new ServerCommand {
					Request = ConnectionRequestType.MveTags,
					Command = ServerCommandType.ValueRead,
					ArgList = new List<object> {new NodeKey(nodeKey)}
				};
				DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, command);
				if (this.treeElement.Children != null)
					UpdateSunLightList();
			}
		}

		// cache related
		public MveCacheData Data {
			get {
				var data = DataCollector.DataCollector.DataCache.Get(cacheKey) as MveCacheData;
				// An entry whose Element is null counts as absent, so IsLoaded is false and
				// SyncUpdateMveData asks again.
				return data != null && data.Element != null ? data : null;
			}
		}

		public ArrayList SonLightElements {
			get { return sonLightElements; }
		}

		// reactive
		public event EventHandler Changed {
			// Handlers go to the private MveChanged event, which is raised with the newly loaded
			// child element as sender, not with this provider.
			add { MveChanged += value; }
			remove { MveChanged -= value; }
		}

		protected void NotifyMveChanged(ITreeElement element) {
			if (MveChanged != null)
				MveChanged(element, EventArgs.Empty);
		}

		private void UpdateSunLightList() {

			var tempTrafficlight = new ArrayList();

			if (Data != null) {

				// With a stored traffic list, positions come from the cache and children are
				// matched to entries by key; otherwise the default column layout below is used.
				if (Data.TrafficList != null && Data.TrafficList.Length > 0) {
					foreach (var item in treeElement.Children) {

						var elementTemp = DataCollector.DataCollector.DataCache.Get(item) as TreeElement;
						if (elementTemp != null) {

							foreach (var traffic in Data.TrafficList) {
								// Keys match on Database, NodeId, MachineState and SetupNo only. A
								// child matching several traffic entries gets one TrafficElement
								// for each.
								var check = (Func<NodeKey, NodeKey, bool>) 
									((x, y) => 
									x.Database == y.Database && x.NodeId == y.NodeId && x.MachineState == y.MachineState && x.SetupNo == y.SetupNo);

								var temp2 = new NodeKey(traffic.key);
								if (check(elementTemp.key, temp2))
									tempTrafficlight.Add(new TrafficElement(elementTemp, traffic.XPosition, traffic.YPosition));
							}
						}
						else {
							// A child not yet cached is registered, subscribed for tree data and
							// kept in providerTable; its TrafficElement is added later by
							// ElementProviderChanged.
							var temp = new ViewObjectTreeElementProvider(item.NodeKey);
							temp.Register(ElementProviderChanged);
							DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Tree, new NodeKey(item.NodeKey));
							providerTable.Add(temp);
						}
					}
				}
				else {
					// Default layout: x is 50 and y starts at 100, stepping 15 per child whether
					// loaded or not, so the third child sits at y = 130.
					int offsetYaxis = 100;
					trafficList = new TrafficPosition[treeElement.Children.Length];
					int finalCount = 0;
					foreach (var item in treeElement.Children) {
						var temp = new ViewObjectTreeElementProvider(item.NodeKey);
						if (temp.IsLoaded) {
							tempTrafficlight.Add(new TrafficElement(temp.element, 50, offsetYaxis));
							offsetYaxis += 15;
						}
						else {
							temp.Register(ElementProviderChanged);
							DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.Tree, temp.element.PlotKey);
							providerTable.Add(temp);
							// Recorded so ElementProviderChanged can later place this child at the
							// same position when its data arrives.
							trafficList[finalCount] = new TrafficPosition { key = item.NodeKey, XPosition = 50, YPosition = offsetYaxis };
							offsetYaxis += 15;
							finalCount++;
						}
					}
				}
			}
			// The field gets a new list instance, so a caller still holding the old
			// SonLightElements reference keeps the previous contents.
			sonLightElements = tempTrafficlight;
		}

		private event EventHandler MveChanged;

		// delegates
		private void ElementProviderChanged(object sender, EventArgs e) {
			ITreeElement thisElement = null;
			// Only senders still in providerTable are handled. Removing them means a repeated
			// notification from the same provider is ignored.
			if (providerTable.Contains(sender)) {

				var temp = sender as ViewObjectTreeElementProvider;
				if (temp != null) thisElement = temp.element;

				providerTable.Remove(sender);
			}

			if (thisElement != null) {
				// Positions are found by comparing the child's PlotKey string with each stored key
				// string, from the cache list if present, else from trafficList.
				if (Data.TrafficList != null && Data.TrafficList.Length > 0) {
					foreach (var item in Data.TrafficList.Where(pos => thisElement.PlotKey.ToString() == pos.key))
						sonLightElements.Add(new TrafficElement(thisElement, item.XPosition, item.YPosition));
				}
				else {
					foreach (var item in trafficList.Where(pos => pos != null && thisElement.PlotKey.ToString() == pos.key))
						sonLightElements.Add(new TrafficElement(thisElement, item.XPosition, item.YPosition));
				}

				NotifyMveChanged(thisElement);
			}
		}

		#region Internal data types

		/// <summary>
		/// The object stored in the data cache under cacheKey. It bundles the element, its vector
		/// drawing and the stored child positions.
		/// </summary>
		public class MveCacheData {


			// member data

			public VectorDrawing Drawing;
			public ITreeElement Element;
			public TrafficPosition[] TrafficList;

			// constructor
			public MveCacheData(ITreeElement element, VectorDrawing drawing, TrafficPosition[] trafficList) {
				Element = element;
				Drawing = drawing;
				TrafficList = trafficList;
			}
		}

		/// <summary>
		/// A child tree element paired with the X/Y position at which it is drawn.
		/// </summary>
		public class TrafficElement {

			// member data
			public int X;
			public int Y;
			public ITreeElement Element;

			public TrafficElement(ITreeElement element, int x, int y) {
				Element = element;
				X = x;
				Y = y;
			}
		}


		#endregion
	}
}
