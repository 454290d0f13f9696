/*
 * Loads measurement details for registered node keys and stores each one as a
 * MeasurementPhysicalsEx in DataCache under its key. Callers register keys with a database and a
 * reference count. Push requests keys whose details are not yet cached, ForceUpdate and UpdateSync
 * request a single key regardless, and HandleResult writes the replies. On a safety system the
 * details come from a local SetupNodeDetailsSource straight into the cache. Otherwise the valid
 * databases are rebuilt from the cached plant list before each request, and pendingKeys prevents
 * asking twice.
 */
using System;
using System.Collections;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.ServerCommunication.Requests;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.LogViewServer;
using log4net;

namespace NorsaVex.Compass.DataModel
{
	public class PhysicalsPusher
	{

		private static readonly ILog log = LogManager.GetLogger(typeof(PhysicalsPusher));

		private class KeyContainer
		{
			public string key;
			public string database;
			public int	  referenceCount = 1;
		
			public KeyContainer(string key, string database)
			{
				this.key = key;
				this.database = database;
			}
		}

		/// <summary>
		/// Sorted by key, so the request arrays list keys in key order.
		/// </summary>
		private SortedList	keyList = new SortedList();
		/// <summary>
		/// Keys in an outstanding server request; HandleResult removes them whether the request
		/// succeeds or fails.
		/// </summary>
		private ArrayList pendingKeys = new ArrayList();

		private ArrayList plantList;
		private ArrayList databaseList;

