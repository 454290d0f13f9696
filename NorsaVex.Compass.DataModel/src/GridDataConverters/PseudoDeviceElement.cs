/*
 * Represents a childless tree element whose key joins an owner key with a measurement extension.
 * Its name and state are looked up through ViewInfoHelper.GetElementfromKey on each read, and only
 * the key is stored. If the lookup finds nothing, the name properties return null and the state is
 * Undefined.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef;

namespace NorsaVex.Compass.GridDataConverters
{
	public class PseudoDeviceElement : ICommonTreeElement
	{
		private NodeKey key;

		public PseudoDeviceElement(NodeKey owner, ResourceMeasurement extension)
		{
			// The owner's string form is followed directly by the extension text, under the setup
			// application id.
			key = new NodeKey(GlobalSettings.SetupApplicationId, owner.ToString() + ResourceItem.GetExtension(extension));
		}

		public NodeKey[] Children
		{
			// Returns null rather than an empty array.
			get { return null; }
		}

		public NodeKey Key
		{
			get { return key; }
		}

		public string DisplayName
		{
			get
			{
				if (ViewInfoHelper.GetElementfromKey(key) != null)
				{
					return ViewInfoHelper.GetElementfromKey(key).NameInTree;
				}
				return null;
			}
		}

		public NodeState ElementState
		{
			get
			{
				ITreeElement el = ViewInfoHelper.GetElementfromKey(key);
				NodeState state = NodeState.Undefined;
				if (el != null)
				{
					// A disabled element is reported as disabled whatever its own node state, and
					// asset folders get a separate disabled value.
					if (!el.EnableStatus)
					{
						if (el.Type == NodeType.AssetFolder)
						{
							state = NodeState.FolderDisabled;
						}
						else
						{
							state = NodeState.Disabled;
						}
					}
					else
					{
						switch (el.NodeState)
						{
							case NodeStateEnum.System:
								state = NodeState.System;
								break;
							case NodeStateEnum.Alert:
								state = NodeState.Alert;
								break;
							case NodeStateEnum.Danger:
								state = NodeState.Danger;
								break;
							case NodeStateEnum.Ok:
								state = NodeState.Ok;
								break;
							case NodeStateEnum.Undefined:
							// Any value not listed above also falls back to Undefined.
							default:
								state = NodeState.Undefined;
								break;
						}
					}
				}
				return state;
			}
		}

		public NodeType ElementType
		{
			// Fixed, whatever type the looked-up element has.
			get { return NodeType.CommonTooltip; }
		}

		public string ElementName
		{
			get
			{
				if (ViewInfoHelper.GetElementfromKey(key) != null)
				{
					return ViewInfoHelper.GetElementfromKey(key).Id.NodeName;
				}
				return null;
			}
		}
	}
}
