/*
 * Acts as the root of a setup tree. It indexes registered elements in three hashtables, by unique
 * name, by unique id and by local key. A newly registered element whose name or id collides is
 * renamed or renumbered. Later name or id changes re-index the element through its change events.
 * It also validates database names and walks its child lists to reject duplicate equipment ids, IP
 * addresses and OPC server names. Each element must go through RegisterElement before its changes
 * are tracked, and UnregisterElement looks entries up by the element's current name, id and key.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for Plant.
	/// </summary>
	[CLXmlNodeName("Plant")]
	public class CLPlant: CLElementBase
	{
		private CLPlant()
		{
			Initialize(null, false);
		}

		private CLPlant(string name)
		{
			Initialize(name, false);
		}

		public CLPlant(string name, bool VC6000OnlyFlag)
		{
			Initialize(name, VC6000OnlyFlag);
		}
		public CLPlant(bool VC6000OnlyFlag)
		{
			Initialize(null, VC6000OnlyFlag);
		}

		// Used for database name validation
		private static Regex patternRegex = new Regex (
			"^[a-z][a-z0-9_]{0,9}$", RegexOptions.Compiled);

		public event PlantSavedEventHandler  PlantSaved;


		/// <summary>
		/// Node and top ids both start at 1. The database name starts as "_", which
		/// CheckDatabaseName itself rejects because the first character must be a lowercase letter.
		/// Encoding.GetEncoding(0) yields the system default code page, whose number is kept.
		/// </summary>
		private void Initialize (string name, bool VC6000OnlyFlag)
		{
			this.NodeName = name;
			_VC6000Only = VC6000OnlyFlag;
			
			this._NodeId = 1;
			this._TopNodeId = 1;

			_DatabaseName = "_";

			// get codepage
			Encoding encoding = Encoding.GetEncoding(0);
			_Codepage = encoding.CodePage;
		}

		bool _VC6000Only;
		protected int _Codepage;
		protected string _DatabaseName;
		/// <summary>
		/// Highest id seen or handed out so far; CorrectNodeId counts upward from it to mint fresh
		/// ids.
		/// </summary>
		int _TopNodeId = 1;

		/// <summary>
		/// Maps NodeName to element and NodeId to element; entries stay under the old value until a
		/// change event re-indexes them.
		/// </summary>
		Hashtable _NodeIdCache = new Hashtable();
		Hashtable _NodeNameCache = new Hashtable();
		// "Local key" is a plant's key generated locally,
		// the "Absolute key" is a key generated for a whole setup on server.
		Hashtable _NodeKeyCache = new Hashtable();

		private Guid _SetupGuid = Guid.Empty;

		private int _SetupVersion = 0;

		private bool _LocallyDB = true;

		public override string GetXmlName()
		{
			return "Plant";
		}

		public override bool HasUniqueId()
		{
			return true;
		}

		public override bool HasUniqueName()
		{
			return true;
		}

		public int Codepage
		{
			get { return _Codepage; }
		}

		public bool VC6000Only
		{
			get { return _VC6000Only; }
		}

		/// <summary>
		/// Validates string for DB name
		/// </summary>
		public static EParameterErrors CheckDatabaseName(string name)
		{
			// Checks run in order, so the first failure wins: missing name, surrounding
			// whitespace, "__", length over 10, then the pattern. "plant_01" is OK, "Plant" fails
			// the pattern, and an 11-letter name gets InvalidDbNameLen rather than InvalidDbName.
			if ((name != null) && (name.Length > 0))
			{
				if (name.Trim().Length != name.Length)
				{
					return EParameterErrors.InvalidDbName;
				}
				if (name.Contains("__"))
				{
					return EParameterErrors.InvalidDbName;
				}
				if (name.Length > 10)
				{
					return EParameterErrors.InvalidDbNameLen;
				}
				if (!patternRegex.IsMatch(name))
				{
					return EParameterErrors.InvalidDbName;
				}
				return EParameterErrors.OK;
			}
			return EParameterErrors.DbNameRequired;
		}

		public string DatabaseName
		{
			get { return _DatabaseName; }

			set
			{
				// Invalid or unchanged values are dropped silently, with no error; only a valid
				// new name is stored and followed by UpdateAllNodeKey.
				if ((CheckDatabaseName(value) == EParameterErrors.OK) && (_DatabaseName != value))
				{
					_DatabaseName = value;

					UpdateAllNodeKey();
				}
			}
		}

		/// <summary>
		/// For each index the element opts into, this throws if the same object is already indexed.
		/// A colliding name or id is corrected on the element itself before it is added. Local keys
		/// are added as-is, so a key already held by another element makes Hashtable.Add throw.
		/// </summary>
		public void RegisterElement(CLElementBase elem)
		{
			if (elem.HasUniqueName())
			{
				if (_NodeNameCache.ContainsValue(elem))
				{
					throw new Exception(String.Format("RegisterElement(): Element '{0}' already in NodeNameCache", elem.FullName));
				}
				
				string names = elem.NodeName;
				if(CorrectNodeName(elem, ref names))
				{
					// The change handler is subscribed only afterwards, so this assignment cannot
					// re-enter Element_OnNodeNameChanged.
					elem.NodeName = names;
				}
				_NodeNameCache.Add(elem.NodeName, elem);

				elem.NodeNameChanged += new EventHandler(Element_OnNodeNameChanged);
			}

			if (elem.HasUniqueId())
			{
				if (_NodeIdCache.ContainsValue(elem))
				{
					throw new Exception(String.Format("RegisterElement(): Element '{0} already in NodeIdCache", elem.FullName));
				}
				
				int id = elem.NodeId;
				if(CorrectNodeId(elem, ref id))
				{
					elem.NodeId = id;
				}
				_NodeIdCache.Add(elem.NodeId, elem);

				elem.NodeIdChanged += new EventHandler(Element_OnNodeIdChanged);
			}

			if (elem.HasNodeKey())
			{
				if (_NodeKeyCache.ContainsValue(elem))
				{
					throw new Exception(String.Format("RegisterElement(): Element '{0}' already in NodeKeyCache", elem.FullName));
				}
				_NodeKeyCache.Add(elem.LocalKey, elem);
			}
		}

		/// <summary>
		/// Lookups use the element's current name, id and key and only check that some entry exists
		/// there. Removing with a new delegate works because delegates compare equal by target and
		/// method.
		/// </summary>
		public void UnregisterElement(CLElementBase elem)
		{
			if (elem.HasUniqueName())
			{		
				if (_NodeNameCache[elem.NodeName] == null)
				{
					throw new Exception(String.Format("UnregisterElement(): Element '{0}' not in NodeNameCache", elem.FullName));
				}
			
				elem.NodeNameChanged -= new EventHandler(Element_OnNodeNameChanged);

				_NodeNameCache.Remove(elem.NodeName);
			}

			if (elem.HasUniqueId())
			{
				if (_NodeIdCache[elem.NodeId] == null)
				{
					throw new Exception(String.Format("UnregisterElement(): Element '{0}' not in NodeIdCache", elem.FullName));
				}

				elem.NodeIdChanged -= new EventHandler(Element_OnNodeIdChanged);
				
				_NodeIdCache.Remove(elem.NodeId);
			}

			if (elem.HasNodeKey())
			{
				if (_NodeKeyCache[elem.LocalKey] == null)
				{
					throw new Exception(String.Format("UnregisterElement(): Element '{0}' not in NodeKeyCache", elem.FullName));
				}
				_NodeKeyCache.Remove(elem.LocalKey);
			}
		}

		/// <summary>
		/// The old id is no longer known, so the entry is found by scanning for the sender.
		/// Unsubscribing first keeps the corrective NodeId assignment from re-entering this
		/// handler.
		/// </summary>
		void Element_OnNodeIdChanged(object sender, EventArgs e)
		{
			CLElementBase se = sender as CLElementBase;
			if((se == null) || (!se.HasUniqueId())) return;
			
			se.NodeIdChanged -= new EventHandler(Element_OnNodeIdChanged);

			foreach(DictionaryEntry de in _NodeIdCache)
			{
				if(de.Value == sender)
				{
					_NodeIdCache.Remove(de.Key);
					// Breaking right after Remove avoids continuing to enumerate a modified
					// Hashtable, which would throw.
					break;
				}
			}

			int id = se.NodeId;
			if(CorrectNodeId(se, ref id))
			{
				se.NodeId = id;
			}
			_NodeIdCache.Add(se.NodeId, se);

			se.NodeIdChanged += new EventHandler(Element_OnNodeIdChanged);
		}

		/// <summary>
		/// Mirrors the id handler for names; only the scan runs under the SyncRoot lock.
		/// </summary>
		void Element_OnNodeNameChanged(object sender, EventArgs e)
		{
			CLElementBase se = sender as CLElementBase;
			if((se == null) || (!se.HasUniqueName())) return;
			se.NodeNameChanged -= new EventHandler(Element_OnNodeNameChanged);

			lock(_NodeNameCache.SyncRoot)
			{
				foreach(DictionaryEntry de in _NodeNameCache)
				{
					if(de.Value == sender)
					{
						_NodeNameCache.Remove(de.Key);
						break;
					}
				}
			}

			string name = se.NodeName;
			if(CorrectNodeName(se, ref name))
			{
				se.NodeName = name;
			}
			_NodeNameCache.Add(se.NodeName, se);

			se.NodeNameChanged += new EventHandler(Element_OnNodeNameChanged);
		}

		public int ElementsInCache
		{
			// Counts only key-cache entries.
			get { return (_NodeKeyCache== null)?0:_NodeKeyCache.Count; }
		}

		public void RemoveOldKeys(string oldDbName)
		{
			// Keys are collected first, because removing from the Hashtable while enumerating Keys
			// would throw InvalidOperationException.
			ArrayList keysToRemove = new ArrayList();
			foreach (string key in _NodeKeyCache.Keys)
			{
				string db = new NorsaVex.Compass.CommonDataModel.NodeKey(key).Database;
				if (db == oldDbName)
				{
					keysToRemove.Add(key);
				}
			}
			foreach (string key in keysToRemove)
			{
				_NodeKeyCache.Remove(key);
			}
			keysToRemove.Clear();
		}

		/// <summary>
		/// Makes id unique
		/// </summary>
		/// <param name="id"> id to check</param>
		/// <returns>True if id was changed</returns>
		private bool CorrectNodeId(CLElementBase elem, ref int id)
		{
			bool changed = false;

			if(id <= 0)
			{
				id = 1;
				changed = true;
			}
			
			CLElementBase ex = _NodeIdCache[id] as CLElementBase;
			if((ex == null) || 
				(ex == elem))
			{
				if(id > _TopNodeId) _TopNodeId = id;
				return changed;
			}

			id = ++_TopNodeId;
			while(_NodeIdCache[id] != null)
			{
				id = ++_TopNodeId;
			}

			return true;
		}

        /// <summary>
        /// An empty name first becomes "1". Taken names are incremented until free, so "Pump" →
        /// "Pump 1" → "Pump 2". A name held by skip counts as the element's own and returns false.
        /// </summary>
        public bool CorrectNodeName(CLElementBase skip, ref string name)
		{
			bool result = false;
			
			if(string.IsNullOrEmpty(name))
			{
				name = IncrementName(name, 25);
				result = true;
			}

			while(true)
			{
				if(_NodeNameCache[name] == null)
				{
					break;
				}

				if((_NodeNameCache[name] as CLElementBase) == skip)
				{
					return false;
				}

				name = IncrementName(name, 25);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Add number with space separator to the stringName;
		/// </summary>
		/// <param name="name">The NodeName string to increment</param>
		/// <param name="length">The resulting string length limit</param>
		private string IncrementName(string name, int length)
		{
			// find number of the name
			string number = string.Empty;
			int naturalNumber = 0;
			if (name == null)
				name = string.Empty;
			else
			{
				// The regex splits off a trailing space and digits: "Pump 3" gives "Pump" and 3,
				// so the result is "Pump 4". "Pump" does not match and becomes "Pump 1".
				// Convert.ToInt32 throws OverflowException for digit runs above int.MaxValue.
				Match match = _NameRegex.Match(name);
				if (match.Success && match.Groups.Count >= 3)
				{
					name = match.Groups[1].ToString();
					naturalNumber = Convert.ToInt32(match.Groups[2].ToString());
				}
			}	
		
			naturalNumber++;
			number = String.Format("{0:D}", naturalNumber);

			// The result is capped at length characters, counting the separating space. Example
			// with length 25 and number "1": a 30-character name is cut to 23 characters plus "
			// 1", giving 25.
			if ((name.Length + number.Length) + 1 > length)
			{
				name = name.Substring(0, (length - number.Length - 1)) + " ";
			}
			else if (name.Length > 0)
			{
				name += " ";
			}

			return name + number;
		}

        private static Regex _NameRegex = new Regex("^(.*?) ([0-9]+)$", RegexOptions.Compiled);

		/// <summary>
		/// Searches all the Plant for node with specified NodeName
		/// </summary>
		/// <param name="skip">Skip this nodes</param>
		/// <param name="name">The NodeName to search node with</param>
		public override CLElementBase FindNodeByName( CLElementBase skip, string name)
		{ 
			// Null or empty names find nothing. Otherwise the plant itself is checked before its
			// child list.
			if((name == null) || (name == string.Empty)) return null;

			// search self
			CLElementBase ce = base.FindNodeByName(skip, name);
			
			// search child elements
			if(ce == null)
			{
				ce = _ElementList.FindNodeByName(skip, name);
			}

			return ce;
		}

		/// <summary>
		/// An empty id never clashes. The search covers VC6000 units under OPC servers and their
		/// SMM channels, and Vim elements under resource groups. that is excluded so an element
		/// does not clash with itself, and the first duplicate found is reported.
		/// </summary>
		public EParameterErrors CheckEquipmentId(CLElementBase that, string id)
		{
			if((id == null) || (id.Length == 0))
			{
				return EParameterErrors.OK;
			}

			foreach(CLElementBase ce in ElementList)
			{
				if(ce is CLOPCServer)
				{
					foreach(CLElementBase vce in ce.ElementList)
					{
						if(vce is CLVC6000)
						{
							if((vce != that) && 
								((vce as CLVC6000).EquipmentId == id))
							{
								// Duplicate found
								return EParameterErrors.DupEqipmentId; 
							}

							// search for same id among channels
							foreach(CLElementBase cvce in vce.ElementList)
							{
								if((cvce is CLSMM) &&
									(cvce != that) && 
									((cvce as CLSMM).EquipmentId == id))
								{
									// Duplicate found
									return EParameterErrors.DupEqipmentId; 
								}
							}
						}
					}
				}
				else if(ce is CLResourceGroup)
				{
					// search for same id among vim
					foreach(CLElementBase vim in ce.ElementList)
					{
						if((vim is CLVim) &&
							(vim != that) && 
							((vim as CLVim).EquipmentId == id))
						{
							// Duplicate found
							return EParameterErrors.DupEqipmentId; 
						}
					}
				}
			}

			return EParameterErrors.OK;
		}

		/// <summary>
		/// Same walk as CheckEquipmentId, but only VC6000 units and Vim elements are compared; SMM
		/// channels are not.
		/// </summary>
		public EParameterErrors CheckIPAddress(CLElementBase that, string address)
		{
			if((address == null) || (address.Length == 0))
			{
				return EParameterErrors.OK;
			}

			foreach(CLElementBase ce in ElementList)
			{
				if(ce is CLOPCServer)
				{
					foreach(CLElementBase vce in ce.ElementList)
					{
						if((vce is CLVC6000) &&
							(vce != that) && 
							((vce as CLVC6000).IPAddress == address))
						{
							// Duplicate found
							return EParameterErrors.DupIPAddress; 
						}
					}
				}
				else if(ce is CLResourceGroup)
				{
					// search for same id among vim
					foreach(CLElementBase vim in ce.ElementList)
					{
						if((vim is CLVim) &&
							(vim != that) && 
							((vim as CLVim).IPAddress == address))
						{
							// Duplicate found
							return EParameterErrors.DupIPAddress; 
						}
					}
				}
			}

			return EParameterErrors.OK;
		}

		/// <summary>
		/// Keys already starting with "//" are returned unchanged. Otherwise the first two segments
		/// are blanked when there are at least three, else just the first. "a/b/c/d" becomes
		/// "//c/d", "a/b" becomes "/b" and "abc" becomes "". Split always yields at least one part,
		/// so the second branch always runs for shorter keys.
		/// </summary>
		public override string FormatLocalKey(string key)
		{
			if(string.IsNullOrEmpty(key)) return null;
			if(!key.StartsWith("//"))
			{
				string[] parts = key.Split("/".ToCharArray());
				if(parts.Length >= 3)
				{
					parts[0] = string.Empty;
					parts[1] = string.Empty;
					key = string.Join("/", parts);
				}
				else if(parts.Length > 0)
				{
					parts[0] = string.Empty;
			
					key = string.Join("/", parts);
				}
			}

			return key;
		}

		public virtual CLElementBase FindNodeByLocalKey(string key)
		{
			if(string.IsNullOrEmpty(key)) return null;
			
			// The Hashtable indexer returns null for a missing key, so an unknown key yields null
			// instead of throwing.
			return _NodeKeyCache[key] as CLElementBase;
		}

		public override CLElementBase FindNodeById(int id)
		{
			return _NodeIdCache[id] as CLElementBase;
		}

		public EParameterErrors CheckOpcServerName(CLElementBase that, string opcServer)
		{
			if((opcServer == null) || (opcServer.Length == 0))
			{
				return EParameterErrors.OK;
			}

			foreach(CLElementBase ce in ElementList)
			{
				if((ce is CLOPCServer) &&
					(ce != that) && 
					((ce as CLOPCServer).OPCServer == opcServer))
				{
					// Duplicate found
					return EParameterErrors.DupOpcServerName; 
				}
			}

			return EParameterErrors.OK;
		}

		public Guid SetupGuid
		{
			get{return _SetupGuid;}
			set{ _SetupGuid = value;}
		}

		public int SetupVersion
		{
			get{return _SetupVersion;}
			set{ _SetupVersion = value;}
		}

		public bool LocallyDB
		{
			get{ return _LocallyDB; }
			set{ _LocallyDB = value; }
		}
		
		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		public void OnPlantSaved(bool toServer)
		{
			if (PlantSaved != null)
				PlantSaved(this, toServer);
		}

		public CLMachine DefaultMachine {get;set;}

		#region Overloaded virtual methods

		/// <summary>
		/// The plant is the top of the tree: it is its own Plant and Root and has no Module.
		/// </summary>
		public override CLPlant Plant { get { return this; } }
		
		public override CLModule Module { get { return null; } }

		public override CLElementBase Root	{	get { return this; } }

		/// <summary>
		/// maxError ends as the lowest value and minError as the highest. Any negative result wins
		/// as the most negative one; otherwise the largest is returned. Example: base -3 and list 2
		/// give -3; base 0 and list 2 give 2.
		/// </summary>
		public override EParameterErrors ErrorCode
		{
			get
			{
				EParameterErrors maxError = EParameterErrors.OK;
				EParameterErrors minError = EParameterErrors.OK;
				EParameterErrors error;

				error = base.ErrorCode;
				if(maxError > error)maxError = error;
				if(minError < error)minError = error;

				error = _ElementList.ErrorCode;
				if(maxError > error)maxError = error;
				if(minError < error)minError = error;

				if(maxError < 0) return maxError;
				return minError;
			}
		}

		public override void Clear()
		{
			// Children are cleared before the plant's own state.
			_ElementList.Clear();

			base.Clear();
		}

		public override void SaveToXml(CLXmlElement element)
		{
			CLXmlElement e = element.AppendChild("Plant");

			base.SaveToXml(e);

			e.AppendAttribute("Database", _DatabaseName);
			// bool.ToString() writes "True" or "False".
			e.AppendAttribute("VC6000Only", _VC6000Only.ToString());
		}

		public override bool CanCopy(CLMemberBase source, out string reason)
		{
			// Plants never accept pasted settings.
			reason = "Paste Settings disabled: This type can not be copied";

			return false;
		}

		public override void CopyFrom(CLMemberBase source)
		{
        }

		public override IList ListOf(IMember member)
		{
			// These four kinds of member live directly in the plant's own element list; everything
			// else is resolved by the base class.
			if((member is CLOPCServer) ||
				(member is CLCMM) ||
				(member is CLMachine) ||
				(member is CLMachineGroup))
			{
				return _ElementList;
			}
			else
			{
				return base.ListOf (member);
			}
		}

		public override void Insert(int index, IMember member)
		{
			if(member is CLOPCServer)
			{
				CLOPCServer ce = member as CLOPCServer;
				// A negative code is treated as a clash, and the inserted server's name is blanked
				// before insertion instead of being rejected.
				if((this.Plant.CheckOpcServerName(this, ce.OPCServer) < 0)) 
					ce.OPCServer = string.Empty;
			}

			base.Insert (index, member);
		}

		#endregion
	}
}