		/// <summary>
		/// Requests the key even if it is already cached or pending, and does not add it to
		/// pendingKeys.
		/// </summary>
		public void ForceUpdate(string queryKey)
		{
			if (CompassData.SafetySystem)
			{
				SetupNodeDetailsSource setupSource = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
				if (setupSource != null)
				{
					string ss_queryKey = queryKey;
					NodeDetailsEx2 ss_setupDetails = setupSource.Details;
					// Safety-system details are tagged with the setup application id; server
					// details in HandleResult get the default one.
					DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), ss_queryKey), new MeasurementPhysicalsEx(ss_setupDetails, ss_queryKey, GlobalSettings.SetupApplicationId));	
				}
			}
			else
			{
				UpdateValidDatabaseList();
			
				GetNodeDetailsEx getNodeDetailsEx = new GetNodeDetailsEx(new string[]{queryKey}) {RequestService = DataModelSubsystem.WebRequestService};
				getNodeDetailsEx.FinishedEvent += new Request.DelegateForRequest(HandleResult);
				getNodeDetailsEx.BeginAsync();
			}
		}

		/// <summary>
		/// Works like ForceUpdate, but the request blocks, so the cache is filled by the time this
		/// returns when the request succeeds.
		/// </summary>
		public void UpdateSync(string queryKey)
		{
			if (CompassData.SafetySystem)
			{
				SetupNodeDetailsSource setupSource = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
				if (setupSource != null)
				{
					string ss_queryKey = queryKey;
					NodeDetailsEx2 ss_setupDetails = setupSource.Details;
					DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), ss_queryKey), new MeasurementPhysicalsEx(ss_setupDetails, ss_queryKey, GlobalSettings.SetupApplicationId));	
				}
			}
			else
			{
				UpdateValidDatabaseList();
				
				GetNodeDetailsEx getNodeDetailsEx = new GetNodeDetailsEx(new string[]{queryKey}) {RequestService = DataModelSubsystem.WebRequestService};
				getNodeDetailsEx.FinishedEvent += new Request.DelegateForRequest(HandleResult);
				getNodeDetailsEx.BeginSync();
			}
		}

		public void Push(string database)
		{
			// Must run first, because getQueryKeys checks the database against databaseList, which
			// this call fills.
			UpdateValidDatabaseList();
			
			// Takes every registered key of that database, cached or not, without consulting
			// pendingKeys.
			string[] newQueryKeysOnly = getQueryKeys(database);

			if (newQueryKeysOnly.Length > 0)
			{
				if (CompassData.SafetySystem)
				{
					foreach (string queryKey in newQueryKeysOnly)
					{
						SetupNodeDetailsSource setupSource = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
						if (setupSource != null)
						{
							string ss_queryKey = queryKey;
							NodeDetailsEx2 ss_setupDetails = setupSource.Details;
							DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), ss_queryKey), new MeasurementPhysicalsEx(ss_setupDetails, ss_queryKey, GlobalSettings.SetupApplicationId));	
						}
					}
				}
				else
				{
					GetNodeDetailsEx getNodeDetailsEx = new GetNodeDetailsEx(newQueryKeysOnly) {RequestService = DataModelSubsystem.WebRequestService};
					getNodeDetailsEx.FinishedEvent += new Request.DelegateForRequest(HandleResult);
					getNodeDetailsEx.BeginAsync();
				}
			}
		}

		public void Push()
		{
			UpdateValidDatabaseList();

			ArrayList newQueryKeysOnly = getNewQueryKeysOnly();

			// Example: keys A, B and C are registered, B is cached and A is pending. This gives
			// [A, C] before the loop and [C] after it; C then becomes pending and is the only key
			// requested.
			foreach (string key in pendingKeys)
			{
				// Remove all pending keys from newQueryKeysOnly in order not to request duplicates.
				if (newQueryKeysOnly.Contains(key))
					newQueryKeysOnly.Remove(key);
			}

			foreach (string key in newQueryKeysOnly)
				pendingKeys.Add(key);

			if (newQueryKeysOnly.Count > 0)
			{

				if (CompassData.SafetySystem)
				{
					ArrayList tmpKeys = new ArrayList();

					foreach (string queryKey in newQueryKeysOnly)
					{
						SetupNodeDetailsSource setupSource = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
						if (setupSource != null)
						{
							// Keys served locally leave pendingKeys at once and are dropped from
							// the server request.
							pendingKeys.Remove(queryKey);
							tmpKeys.Add(queryKey);
							DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), queryKey), new MeasurementPhysicalsEx((NodeDetailsEx2)setupSource.Details, queryKey, GlobalSettings.SetupApplicationId));	
						}
					}
					
					foreach (string key in tmpKeys)
						newQueryKeysOnly.Remove(key);
				}
	
				if (newQueryKeysOnly.Count > 0)
				{
					GetNodeDetailsEx getNodeDetailsEx = new GetNodeDetailsEx((string[])newQueryKeysOnly.ToArray(typeof(string))) {RequestService = DataModelSubsystem.WebRequestService};
					getNodeDetailsEx.FinishedEvent += new Request.DelegateForRequest(HandleResult);
					getNodeDetailsEx.BeginAsync();
				}
			}
		}

		/// <summary>
		/// A repeated key only raises its count, and the database given at the first registration
		/// is kept.
		/// </summary>
		public void RegisterUpdate(string key, string database)
		{
			if (keyList.ContainsKey(key))
			{
				KeyContainer cont = keyList[key] as KeyContainer;
				cont.referenceCount++;
			}
			else
				keyList[key] = new KeyContainer(key, database);
		}

		public void UnregisterUpdate(string key, bool force)
		{
			KeyContainer cont = keyList[key] as KeyContainer;
			if (cont != null)
			{
				// With force set, the key is dropped at once, however many registrations it has.
				if (force)
					cont.referenceCount = 0;
				else
					cont.referenceCount--;

				if (cont.referenceCount == 0)
					keyList.Remove(key);
			}
		}

		public void UnregisterUpdate(string key)
		{
			KeyContainer cont = keyList[key] as KeyContainer;
			if (cont != null)
			{
				cont.referenceCount--;
				if (cont.referenceCount == 0)
					keyList.Remove(key);
			}
		}

		private void HandleResult(Request request)
		{
			GetNodeDetailsEx getNodeDetailsEx = request as GetNodeDetailsEx;

			// The requested keys are released from pendingKeys, so a later Push() asks for them
			// again.
			if (getNodeDetailsEx.FinishedResult != Request.FinishedResults.OK)
			{
				log.Warn("No nodedetails recieved");
				foreach (string key in getNodeDetailsEx.Keys)
					pendingKeys.Remove(key);
				return;
			}
			
			NodeDetailsEx2[] results = getNodeDetailsEx.GetResults();
			// Results are matched to keys by position, so on a length mismatch the whole reply is
			// discarded and its keys can be requested again.
			if (results.Length != getNodeDetailsEx.Keys.Length)
			{
				log.Warn("Details Server returned has different length to requested list");
				foreach (string key in getNodeDetailsEx.Keys)
					pendingKeys.Remove(key);
				return;
			}

			log.Info("Got " + results.Length + " details");
			int index = 0;
			foreach (NodeDetailsEx2 logResult in results)
			{
				pendingKeys.Remove(getNodeDetailsEx.Keys[index]);
				DataCache.Insert(new CacheKey(typeof(MeasurementPhysicalsEx), getNodeDetailsEx.Keys[index]), new MeasurementPhysicalsEx(logResult, getNodeDetailsEx.Keys[index], GlobalSettings.DefaultApplicationId));
				index++;
			}
		}

		/// <summary>
		/// Skipped on a safety system, where ValidDatabase accepts every database without looking
		/// at databaseList.
		/// </summary>
		private void UpdateValidDatabaseList()
		{
			if (CompassData.SafetySystem)
				return;

			plantList = (ArrayList)DataCache.Get(Model.GetTreeAllServerDBCacheKey());
			databaseList = new ArrayList();

			if (plantList != null)
			{
				foreach (ITreeElement element in plantList)	
				{
					// Example: plant elements whose databases are D1 and D2 give a list of D1 and
					// D2. A missing plant list gives an empty list, so no database is valid.
					databaseList.Add(element.PlotKey.Database);
				}
			}
		}

		private bool ValidDatabase(string db)
		{
			if (CompassData.SafetySystem)
				return true;

			return databaseList.Contains(db);
		}

		private string[] getQueryKeys(string database)
		{
			ArrayList validQueryKeys = new ArrayList();
			if (ValidDatabase(database))
			{
				foreach (KeyContainer container in keyList.Values)
				{
					if (container.database == database)
						validQueryKeys.Add(container.key);
				}
			}
			return (string[])validQueryKeys.ToArray(typeof(string));
		}

		private ArrayList getNewQueryKeysOnly()
		{
			ArrayList allNewQueryKeys = new ArrayList();
			foreach (KeyContainer container in keyList.Values)
			{
				// Here the database is parsed from the key itself, whereas getQueryKeys compares
				// the database stored at registration.
				if (ValidDatabase(new NodeKey(container.key).Database))
				{
					CacheKey cacheKey = new CacheKey(typeof(MeasurementPhysicalsEx), container.key);
					if (!DataCache.Contains(cacheKey))
						allNewQueryKeys.Add(container.key);
				}
			}
			return allNewQueryKeys;
		}
	}
}
