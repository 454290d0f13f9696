using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.Controller.OPCConnection;
using NorsaVex.Compass.Setup.DataModel;
using log4net;

namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// The setup model of the editor (the plant the controller holds, as CLDatabaseConnection.LoadPlant
	/// or the editor's commands leave it), as the online model asks it. Each time the controller ends
	/// an update or a command, the elements that came into the plant or left it are reported through
	/// SetupChanged (parents first on add, children first on delete); a plant that leaves the model is
	/// reported closing first. A module going online or offline (its ActiveState, which the editor's
	/// device read and compare set) is reported through SetupStateChanged; the module and what it
	/// measures count as online while it is.
	/// </summary>
	public class SetupModelSubsystem : ISetupModelService, ISetupModelDbService
	{
		static readonly ILog log = LogManager.GetLogger(typeof(SetupModelSubsystem));

		/// <summary>The elements last reported, by node key, in the order they were reported.</summary>
		readonly Dictionary<string, ICommonTreeElement> published = new Dictionary<string, ICommonTreeElement>();

		readonly Dictionary<string, NodeState> trafficStates = new Dictionary<string, NodeState>();

		NodeKey publishedPlant;

		#region ISetupModelService

		public event SetupChangedDelegate SetupChanged;

		public event GlobalDelegates.DelegateForNodeKey SetupStateChanged;

		public event PlantNameChangeDelegate RequestChangePlantName;

		public bool ElementExists(NodeKey key)
		{
			return Find(key) != null;
		}

		public SetupBaseDetails GetDetails(NodeKey key)
		{
			CLElementBase element = Find(key);
			if (element == null)
				return null;

			SetupBaseDetails details;
			if (element is CLOPCServer)
			{
				details = new SetupOpcServerDetails { ServerName = ((CLOPCServer)element).OPCServer };
			}
			else if (element is CLVC6000)
			{
				details = new SetupRackDetails { SerialNumber = ((CLVC6000)element).EquipmentId, ApplicationID = CLOPCFunctionHelper.GetDeviceApplicationID(element) };
			}
			else if (element is CLModule)
			{
				details = new SetupSMMDetails
				{
					SerialNumber = ((CLModule)element).EquipmentId,
					SlotNumber = element.Index + 1,
					ApplicationID = ((CLModule)element).ApplicationId,
					MachineStateDefinitions = new List<MachineStateDefinition>()
				};
			}
			else if (element is CLChannel)
			{
				details = new SetupChannelDetails { Enable = element.Active, ChannelName = element.NodeName };
			}
			else if (element is CLPrimaryMeasurement)
			{
				details = new SetupMeasurementDetails { Enable = element.Active, MeasName = element.NodeName, OPCTag = OpcTag(element) };
			}
			else
			{
				details = new SetupBaseDetails();
			}
			details.NodeName = element.NodeName;
			details.IsOnline = IsOnline(element);
			return details;
		}

		public ICommonTreeElement[] GetChilds(NodeKey key)
		{
			CLElementBase element = Find(key);
			if (element == null)
				return new ICommonTreeElement[0];
			return Children(element).Select(Wrap).ToArray();
		}

		public ICommonTreeElement GetParent(NodeKey key)
		{
			CLElementBase element = Find(key);
			CLElementBase owner = element == null ? null : element.Owner as CLElementBase;
			return owner == null || owner is CLDataModel ? null : Wrap(owner);
		}

		public NodeType GetType(NodeKey key)
		{
			CLElementBase element = Find(key);
			return element == null ? NodeType.Undefined : TypeOf(element);
		}

		/// <summary>The setup model links no tacho to its measurements: none is connected.</summary>
		public string GetConnectedTacho(NodeKey key)
		{
			return null;
		}

		public ICommonTreeElement[] SearchNodesByName(string searchString)
		{
			CLPlant plant = Plant;
			if (plant == null || searchString == null)
				return new ICommonTreeElement[0];
			return Elements(plant)
				.Where(e => e.NodeName != null && e.NodeName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(Wrap).ToArray();
		}

		/// <summary>The module's setup version changed: the editor checks the module against its setup.</summary>
		public void CheckDevice(NodeKey key)
		{
			CLSMM smm = Find(key) as CLSMM;
			if (smm != null)
				CLController.Instance.OPCConnector.CheckSMM(smm);
		}

		public void UpdateTraficState(NodeKey key, NodeState state)
		{
			lock (trafficStates)
				trafficStates[key.ToString()] = state;
		}

		/// <summary>The setup model keeps no current machine state: the online model holds it.</summary>
		public void UpdateMachineState(NodeKey key, MachineStateDefinition definition)
		{
			log.Debug("Machine state of " + key + ": " + (definition == null ? null : definition.MachineStateName));
		}

		/// <summary>
		/// The limit values among the generic parameters (upper/lower danger and alarm value), each
		/// under the machine state of its node key.
		/// </summary>
		public DynamicSetupLimits ConvertDynamicLimits(NodeKey key, object[] genericViewParameters)
		{
			DynamicSetupLimits limits = new DynamicSetupLimits
			{
				DangerHigh = new SetupLimitSet(), AlarmHigh = new SetupLimitSet(), DangerLow = new SetupLimitSet(), AlarmLow = new SetupLimitSet()
			};
			if (genericViewParameters == null)
				return limits;

			foreach (GenParameter parameter in genericViewParameters.OfType<GenParameter>())
			{
				SetupLimitSet set;
				if (parameter.Name == EMeasurementParameterNames.UpperDangerValue.ToString())
				{
					set = limits.DangerHigh;
				}
				else if (parameter.Name == EMeasurementParameterNames.UpperAlarmValue.ToString())
				{
					set = limits.AlarmHigh;
				}
				else if (parameter.Name == EMeasurementParameterNames.LowerDangerValue.ToString())
				{
					set = limits.DangerLow;
				}
				else if (parameter.Name == EMeasurementParameterNames.LowerAlarmValue.ToString())
				{
					set = limits.AlarmLow;
				}
				else
				{
					continue;
				}

				float value;
				if (float.TryParse(parameter.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					set.SetLimit(parameter.MachineState, new SetupLimit { Enable = true, Value = value });
			}
			return limits;
		}

		#endregion

		#region ISetupModelDbService

		public event EventHandler RequestOpenPlant;

		public event EventHandler RequestNewConnection;

		public event GlobalDelegates.DelegateForNodeKey SetupSaved;

		public event GlobalDelegates.DelegateForNodeKey RequestClosingPlant;

		public event GlobalDelegates.DelegateSetupToViewMode RequestClosePlant;

		/// <summary>Closes the plant the editor holds (its elements are reported deleted).</summary>
		public void CloseDB(GlobalEnum.SetupCloseContext context)
		{
			CLPlant plant = Plant;
			if (plant != null)
				CLController.Instance.Commander.ExecuteCommand(new Commander.Commands.CLClosePlantCommand(plant));
		}

		/// <summary>The array limits are saved with the plant: the editor saves its plant to the setup server.</summary>
		public void SaveArrayLimit(NodeKey key)
		{
			CLPlant plant = Plant;
			if (plant != null && CLController.Instance.DatabaseConnection.SavePlantToServer(plant) && SetupSaved != null)
				SetupSaved(plant.GetNodeKey());
		}

		#endregion

		#region IPluginService

		public string Name
		{
			get { return typeof(SetupModelSubsystem).FullName; }
		}

		public string Description
		{
			get { return "The setup editor's model"; }
		}

		public string ServiceType
		{
			get { return typeof(ISetupModelService).FullName; }
		}

		#endregion

		/// <summary>Follows the controller's updates and commands (the controller exists from its plug-in's Start).</summary>
		internal void Attach(CLController controller)
		{
			controller.UpdateChanged += delegate { Publish(); };
			controller.Commander.CommandExecuted += delegate { Publish(); };
		}

		/// <summary>Reports what came into the plant and what left it since the last report, once no update is running.</summary>
		void Publish()
		{
			CLController controller = CLController.Instance;
			if (controller.RunningUpdateCount > 0)
				return;

			CLPlant plant = Plant;
			Dictionary<string, ICommonTreeElement> current = new Dictionary<string, ICommonTreeElement>();
			if (plant != null)
				foreach (CLElementBase element in Elements(plant))
					if (!current.ContainsKey(element.NodeKey))
						current.Add(element.NodeKey, Wrap(element));

			ICommonTreeElement[] removed = published.Where(p => !current.ContainsKey(p.Key)).Select(p => p.Value).Reverse().ToArray();
			ICommonTreeElement[] added = current.Where(p => !published.ContainsKey(p.Key)).Select(p => p.Value).ToArray();
			published.Clear();
			foreach (KeyValuePair<string, ICommonTreeElement> pair in current)
				published.Add(pair.Key, pair.Value);

			foreach (CLModule module in removed.Select(e => ((SetupElement)e).Element).OfType<CLModule>())
				module.ActiveStateChanged -= ModuleActiveStateChanged;
			foreach (CLModule module in added.Select(e => ((SetupElement)e).Element).OfType<CLModule>())
				module.ActiveStateChanged += ModuleActiveStateChanged;

			if (publishedPlant != null && removed.Any(e => e.Key.Equals(publishedPlant)))
			{
				if (RequestClosingPlant != null)
					RequestClosingPlant(publishedPlant);
				if (RequestClosePlant != null)
					RequestClosePlant(publishedPlant);
			}
			publishedPlant = plant == null ? null : plant.GetNodeKey();

			ShowInTree(removed, added);
			if (removed.Length > 0 && SetupChanged != null)
				SetupChanged(removed, GlobalEnum.SetupChangeType.Delete);
			if (added.Length > 0 && SetupChanged != null)
				SetupChanged(added, GlobalEnum.SetupChangeType.Add);
		}

		/// <summary>The plant's elements are nodes of the shell's plant tree (the editor's selection is the tree's selected node).</summary>
		static void ShowInTree(ICommonTreeElement[] removed, ICommonTreeElement[] added)
		{
			NorsaVex.Compass.Plugin.ITreeViewService tree = CLControllerPlugin.Instance == null ? null : CLControllerPlugin.Instance.TreeViewService;
			if (tree == null)
				return;
			foreach (ICommonTreeElement element in removed)
			{
				tree.RemoveNode(element.Key);
			}
			foreach (SetupElement element in added)
			{
				CLElementBase owner = element.Element.Owner as CLElementBase;
				tree.InsertNode(owner == null || owner is CLDataModel ? null : owner.GetNodeKey(), element.Key, 0);
				tree.UpdateNode(element.Key, 0, element.DisplayName);
			}
		}

		void ModuleActiveStateChanged(object sender, bool state)
		{
			if (SetupStateChanged != null)
				SetupStateChanged(((CLModule)sender).GetNodeKey());
		}

		/// <summary>An element below a module is online while the module is and the element is enabled.</summary>
		static bool IsOnline(CLElementBase element)
		{
			for (CLElementBase e = element; e != null; e = e.Owner as CLElementBase)
				if (e is CLModule)
					return ((CLModule)e).ActiveState && element.Active;
			return element.Active;
		}

		static CLPlant Plant
		{
			get { return CLController.Instance.DataModel.FirstPlant; }
		}

		static CLElementBase Find(NodeKey key)
		{
			CLPlant plant = Plant;
			if (plant == null || key == null)
				return null;
			if (plant.NodeKey == key.ToString())
				return plant;
			return CLController.Instance.DataModel.FindNodeByKey(key);
		}

		static IEnumerable<CLElementBase> Children(CLElementBase element)
		{
			return element.ElementList.OfType<CLElementBase>().Where(e => e.HasNodeKey());
		}

		/// <summary>The element and all below it, parents first.</summary>
		static IEnumerable<CLElementBase> Elements(CLElementBase element)
		{
			return new[] { element }.Concat(Children(element).SelectMany(Elements));
		}

		/// <summary>
		/// The OPC tag of a measurement's value: OPC server / device / the measurement's block (e.g.
		/// Channel1A/Meas1), the item whose limits are the items below it (Channel1A/Meas1/DangerHigh).
		/// </summary>
		static string OpcTag(CLElementBase measurement)
		{
			CLParameterBase parameter = measurement.ParameterList.Cast<CLParameterBase>().FirstOrDefault(p => !string.IsNullOrEmpty(p.BlockName));
			if (parameter == null)
				return null;
			return string.Format("{0}/{1}/{2}{3}", CLOPCFunctionHelper.GetOPCServerAddress(measurement),
				CLOPCFunctionHelper.GetDeviceEquipmentId(measurement), parameter.BlockName, parameter.BlockNumber);
		}

		static NodeType TypeOf(CLElementBase element)
		{
			if (element is CLPlant)
			{
				return NodeType.Plant;
			}
			if (element is CLOPCServer)
			{
				return NodeType.TAMOpcServer;
			}
			if (element is CLVC6000)
			{
				return NodeType.Rack;
			}
			if (element is CLModule)
			{
				return NodeType.Module;
			}
			if (element is CLChannel)
			{
				return NodeType.Channel;
			}
			if (element is CLPrimaryMeasurement)
			{
				return NodeType.SMMMeasurement;
			}
			if (element is CLMachine)
			{
				return NodeType.Machine;
			}
			return NodeType.Node;
		}

		ICommonTreeElement Wrap(CLElementBase element)
		{
			return new SetupElement(this, element);
		}

		/// <summary>An element of the setup model as the online model sees it.</summary>
		class SetupElement : ICommonTreeElement
		{
			readonly SetupModelSubsystem model;

			public SetupElement(SetupModelSubsystem model, CLElementBase element)
			{
				this.model = model;
				Element = element;
				Key = element.GetNodeKey();
			}

			public CLElementBase Element { get; private set; }

			public NodeKey Key { get; private set; }

			public NodeType ElementType
			{
				get { return TypeOf(Element); }
			}

			public string DisplayName
			{
				get { return Element.NodeName; }
			}

			public string ElementName
			{
				get { return Element.NodeName; }
			}

			/// <summary>The traffic state the online model last gave the node; Ok before it gave one, Disabled while the node is not active.</summary>
			public NodeState ElementState
			{
				get
				{
					NodeState state;
					lock (model.trafficStates)
						if (model.trafficStates.TryGetValue(Key.ToString(), out state))
							return state;
					return Element.Active ? NodeState.Ok : NodeState.Disabled;
				}
			}

			public NodeKey[] Children
			{
				get { return SetupModelSubsystem.Children(Element).Select(e => e.GetNodeKey()).ToArray(); }
			}
		}
	}
}
