/*
 * Acts as the root of the setup element tree: it has no owner, plant, module or root, and returns
 * itself as its DataModel. Its key and name come from the global setup server name, or from a
 * stored name while IsDummy is set. Key lookups that do not match the root are trimmed with
 * FormatLocalKey and passed to the first plant in the element list. Modified state, error code and
 * Clear combine the root's own members with the element list. Several tree operations throw
 * NotImplementedException here, and a static table of default machine state names is built on
 * first use.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.CommonDataModel;
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeNameAttribute("DataModel")]
	public class CLDataModel : CLElementBase
	{
		public CLDataModel(bool combinedVersion)  
		{
			Initialize(combinedVersion);
		}
		public CLDataModel(IOwner owner, bool combinedVersion)
		{
			Initialize(combinedVersion);
		}

		/// <summary>
		/// Sets the node id to 0 and stores the flag that GetNodeKey uses to choose between the
		/// default and the setup application id.
		/// </summary>
		private void Initialize(bool combinedVersion)
		{
			_NodeId = 0;

			_CombinedVersion = combinedVersion;
		}
		
		public override string GetXmlName()
		{
			return "DataModel";
		}



		private bool		_CombinedVersion;
		public bool			CombinedVersion { get { return _CombinedVersion; } }
	
		public override CLElementBase FindNodeById(int id)
		{
			throw new NotImplementedException("This method call is invalid in this class.");
		}
	
		protected string _DatabaseName;
		/// <summary>
		/// A non-dummy model always reports the global setup server name. The setter therefore only
		/// matters while IsDummy is true, and NodeKey and LocalKey reuse this name.
		/// </summary>
		public override string NodeName
		{
			get
			{
				if (!IsDummy)
					return GlobalSettings.SetupServerName;
				else
					return currentServerName;
			}
			set
			{
				currentServerName = value;
			}
		}

		public override string NodeKey
		{
			get
			{
				return NodeName;
			}
		}

		public override string LocalKey
		{
			get
			{
				return NodeName;
			}
		}

		/// <summary>
		/// The key text is the same in both cases; only the application id depends on
		/// CombinedVersion.
		/// </summary>
		public override NodeKey GetNodeKey()
		{
			if(CombinedVersion)
				return new NodeKey(GlobalSettings.DefaultApplicationId, this.NodeKey);
			else
				return new NodeKey(GlobalSettings.SetupApplicationId, this.NodeKey);
		}

		/// <summary>
		/// If the whole key equals the root name, the root is returned. Otherwise the key must name
		/// the first plant's database, and the rest is trimmed by FormatLocalKey before the plant
		/// resolves it. If there is no plant or the database differs, the result is null.
		/// </summary>
		public override CLElementBase FindNodeByKey(NodeKey key)
		{
			string plainNodeKey = key.ToString();
			if(NodeKey == plainNodeKey)
				return this;

			// Forward requests to the only one plant. IF ...
			CLPlant plant = FirstPlant;
			if(plant == null)
				return null;

			// more plants would request by its plant name key.
			if(plant.DatabaseName != key.Database)
				return null;

			return plant.FindNodeByLocalKey(FormatLocalKey(plainNodeKey));
		}

		/// <summary>
		/// Works like the NodeKey overload but has no database check, so any key that does not
		/// match the root goes to the first plant.
		/// </summary>
		public override CLElementBase FindNodeByKey(string key)
		{
			if(NodeKey == key)
				return this;

			// Forward requests to the only one plant. IF ...
			CLPlant plant = FirstPlant;
			if(plant == null)
				return null;

			return plant.FindNodeByLocalKey(FormatLocalKey(key));
		}

		/// <summary>
		/// Null slots are skipped. Each non-null item is cast to CLPlant, so an item of another
		/// type would throw InvalidCastException.
		/// </summary>
		public CLPlant FirstPlant
		{
			get
			{
				foreach (CLPlant item in ElementList)
					if (item != null)
						return item;
				return null;
			}
		}
		internal override void RecursiveParameters(ref ArrayList parameters)
		{
			base.RecursiveParameters (ref parameters);
			_ElementList.RecursiveParameters (ref parameters);
		}

		private static Regex rex = new Regex("^[^/]+(/.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Keys that already start with "/" are returned unchanged. Otherwise the first two
		/// segments are blanked when there are three or more, and the first one when there are two.
		/// For example, "a/b/c/d" becomes "//c/d", "a/b" becomes "/b", and "abc" stays "abc".
		/// </summary>
		public override string FormatLocalKey(string key)
		{
			if(String.IsNullOrEmpty(key))
				return null;

			if(!key.StartsWith("/"))
			{
				string[] keys = key.Split("/".ToCharArray());

				if(keys.Length >= 3)
				{
					keys[0] = String.Empty;
					keys[1] = String.Empty;
					key = String.Join("/", keys);
				}
				else if(keys.Length >= 2)
				{
					keys[0] = String.Empty;
					key = String.Join("/", keys);
				}
				else
					key = keys[0];

				Match m = rex.Match(key);
				if(m.Success && m.Groups.Count == 2)
					key = m.Groups[1].ToString();
			}

			return key;
		}

		public static IMember CreateElement(CLXmlElement element)
		{
			return CLXmlSetup.CreateElement(element.XmlElement.OwnerDocument);
		}
		public override void SaveToXml(CLXmlElement element)
		{
			CLXmlElement node = element.AppendChild("DataModel");

			base.SaveToXml(node);
		}

		public override void CreateReferences()
		{
		}

		public override void ReleaseReferences()
		{
			throw new NotImplementedException("This method call is invalid in this class.");
		}

		#region public override IOwner Owner
		public override IOwner Owner
		{
			get { return null; }
		}
		#endregion public override IOwner Owner
   
		#region public override CLDataModel DataModel
		public override CLDataModel DataModel
		{
			get { return this; }
		}
		#endregion public override CLDataModel DataModel

		#region public override CLPlant Plant
		public override CLPlant Plant
		{
			get { return null; }
		}
		#endregion public override CLPlant Plant

		#region public override CLModule Module
		public override CLModule Module
		{
			get { return null; }
		}
		#endregion public override CLModule Module
	
		#region public override CLElementBase Root
		public override CLElementBase Root
		{
			get { return null; }
		}

		#region Is Modified
		/// <summary>
		/// The root counts as modified when either its element list or its own members are
		/// modified.
		/// </summary>
		public override bool IsModified
		{
			get
			{
				if (_ElementList.IsModified)
					return true;
				return base.IsModified;
			}
		}
		public override void ClearModified()
		{
			_ElementList.ClearModified();
			base.ClearModified();
		}
		#endregion Is Modified
		#endregion public override CLElementBase Root
	
		#region Error Code
		/// <summary>
		/// The codes of the base members and the element list are compared as integers, together
		/// with Ok and NO_ERROR. If the smallest value is negative, that value is returned;
		/// otherwise the largest is returned.
		/// </summary>
		public override EParameterErrors ErrorCode
		{
			get
			{
				EParameterErrors min = EParameterErrors.Ok;
				EParameterErrors max = EParameterErrors.NO_ERROR;
				EParameterErrors code = EParameterErrors.NO_ERROR;

				code = base.ErrorCode;
				if (((int)min) > ((int)code)) 
					min = code;
				if (((int)max) < ((int)code)) 
					max = code;

				code = _ElementList.ErrorCode;
				if (((int)min) > ((int)code))
					min = code;
				if (((int)max) < ((int)code))
					max = code;

				return (((int)min) < 0) ? min : max;
			}
		}
		#endregion Error Code

		public override void Clear()
		{
			_ElementList.Clear();
			base.Clear();
		}

		public override bool CanCopy(CLMemberBase source, out string reason)
		{
			reason = "Paste Settings disabled: This type can not be copied";
			return false;
		}

		public override void CopyFrom(CLMemberBase source)
		{
			// Nothing to do
		}

		/// <summary>
		/// Plants are held directly in this element list, so a plant's containing list is the
		/// root's own list.
		/// </summary>
		public override IList ListOf(IMember member)
		{
			if(member is CLPlant)
				return _ElementList;

			return base.ListOf (member);
		}

		public override CLElementBase FindNodeByName(CLElementBase skip, string name)
		{
			throw new NotImplementedException("This method call is invalid in this class.");
		}

		#region Default Machine State Info

		protected static Hashtable _DefaultMachineStateNameList;
		/// <summary>
		/// On first read the table is built from text repository entries for seven machine states,
		/// keyed by EMachineStateIndex. A table assigned through the setter is returned unchanged,
		/// even an empty one. Assigning null makes the next read rebuild it.
		/// </summary>
		public static Hashtable DefaultMachineStateDefinition
		{
			get
			{
				if(_DefaultMachineStateNameList == null)
				{
					if(_DefaultMachineStateNameList == null || _DefaultMachineStateNameList.Count < 5)
					{
						_DefaultMachineStateNameList = new Hashtable();
						_DefaultMachineStateNameList[EMachineStateIndex.STOPPED]   = CLTextRepository.Instance.GetText("DefaultMachineState_Stopped");
						_DefaultMachineStateNameList[EMachineStateIndex.TURNING]   = CLTextRepository.Instance.GetText("DefaultMachineState_Turning");
						_DefaultMachineStateNameList[EMachineStateIndex.RUNUP]     = CLTextRepository.Instance.GetText("DefaultMachineState_RunUp");
						_DefaultMachineStateNameList[EMachineStateIndex.RUNNING]   = CLTextRepository.Instance.GetText("DefaultMachineState_Running");
						_DefaultMachineStateNameList[EMachineStateIndex.COASTDOWN] = CLTextRepository.Instance.GetText("DefaultMachineState_CoastDown");
						_DefaultMachineStateNameList[EMachineStateIndex.OTHERWISE] = CLTextRepository.Instance.GetText("DefaultMachineState_Otherwise");
						_DefaultMachineStateNameList[EMachineStateIndex.PRIMARY]   = CLTextRepository.Instance.GetText("DefaultMachineState_Primary");
					}
				}
				return _DefaultMachineStateNameList;
			}
			set { _DefaultMachineStateNameList = value; }
		}

		#endregion Default Machine State Info

		// temporary needed to remember the current database name for an interims dummy object
		private string currentServerName;
		/// <summary>
		/// Switches NodeName between the global server name and the name last assigned through its
		/// setter.
		/// </summary>
		public bool IsDummy { get; set; }
	}
}
