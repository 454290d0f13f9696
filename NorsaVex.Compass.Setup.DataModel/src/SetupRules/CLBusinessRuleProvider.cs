/*
 * Uses reflection to find rule classes in the executing assembly. It keeps one prototype instance
 * of each, keyed by its ID, and hands out a fresh instance of the prototype's type on every
 * request. Initialize loads the table once, and the other methods call it on demand.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Reflection;
using log4net;
using NorsaVex;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class CLBusinessRuleProvider : CLProviderBase
	{
		private static bool 		IsInitialized = false;
		private static Hashtable 	_BusinessRuleTable;
		
		//=================================
		// This class should not be instantiated since it just contains static methods
		private CLBusinessRuleProvider ()
		{
			Initialize();
		}

		public static void Initialize()
		{
			if (IsInitialized)
				return;

			// Set before loading, because LoadAllBusinessRules calls Initialize while the flag is
			// false.
			IsInitialized 	= true;
			log 			= LogManager.GetLogger ("BusinessRules");
			_BusinessRuleTable = new Hashtable();
			LoadAllBusinessRules ();
		}

		public static void LoadAllBusinessRules()
		{
			if (!IsInitialized)
				Initialize();

			_BusinessRuleTable.Clear();
			// Passing false leaves out resource modules.
			Module[] modules = Assembly.GetExecutingAssembly().GetModules(false);

			foreach (Module m in modules)
			{
				Type[] mytypes = m.GetTypes();
				foreach (Type t in mytypes)
				{
					// Matches the interface by its simple name; XLBusinessRule implements
					// IBusinessRule, so base classes such as XLBusinessRule and
					// XLCopyVectorParameterBase are registered too, under their own IDs.
					if (t.GetInterface("IBusinessRule") != null)
					{
						XLBusinessRule instance = Activator.CreateInstance(t) as XLBusinessRule;
						// Hashtable.Add throws on a repeated key, so every rule type needs a
						// distinct ID set in its constructor.
						_BusinessRuleTable.Add(instance.ID, instance);
					}
				}
			}
		}

		public static ArrayList ListBusinessRules()
		{
			if (!IsInitialized)
				Initialize();

			ArrayList ruleslist = new ArrayList();

			foreach (XLBusinessRule instance in _BusinessRuleTable.Values)
				ruleslist.Add(instance);

			return ruleslist;
		}

		public static XLBusinessRule GetBusinessRule(string ruleID)
		{
			if (!IsInitialized)
				Initialize();

			XLBusinessRule choice = _BusinessRuleTable[ruleID] as XLBusinessRule;
			if (choice == null)
			{
				Exception e = new Exception(String.Format("Business Rule \"{0}\" not found", ruleID));
				ErrorHandler.GetInstance().Error(String.Format("Business Rule \"{0}\" not found", ruleID), e);
				throw e;
			}

			// A new instance on each call, so rules used for different owners never share _Owner,
			// _IsActive or parameter tables.
			return Activator.CreateInstance(choice.GetType()) as XLBusinessRule;
		}
	}
}
