/*
 * Loads every ".vc6lookup" XML file in the LookupList folder under the setup path into two static
 * tables: base lists keyed by BaseListID and lookup lists keyed by ListID. It then copies matching
 * base items into each list's items. The editor methods load, enumerate and save these files. The
 * query methods and runtime converters only read the tables and never start loading, so they
 * return null until Initialize or LoadAllLookupSets has run. Saving writes one set back by
 * filtering both tables on LookupSetID.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using Microsoft.Win32;
using NorsaVex;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
	public class CLLookupListProvider : CLProviderBase
	{
		/// <summary>
		/// LookupSetDirectory is a const, so it is usable here even though it is declared further
		/// down; loading and saving both use the resulting folder.
		/// </summary>
		private static string									AllUsersLookupPath	= Path.Combine(GlobalSettings.GetSetupPath, LookupSetDirectory);
		/// <summary>
		/// Guards the one-time setup; the load, list and save methods check it before touching the
		/// folder or tables.
		/// </summary>
		private static bool 									IsInitialized 		= false;

		/// <summary>
		/// Shared across all files; maps BaseListID to its XLLookupBase, and the first file that
		/// defines an ID keeps it.
		/// </summary>
		private static Hashtable								_LookupBaseTable	= new Hashtable();
		/// <summary>
		/// Maps ListID to its XLLookupList with the same first-wins rule; FillItemsFromBase links
		/// these lists to the bases.
		/// </summary>
		private static Hashtable								_LookupListTable	= new Hashtable();

		private const string									LookupSetDirectory	= "LookupList";
		private static DirectoryInfo							AllUsersLookupDir;
		/// <summary>
		/// Stored without the dot; both the search pattern and the saved file name add it.
		/// </summary>
		private const string									LookupSetExt 		= "vc6lookup";

		/// <summary>
		/// Only the first element with this name in a file is deserialized; anything before it is
		/// skipped.
		/// </summary>
		private const string									LookupSetElement 	= "LookupSet";
		private const string									LookupBaseElement 	= "LookupBase";
		private const string									LookupListElement	= "LookupList";
		private const string									LookupSetVersionAttr = "LookupListVersion";
		/// <summary>
		/// Compared as an exact string, so a file whose version reads "2" is rejected.
		/// </summary>
		private const string									LookupSetVersion 	= "2.0";

	//=================================
	// This class should not be instantiated since it just contains static methods
	private CLLookupListProvider ()
	{
	}

	//================================================
	// static methods for the editor and documentation

	public static void Initialize ()
	{
		// Later calls return at once and reload nothing; LoadAllLookupSets does the reloading.
		if (IsInitialized)
			return;

		// Set before LoadAllLookupSets runs because that method, and the ones it calls, invoke
		// Initialize while the flag is false; setting it afterwards would recurse without end.
		IsInitialized			= true;
		log 					= log4net.LogManager.GetLogger ("LookupListProvider");
		// If AllUsersLookupDir ends up null, ListLookupSetFiles returns null and the tables stay
		// empty.
		AllUsersLookupDir 		= CreateDirectory(AllUsersLookupPath);
		LoadAllLookupSets();

	}

	public static Hashtable ListLookupSetFiles ()
	{
		if (!IsInitialized)
			Initialize();

		if (AllUsersLookupDir == null)
			return null;

		// The key is the file name without extension and the value is the full path;
		// "Motors.vc6lookup" maps "Motors" to its path.
		Hashtable files = new Hashtable();
		foreach (FileInfo info in AllUsersLookupDir.GetFiles("*." + LookupSetExt))
			files[System.IO.Path.GetFileNameWithoutExtension(info.Name)] = info.FullName;

		return files;
	}

	public static void LoadAllLookupSets ()
	{
		if (!IsInitialized)
			Initialize();

		// Clearing first means a reload drops entries from deleted files and does not report every
		// ID as a duplicate.
		_LookupBaseTable.Clear();
		_LookupListTable.Clear();

		// Files are visited in Hashtable order, which is unspecified, so when two files define the
		// same ID it is not predictable which one wins.
		Hashtable paths = ListLookupSetFiles();
		if (paths != null)
			foreach (string filePath in paths.Values)
				LoadLookupSet(filePath);

		// Runs only after every file is loaded, because a list may name a base list that lives in
		// a different file.
		FillItemsFromBase();

	}

	public static void LoadLookupSet (string path)
	{
		if (!IsInitialized)
			Initialize();

		// Null when the file can't be read, has the wrong version or has no LookupSet element; the
		// check below then skips it.
		XLLookupSet lookupSet = GetLookupSet(path);

		if (lookupSet?.Items != null)
			foreach (object item in lookupSet.Items)
			{
				// An entry with a null ID is logged and dropped.
				if (item is XLLookupBase)
				{
					XLLookupBase lookup = item as XLLookupBase;
					if (lookup.BaseListID != null)
					{
						string id = lookup.BaseListID;
						// The first definition of an ID is kept; later ones are logged, not
						// merged.
						if (_LookupBaseTable[id] != null)
							log.Error(string.Format("Error in LoadLookupSet(). LookupBase {0} in file {1} was loaded from another file.", id, path));
						else
							_LookupBaseTable[id] = lookup;
					}
					else
						log.Error(string.Format("Error in LoadLookupSet(). A LookupBase in file {0} has no name.", path));
				}
				else if (item is XLLookupList)
				{
					XLLookupList list = item as XLLookupList;
					if (list.ListID != null)
					{
						string id = list.ListID;
						if (_LookupListTable[id] != null)
							log.Error(string.Format("Error in LoadLookupSet(). LookupList {0} in file {1} was loaded from another file.", id, path));
						else
							_LookupListTable[id] = list;
					}
					else
						log.Error(string.Format("Error in LoadLookupSet(). A LookupList in file {0} has no name.", path));
				}
			}

	}

	public static XLLookupSet GetLookupSet (string path)
	{
		if (!IsInitialized)
			Initialize();

		XLLookupSet lookupSet = null;

		try
		{
			// read in deserialized object
			using (FileStream streamToRead = OpenFile(path))
			{
				XmlSerializer ser = new XmlSerializer(typeof(XLLookupSet));
				XmlTextReader textReader = new XmlTextReader (streamToRead);
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				textReader.XmlResolver = null;
				XmlReader reader = textReader;
				// Reads forward to the first LookupSet element; if there is none, the loop ends
				// with lookupSet still null and nothing is logged.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == LookupSetElement)
					{
						// Deserialize consumes the whole element from the current position, which
						// is why each branch below breaks out instead of reading on.
						lookupSet = ser.Deserialize(reader) as XLLookupSet;
						if (lookupSet == null)
							break;

						if (lookupSet.LookupSetVersion == LookupSetVersion)
						{
							// The bare file name, "Motors" for Motors.vc6lookup, is passed to
							// every item's Initialize.
							string branch = Path.GetFileNameWithoutExtension(path);

							// A set with no items is still returned, just without initialization.
							if (lookupSet.Items == null)
								break;

							foreach (object item in lookupSet.Items)
							{
								if (item is XLLookupBase)
									(item as XLLookupBase).Initialize(branch);
								else if (item is XLLookupList)
									(item as XLLookupList).Initialize(branch);
							}
							break;
						}
						else
						{
							log.Error(string.Format("Error in GetLookupSet(). LookupSet {0} has Version {1}, expected {2}.", path, lookupSet.LookupSetVersion, LookupSetVersion));
							// A version mismatch is handled like an unreadable file: it is logged
							// and null is returned.
							lookupSet = null;
							break;
						}
					}
				}
				reader.Close();
			}
		}
		catch (Exception e)
		{
			// Any exception from opening, parsing or item initialization ends here, after the
			// using block has closed the stream.
			log.Fatal(string.Format("GetLookupSet(): Couldn't read LookupSet {0}. Exception {1}, inner Exception {2}", path, e.Message, e.InnerException != null ? e.InnerException.Message : "<none>"));
			lookupSet = null;
		}

		return lookupSet;
	}

	protected static void FillItemsFromBase ()
	{
		// A list with no base name or an unknown base is logged and skipped; list items whose
		// ItemID is missing from the base's BaseItemTable keep their own values.
		foreach (XLLookupList list in _LookupListTable.Values)
		{
			if (list.BaseListID == null)
			{
				log.Error(string.Format("Error in LoadAllLookupSets(). LookupList {0} has no BaseList name.", list.ListID));
				continue;
			}

			XLLookupBase baseList = _LookupBaseTable[list.BaseListID] as XLLookupBase;
			if (baseList == null)
			{
				log.Error(string.Format("Error in LoadAllLookupSets(). LookupList {0} could not find BaseList {1}.", list.ListID, list.BaseListID));
				continue;
			}

			foreach (XLLookupItem listItem in list.LookupItems)
			{
				XLBaseItem baseItem = baseList.BaseItemTable[listItem.ItemID] as XLBaseItem;
				if (baseItem != null)
					listItem.CopyFrom(baseItem);
			}
		}
	}

	/// <summary>
	/// Writes every base and list whose set ID equals name into name.vc6lookup, replacing any
	/// existing file. A write failure is logged, and null is returned.
	/// </summary>
	public static string SaveLookupSet (string name)
	{
		if (!IsInitialized)
			Initialize();

		XLLookupSet lookupSet 	= new XLLookupSet();
		lookupSet.LookupSetVersion 	= LookupSetVersion;
		lookupSet.Items 	= new ArrayList();

		// Bases are added before lists, so the file holds all LookupBase elements first, each
		// group in Hashtable order; if nothing matches, a set with only the version is written.
		foreach (XLLookupBase lookup in _LookupBaseTable.Values)
			if (lookup.LookupSetID == name)
				lookupSet.Items.Add(lookup);

		foreach (XLLookupList list in _LookupListTable.Values)
			if (list.LookupSetID == name)
				lookupSet.Items.Add(list);

		string filePath	= Path.Combine(AllUsersLookupPath, name + "." + LookupSetExt);
		try
		{
			FileStream streamToWrite = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
			using (streamToWrite)
			{
				XmlSerializer ser = new XmlSerializer(typeof(XLLookupSet));
				XmlTextWriter writer = new XmlTextWriter(streamToWrite, System.Text.Encoding.UTF8);
				writer.Formatting       = Formatting.Indented;
				ser.Serialize(writer, lookupSet);
				writer.Flush();
				writer.Close();
			}
		}
		catch (Exception e)
		{
			log.Fatal(string.Format("SetupRuleSet {0} couldn't be written. Exception {1}, inner Exception {2}", filePath, e.Message, (e.InnerException != null ? e.InnerException.Message : "<none>")));
			filePath = null;
		}

		return filePath;
	}

	/// <summary>
	/// Like the other query methods, this does not call Initialize; an unknown ID gives null.
	/// </summary>
	public static XLLookupBase GetBaseList (string listID)
	{
		return _LookupBaseTable[listID] as XLLookupBase;
	}

	public static XLLookupList GetLookupList (string listID)
	{
		// A Hashtable indexer throws on a null key, hence this early return.
		if (listID == null)
			return null;

		return _LookupListTable[listID] as XLLookupList;
	}

	public static XLLookupBase GetLookupListBaseList (string listID)
	{
		XLLookupList list = GetLookupList(listID);
		if (list != null)
			return GetBaseList(list.BaseListID);
		return null;
	}

	/// <summary>
	/// Resolves the list and then asks that list's base, so the item comes from the base even when
	/// the list itself lacks it.
	/// </summary>
	public static XLBaseItem GetBaseItem (string list, string item)
	{
		XLLookupBase baseList = GetLookupListBaseList(list);
		if (baseList == null)
			return null;

		return baseList.GetBaseItem(item);
	}

	public static XLLookupItem GetItem (string list, string item)
	{
		XLLookupList lookupList = GetLookupList(list);

		if (lookupList != null)
			return lookupList.GetItem(item);

		return null;
	}

	public static XLLookupItem GetItem (string list, string item, string prop)
	{
		XLLookupList lookupList = GetLookupList(list);

		if (lookupList != null)
			return lookupList.GetItem(item, prop);

		return null;
	}

	public static string GetItem (string list, string item, string prop, string entry)
	{
		XLLookupList lookupList = GetLookupList(list);

		if (lookupList != null)
			return lookupList.GetItem(item, prop, entry);

		return null;
	}

	/// <summary>
	/// Returns true as soon as a matching list item exists, even if the requested property gives
	/// null; ReturnedPropertyString is null on every false result.
	/// </summary>
	public static bool FindItemProperty (string LookupListName, string PropertyContents, string PropertyToSearch, 
		string PropertyToReturn, ref string ReturnedPropertyString)
	{
		ReturnedPropertyString = null;

		XLLookupList list = GetLookupList(LookupListName);
		if (list == null)
			return false;

		XLLookupItem listItem = list.GetItem(PropertyContents, PropertyToSearch);
		if (listItem == null)
			return false;

		ReturnedPropertyString = listItem.GetItem(PropertyToReturn);

		return true;
	}

	/// <summary>
	/// The base value is read before the list is checked, so ReturnedPropertyString can be non-null
	/// while the method returns false, when the base has the item but the list does not.
	/// </summary>
	public static bool FindBaseProperty (string LookupListName, string PropertyContents, string PropertyToSearch, 
		string PropertyToReturn, ref string ReturnedPropertyString)
	{
		ReturnedPropertyString = null;

		XLLookupList list = GetLookupList(LookupListName);
		if (list == null)
			return false;

		XLLookupBase baseList = GetBaseList(list.BaseListID);
		if (baseList == null)
			return false;

		ReturnedPropertyString = baseList.GetBaseItem(PropertyContents, PropertyToSearch, PropertyToReturn);

		if (list.GetItem(PropertyContents, PropertyToSearch) == null)
			return false;

		return true;
	}

	/// <summary>
	/// Keys come out in Hashtable order; an empty table yields DefaultStringArray instead of a new
	/// empty array.
	/// </summary>
	public static string[] ListLookupLists ()
	{
		if (_LookupListTable.Count > 0)
		{
			string[] strings = new string[_LookupListTable.Count];
			_LookupListTable.Keys.CopyTo(strings, 0);
			return strings;
		}
		return DefaultStringArray;
	}

	//================================================
	// static methods for the runtime libraries

	public static string GetDatabaseValue (string name, string entry)
	{
		// The runtime converters index the table directly without calling Initialize, and an
		// unknown list name gives null.
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		// GetUIValueFromDB makes the same call with the two property names swapped.
		return list.GetItem (entry, "UserInterface", "DatabaseValue");
	}

	public static string GetCMMValue (string name, string entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		return list.GetItem (entry, "UserInterface", "ItemID");
	}

	public static string GetLogicalValue (string name, string entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		return list.GetItem (entry, "UserInterface", "LogicalValue");
	}

	public static string GetOPCValue (string name, string entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		return list.GetItem (entry, "UserInterface", "OPCValue");
	}

	public static string GetUIValueFromOPC (string name, string entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		return list.GetItem (entry, "OPCValue", "UserInterface");
	}

	public static string GetUIValueFromDB (string name, string entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		return list.GetItem (entry, "DatabaseValue", "UserInterface");
	}

	public static string GetUIValueFromLogicalValue (string name, bool entry)
	{
		XLLookupList list = _LookupListTable[name] as XLLookupList;
		if (list == null) 
			return null;

		// bool.ToString() yields "True" or "False", and that text is what is passed for matching
		// against LogicalValue.
		return list.GetItem (entry.ToString(), "LogicalValue", "UserInterface");
	}

	} // class CLLookupListProvider
} // namespace NorsaVex.Compass.Setup.DataModel.LookupLists
