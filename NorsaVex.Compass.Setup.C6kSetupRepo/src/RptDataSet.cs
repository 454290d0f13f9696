using System;
using System.Collections.Generic;
using System.Drawing;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport {
	/// <summary>
	/// Base class for creating plant-specific data sets for report generation.
	/// </summary>
	public class ReportDataSet {
		/// <summary>
		/// Constructor of <see cref="ReportDataSet"/> class.
		/// </summary>
		/// <param name="startElement">Root element of data source tree.</param>
		public ReportDataSet(CLElementBase startElement) {
			StartElement = startElement;
		}

		/// <summary>
		/// Create a data source tree to be used for generating the report.
		/// Call backs to several methods allow filtering of elements
		/// during their creation.
		/// </summary>
		/// <param name="report">Name of report view</param>
		/// <returns>Data source tree</returns>
		public virtual object CreateDataSet(string report) {
			RptElement rptElement = RptHelper.CreateElement(StartElement, this, false);
			RptHelper.CreateChildTree(rptElement, this);
			RptElement rptElements = RptHelper.CreateAncestors(rptElement, this);
			return RptHelper.BuildElementList(rptElements, this);
		}

		/// <summary>
		/// Root element of data source tree.
		/// </summary>
		protected CLElementBase StartElement { get; private set; }

		/// <summary>
		/// Returns true if an element qualifies for being included into
		/// the data source tree.
		/// </summary>
		/// <param name="rptElement">Connection object of element to be inspected.</param>
		/// <returns></returns>
		public virtual bool ElementQualifies(RptElement rptElement) {
			return false;
		}

		/// <summary>
		/// Set additional details into RptElement
		/// </summary>
		/// <param name="rptElement"></param>
		public virtual void CreateElementDetails(RptElement rptElement) {
		}

		/// <summary>
		/// Returns the method used for sorting the child elements of an element.
		/// </summary>
		/// <param name="rptElement">Element context</param>
		/// <returns>Element sorter</returns>
		internal virtual IComparer<RptElement> GetElementSorter(RptElement rptElement) {
			return new ElementIndexSorter();
		}

		/// <summary>
		/// Returns the fully qualified name of an element.
		/// </summary>
		/// <param name="elem">Data element to online inspect</param>
		/// <returns>Name that uniquely identifies element in plant</returns>
		public virtual string GetElementName(CLElementBase elem) {
			if (elem == null)
				return string.Empty;

			return elem.FullName;
		}

		/// <summary>
		/// Returns the path of an element, relative to some other element.
		/// </summary>
		/// <param name="elem">Data element to online inspect</param>
		/// <returns>Name that uniquely identifies element in plant</returns>
		public virtual string GetElementPath(CLElementBase elem) {
			if (elem == null)
				return string.Empty;

			// Builds the path from the element upwards and stops below the plant or an OPC server,
			// so neither appears in the result. For a channel "Ch1" in module "M" under rack "R"
			// directly below the plant this gives "R/M/Ch1". The plant's own name is never
			// prepended.
			string sep = "/";
			System.Text.StringBuilder path = new System.Text.StringBuilder(elem.NodeName);
			// If an owner is not a CLElementBase, the cast yields null and the loop ends, so a
			// broken ownership chain returns a partial path rather than throwing.
			while (!(elem is CLPlant)) {
				elem = elem.Owner as CLElementBase;
				if (elem == null || elem is CLOPCServer || elem is CLPlant)
					break;
				path.Insert(0, elem.NodeName + sep);
			}

			return path.ToString();
		}

		/// <summary>
		/// Returns the Active property of an element, respecting any other
		/// status properties an parent may bear.
		/// </summary>
		/// <param name="elem">Data element to inspect</param>
		/// <returns>Value of active property</returns>
		public virtual bool GetElementActive(CLElementBase elem) {
			if (elem == null)
				return false;

			// Dispatches to the typed overloads explicitly, because overload resolution is static
			// and a CLElementBase argument would otherwise never reach them. Elements of any other
			// type always count as active.
			if (elem is CLChannel)
				return GetElementActive(elem as CLChannel);
			else if (elem is CLPrimaryMeasurement)
				return GetElementActive(elem as CLPrimaryMeasurement);

			return true;
		}

		/// <summary>
		/// Returns the Active property of a channel, respecting any other
		/// status properties the module may bear.
		/// </summary>
		/// <param name="channel">Data element to inspect</param>
		/// <returns>Value of active property</returns>
		public virtual bool GetElementActive(CLChannel channel) {
			if (channel == null)
				return false;

			if (!channel.Visible || !channel.Active)
				return false;

			if (channel.IsEmptyChannel())
				return false;

			// A binary channel whose node name begins with "Binary" and has no machine name is
			// treated as unassigned and left out, even when it is visible and active.
			if (channel.ChannelType == XmlTransmitter.EChannelType.Binary &&
				channel.NodeName.StartsWith("Binary") &&
				string.IsNullOrEmpty(channel.MachineName))
				return false;

			return true;
		}

		/// <summary>
		/// Returns the Active property of a primary measurement, respecting any other
		/// status properties the resource bears.
		/// </summary>
		/// <param name="meas">Data element to inspect</param>
		/// <returns>Value of active property</returns>
		public virtual bool GetElementActive(CLPrimaryMeasurement meas) {
			if (meas == null)
				return false;

			if (!meas.ResVisible || !meas.Active)
				return false;

			// A measurement is active only if its owning channel is active as well, so hiding or
			// emptying a channel also hides its measurements.
			if (meas.Owner is CLChannel)
				return GetElementActive(meas.Owner as CLChannel);

			return true;
		}

		/// <summary>
		/// Returns layout property collection of an element.
		/// </summary>
		/// <param name="dataElement">Data element to online inspect</param>
		/// <returns>Layout property collection, or null if non is available</returns>
		public virtual CLLayoutBase GetElementLayout(CLElementBase dataElement) {
			if (dataElement == null)
				return null;

			return dataElement.PropertyLayout;
		}

		/// <summary>
		/// Returns the list of parameters associated with an element.
		/// </summary>
		/// <param name="rptElement"></param>
		/// <returns></returns>
		public List<RptParameter> CollectParameters(RptElement rptElement) {
			// Extra parameters come first in the list, ahead of those read from the element's own
			// parameter list, and go through no qualification check.
			List<RptParameter> result = CreateExtraParameters(rptElement);

			if (rptElement != null) {
				// Parameters that are null, or for which the helper returns null, are skipped
				// silently.
				foreach (CLParameterBase paramBase in rptElement.DataElement.ParameterList) {
					if (paramBase == null)
						continue;

					RptParameter param = RptHelper.CreateParameter(rptElement, paramBase, this);
					if (param == null)
						continue;
					else if (ParameterQualifies(rptElement, param))
						result.Add(param);
				}
			}

			return result;
		}

		/// <summary>
		/// Create additional (virtual, calculated, or merged) parameters for an
		/// element.
		/// </summary>
		/// <param name="rptElement">Element context</param>
		/// <returns>List of additional parameters.</returns>
		public virtual List<RptParameter> CreateExtraParameters(RptElement rptElement) {
			return new List<RptParameter>();
		}

		/// <summary>
		/// Define what property should be written down in XML,
		/// and if it qualifies for the condition.
		/// </summary>
		/// <param name="rptElement">Descriptor for element associated with parameter</param>
		/// <param name="rptParameter">Descriptor for parameter itself</param>
		/// <returns>True if this element is to be included, otherwise false</returns>
		public virtual bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter) {
			if (!rptParameter.DataParameter.IsDisplayed)
				return false;

			CLLayoutBase layout = GetParameterLayout(rptParameter.DataParameter);
			Point location = GetParameterLocation(layout);
			Size gridSize = rptElement.GridSize;
			// Parameters outside the element's layout grid are dropped. The negative-Y case is not
			// tested here, so the (0,-1) default for a null parameter is not filtered by this
			// check. The (-1,0) default for a missing layout is. For a 4x3 grid, X must lie in
			// 0..3 and Y must be below 3.
			if (location.X < 0 || location.X >= gridSize.Width || location.Y >= gridSize.Height)
				return false;

			return true;
		}

		/// <summary>
		/// Returns layout property collection of a parameter.
		/// </summary>
		/// <param name="dataParameter">Data parameter to inspect</param>
		/// <returns>Layout property collection, or null if non is available</returns>
		public virtual CLLayoutBase GetParameterLayout(CLParameterBase dataParameter) {
			if (dataParameter == null)
				return null;

			return dataParameter.PropertyLayout;
		}

		/// <summary>
		/// Returns the desired size of an element.
		/// </summary>
		/// <param name="dataElement">Element to inspect</param>
		/// <returns>Layout grid size if element exists, otherwise an empty size</returns>
		public Size GetElementSize(CLElementBase dataElement) {
			if (dataElement == null)
				return new System.Drawing.Size();

			return GetElementSize(GetElementLayout(dataElement));
		}

		/// <summary>
		/// Returns the desired size of an element.
		/// </summary>
		/// <param name="layout">Element layout to inspect</param>
		/// <returns>Layout grid size if element exists, otherwise an empty size</returns>
		public Size GetElementSize(CLLayoutBase layout) {
			if (layout == null)
				return new System.Drawing.Size();

			return layout.GridSize;
		}

		/// <summary>
		/// Returns the desired location of a parameter.
		/// </summary>
		/// <param name="dataParam">Parameter to inspect</param>
		/// <returns>Layout location if parameter exists, otherwise a location of 0,-1 which filters non existing parameters</returns>
		public Point GetParameterLocation(CLParameterBase dataParam) {
			if (dataParam == null)
				return new Point(0, -1);

			return GetParameterLocation(GetParameterLayout(dataParam));
		}

		/// <summary>
		/// Returns the desired location of a parameter.
		/// </summary>
		/// <param name="layout">Parameter layout to inspect</param>
		/// <returns>Layout location if parameter exists, otherwise a location of -1,0 which filters non existing parameters</returns>
		public Point GetParameterLocation(CLLayoutBase layout) {
			if (layout == null)
				return new Point(-1, 0);

			return layout.GridLocation;
		}

		/// <summary>
		/// Returns the caption text of a parameter.
		/// </summary>
		/// <param name="dataParam">Parameter to inspect</param>
		/// <returns>Layout caption if parameter exists, otherwise an empty string</returns>
		public string GetParameterCaption(CLParameterBase dataParam) {
			if (dataParam == null)
				return string.Empty;

			return GetParameterCaption(GetParameterLayout(dataParam));
		}

		/// <summary>
		/// Returns the caption text of a parameter.
		/// </summary>
		/// <param name="layout">Parameter layout to inspect</param>
		/// <returns>Layout caption if parameter exists, otherwise an empty string</returns>
		public string GetParameterCaption(CLLayoutBase layout) {
			if (layout == null)
				return string.Empty;

			return layout.Caption;
		}

		/// <summary>
		/// Returns the caption format of a parameter in view designer.
		/// </summary>
		/// <param name="layout">Parameter layout to inspect</param>
		/// <returns>Caption format of parameter</returns>
		public RptParameterFormat GetParameterFormat(CLLayoutBase layout) {
			RptParameterFormat result = RptParameterFormat.None;

			if (layout != null) {
				// A Caption alignment shows the caption only and a Value alignment the value only.
				// Any other alignment shows both caption and value.
				switch (layout.CaptionVisible) {
					case ECaptionAlignment.Caption:
						result = RptParameterFormat.Caption;
						break;
					case ECaptionAlignment.Value:
						result = RptParameterFormat.Value;
						break;
					default:
						result = RptParameterFormat.CaptionValue;
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the color attribute of a parameter in view designer.
		/// </summary>
		/// <param name="layout">Parameter layout to inspect</param>
		/// <returns>Color attribute of parameter</returns>
		public RptParameterColor GetParameterColor(CLLayoutBase layout) {
			// Background colours are matched exactly by ARGB value. An unlisted colour, or any
			// alpha other than opaque, falls back to Value. The Title colour is never returned by
			// this method.
			if (layout == null) {
				return RptParameterColor.Value;
			} else if (layout.CaptionBackColor == Color.FromArgb(0xC0, 0xC0, 0xFF)) {
				return RptParameterColor.Caption;
			} else if (layout.CaptionBackColor == Color.FromArgb(0xFF, 0x33, 0x00)) {
				return RptParameterColor.Danger;
			} else if (layout.CaptionBackColor == Color.FromArgb(0xFF, 0xCC, 0x00)) {
				return RptParameterColor.Alert;
			} else if (layout.CaptionBackColor == Color.FromArgb(0xFF, 0x99, 0x33)) {
				return RptParameterColor.Alarm;
			} else if (layout.CaptionBackColor == Color.FromArgb(0x66, 0xCC, 0x33)) {
				return RptParameterColor.Reference;
			} else {
				return RptParameterColor.Value;
			}
		}
	} // end of class ReportDataSet

	/// <summary>
	/// Toolbox for manipulating CL configuration data
	/// </summary>
	public class CLReportToolPlugin : NorsaVex.Compass.Plugin.IPluginAdaptor, NorsaVex.Compass.Subsystem.ISubsystem {
        /// <summary>
        /// The last constructed instance becomes the static Instance, so a second construction
        /// replaces it.
        /// </summary>
        public CLReportToolPlugin() { _Instance = this; }
        public static CLReportToolPlugin Instance => _Instance;
		/// <summary>
		/// False until OnLoad has obtained a connection service.
		/// </summary>
		public bool IsSafetySystem => connectionService != null && connectionService.IsSafetySystem;

        #region IPlugInAdaptor
        static private log4net.ILog log = log4net.LogManager.GetLogger("ReportTools");

		private static ReportContextMenuHandler contextMenuHandler = null;
		private static CLReportToolPlugin _Instance = null;

		/// <summary>
		/// Services are looked up by their interface's full type name. Missing menu, window or
		/// tree-view services are only logged, and the fields concerned stay null. Start checks
		/// only some of them.
		/// </summary>
		public void OnLoad() {
			log.Debug("ReportTools Plugin is being loaded.");

			if (_PluginHost != null) {
				// Both the field and the property refer to the same host, so mixing _PluginHost
				// and PluginHost here makes no difference.
				if (_PluginHost.HasPluginService(typeof(NorsaVex.Compass.Plugin.IMenuService).FullName)) {
					MenuService = PluginHost.GetPluginService(typeof(NorsaVex.Compass.Plugin.IMenuService).FullName) as NorsaVex.Compass.Plugin.IMenuService;
				} else {
					log.Error("IMenuService is not available!");
				}

				if (_PluginHost.HasPluginService(typeof(NorsaVex.Compass.Plugin.IWindowService).FullName)) {
					WindowService = PluginHost.GetPluginService(typeof(NorsaVex.Compass.Plugin.IWindowService).FullName) as NorsaVex.Compass.Plugin.IWindowService;
				} else {
					log.Error("IWindowService is not available!");
				}

				if (_PluginHost.HasPluginService(typeof(NorsaVex.Compass.Plugin.ITreeNodeContextMenuService).FullName)) {
					TreeNodeContextMenuService = PluginHost.GetPluginService(typeof(NorsaVex.Compass.Plugin.ITreeNodeContextMenuService).FullName) as NorsaVex.Compass.Plugin.ITreeNodeContextMenuService;
				}

				if (_PluginHost.HasPluginService(typeof(NorsaVex.Compass.Plugin.ITreeViewService).FullName)) {
					treeViewService = _PluginHost.GetPluginService(typeof(NorsaVex.Compass.Plugin.ITreeViewService).FullName) as NorsaVex.Compass.Plugin.ITreeViewService;
				} else {
					log.Error("ITreeViewService is not available!");
				}

				if (_PluginHost.HasPluginService(typeof(NorsaVex.Compass.Plugin.INodeService).FullName)) {
					nodeService = _PluginHost.GetPluginService(typeof(NorsaVex.Compass.Plugin.INodeService).FullName) as NorsaVex.Compass.Plugin.INodeService;
				}

				if (PluginHost.HasPluginService(typeof(NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService).FullName)) {
					connectionService = PluginHost.GetPluginService(typeof(NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService).FullName) as NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService;
				}

				log.Debug("ReportTools Plugin has been loaded.");
			}
		}

		/// <summary>
		/// The context menu handler is static and shared, so unloading any instance unloads it.
		/// </summary>
		public void OnUnLoad() {
			if (contextMenuHandler != null)
				contextMenuHandler.Unload();
		}

		private NorsaVex.Compass.Plugin.IPluginHost _PluginHost;
		private NorsaVex.Compass.Plugin.IMenuService MenuService;
		private NorsaVex.Compass.Plugin.IWindowService WindowService;
		private NorsaVex.Compass.Plugin.ITreeNodeContextMenuService TreeNodeContextMenuService;
		private NorsaVex.Compass.ToolStripMenuItemEx toolsMenu;
		private NorsaVex.Compass.ToolStripMenuItemEx aboutMenu;
		private NorsaVex.Compass.ToolStripMenuItemEx reportToolsMenu;
		private NorsaVex.Compass.Plugin.ITreeViewService treeViewService;
		private NorsaVex.Compass.Plugin.INodeService nodeService;
		private NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService connectionService;
		#endregion

		#region ISubSystem Members

		public NorsaVex.Compass.Plugin.IPluginHost PluginHost {
			get { return _PluginHost; }
			set { _PluginHost = value; }
		}

		public string PluginType {
			get { return typeof(CLReportToolPlugin).FullName; }
		}

		public string PluginName {
			get { return PluginType; }
		}

		public NorsaVex.Compass.Plugin.IPluginService GetServiceObject(string serviceName) {
			throw new NotImplementedException();
		}

		public System.Collections.ArrayList SubSystemServices {
			get {
				System.Collections.ArrayList services = new System.Collections.ArrayList();
				services.Add(typeof(NorsaVex.Compass.Plugin.ITreeNodeContextMenuService).FullName);
				return services;
			}
		}

		/// <summary>
		/// The menu and context handler are created only when both the tree-view and context-menu
		/// services were found in OnLoad. CreateContextMenu also uses MenuService, which this check
		/// does not cover.
		/// </summary>
		public void Start() {
			log.Debug("ReportTools Plugin is being started.");
			if (treeViewService != null &&
				TreeNodeContextMenuService != null) {
				contextMenuHandler = new ReportContextMenuHandler(TreeNodeContextMenuService, nodeService);
				CreateContextMenu();
			}
			log.Debug("ReportTools Plugin has been started.");
		}

		public bool CanStop() {
			return true;
		}

		public void Stop() {
			log.Debug("ReportTools Plugin is being stopped.");
			log.Debug("ReportTools Plugin has been stopped.");
		}

		/// <summary>
		/// Synchronize tool menu state with current selection
		/// </summary>
		void MiToolsPopup(object sender, EventArgs args) {
			// Only the first top-level element of the data model is checked. The report entry is
			// enabled only when that element is a plant, and an empty element list disables it.
			if (Controller.CLController.Instance.DataModel.ElementList.Count > 0 &&
				Controller.CLController.Instance.DataModel.ElementList[0] is CLPlant) {
				reportToolsMenu.Enabled = true;
			} else {
				reportToolsMenu.Enabled = false;
			}
		}

		/// <summary>
		/// Creation of tree view context menu.
		/// </summary>
		private void CreateContextMenu() {
			if (Controller.CLController.Instance.ShowReportTools) {
				System.Collections.ArrayList items = new System.Collections.ArrayList();
				toolsMenu = new NorsaVex.Compass.ToolStripMenuItemEx(
					CLTextRepository.Instance.GetText("Menu.Tools.Text"), "toolsMainMenu", 30);
				reportToolsMenu = new NorsaVex.Compass.ToolStripMenuItemEx("Report Tools...", "reportToolsMenu", 11);
				aboutMenu = new NorsaVex.Compass.ToolStripMenuItemEx("About Report Tools...", "aboutMenu", 99);
				reportToolsMenu.DropDownItems.Add(aboutMenu);
				toolsMenu.DropDownItems.Add(reportToolsMenu);
				items.Add(toolsMenu);
				// The menu is looked up again after adding it, because the service may merge it
				// into an existing "toolsMainMenu". The popup handler must be attached to the
				// instance that is actually shown.
				MenuService.Add(items);
				toolsMenu = MenuService.Get("toolsMainMenu");
				toolsMenu.DropDownOpening += MiToolsPopup;
			}
		}
		#endregion
	} // end of class CLReportTool
} // end of namespace
