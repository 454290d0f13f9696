/*
 * Keeps reference-counted registrations of scalar and spectrum limit keys and fetches limits for
 * them, storing each result in DataCache under a CacheKey built from typeof(ILimits) and the key.
 * When CompassData.SafetySystem is set, scalar limits are built locally from SetupLimitsSource;
 * otherwise asynchronous RequestScalarLimits or RequestSpectrumLimits requests go out through the
 * web request service, and HandleScalarResult or HandleSpectrumResult fills the cache when they
 * finish. The pendingKeys list is shared by both request kinds and lets the parameterless Push
 * skip keys that already have a request in flight. Key filtering reads databaseList, which every
 * Force and Push method except ForceDummyLimitsUpdate rebuilds first. Scalar requests made outside
 * safety mode also start dynamic limit handling for measurement nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.ServerData.Services;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.AppModel.Models;
using NorsaVex.Compass.AppModel.Subsystems.Data.DataModel.DataLocation;
using NorsaVex.Compass.CommonData;
using Briletro.Components;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.NoteCollectionManager;

namespace NorsaVex.Compass.DataModel
{
    public class LimitsPusher
    {
        /// <summary>
        /// Maps a scalar key to its KeyContainer, whose referenceCount counts how many
        /// registrations are still active for that key.
        /// </summary>
        private SortedList scalarKeyList=new SortedList();
        /// <summary>
        /// Same mapping as scalarKeyList, but for keys whose limits are fetched as spectrum limits.
        /// </summary>
        private SortedList spectrumKeyList=new SortedList();
        /// <summary>
        /// Keys with a limits request in flight; only Push() adds to it, while the result handlers
        /// and the safety-mode branch of Push() take keys out again.
        /// </summary>
        ArrayList pendingKeys = new ArrayList();
        /// <summary>
        /// OnMeasurementNodeLoaded builds dynamic limits only for nodes whose PlotKey.MachineState
        /// equals this value.
        /// </summary>
        private const int HiddenMs = 8;
        private ArrayList plantList;
        private ArrayList databaseList;

        private static readonly ILog log = LogManager.GetLogger(typeof(LimitsPusher));
        /// <summary>
        /// Refreshes one scalar key whatever its cache or pending state; pendingKeys is not
        /// updated, but HandleScalarResult still removes the key from it when the request finishes.
        /// </summary>
        public void ForceScalarLimitsUpdate(string queryKey)
        {
            UpdateValidDatabaseList();
            if(CompassData.SafetySystem)
            {
                SetupLimitsSource setupLimitsSource = new SetupLimitsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
                if (setupLimitsSource != null)
                {
                    
                    CacheKey cacheKey = new CacheKey(typeof(ILimits), queryKey);
                    LimitsHandler limitsHandler = new LimitsHandler(setupLimitsSource.Limits);
                    DataCache.Insert(cacheKey, limitsHandler);
                }
            }
            else
            {
                RequestScalarLimits reuq = new RequestScalarLimits(new string[]{queryKey});
                reuq.FinishedEvent += new DelegateForRequest(HandleScalarResult);
                reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                reuq.BeginAsync();
                // Dynamic limits are started at once, without waiting for the scalar request to
                // finish.
                HandleDynamicLimits(new string[]{queryKey});
            }

        }
        /// <summary>
        /// Always sends a spectrum request for the key, even in safety mode, and bypasses the
        /// pending and database checks.
        /// </summary>
        public void ForceSpectrumLimitsUpdate(string queryKey)
        {
            UpdateValidDatabaseList();
            RequestSpectrumLimits reuq = new RequestSpectrumLimits(new string[]{queryKey});
            reuq.FinishedEvent += new DelegateForRequest(HandleSpectrumResult);
            reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
            reuq.BeginAsync();
        }
        /// <summary>
        /// Overwrites any cached limits for the key with a single placeholder entry whose five
        /// values are all MeasurementValue.InvalidValue; it makes no request and does no database
        /// check.
        /// </summary>
        public void ForceDummyLimitsUpdate(string queryKey)
        {
            ScalarLimits sl = new ScalarLimits();
            sl.highHigh = (float)MeasurementValue.InvalidValue;
            sl.high = (float)MeasurementValue.InvalidValue;
            sl.low = (float)MeasurementValue.InvalidValue;
            sl.lowLow = (float)MeasurementValue.InvalidValue;
            sl.@ref = (float)MeasurementValue.InvalidValue;

            LimitsHandler handler = new LimitsHandler(new ScalarLimits[] { sl});
            DataCache.Insert(new CacheKey(typeof(ILimits), queryKey), handler);
        }

        /// <summary>
        /// Re-requests every registered key that belongs to the given database, including keys that
        /// are already cached, and leaves pendingKeys unchanged.
        /// </summary>
        public void Push(string database)
        {
            UpdateValidDatabaseList();
            string[] scalarKeys = getScalarQueryKeys(database);
            if(scalarKeys.Length >0)
            {
                if(CompassData.SafetySystem)
                {
                    foreach(string queryKey in scalarKeys)
                    {
                        SetupLimitsSource setupLimitsSource = new SetupLimitsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
                        if (setupLimitsSource != null)
                        {

                            CacheKey cacheKey = new CacheKey(typeof(ILimits), queryKey);
                            LimitsHandler limitsHandler = new LimitsHandler(setupLimitsSource.Limits);
                            DataCache.Insert(cacheKey, limitsHandler);
                        }
                    }
                    
                }else
                {
                    RequestScalarLimits reuq = new RequestScalarLimits(scalarKeys);
                    reuq.FinishedEvent += new DelegateForRequest(HandleScalarResult);
                    reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                    reuq.BeginAsync();
                    HandleDynamicLimits( scalarKeys);
                }

            }

            string[] spectrumKeys=getSpectrumQueryKeys(database);
            if(spectrumKeys.Length >0)
            {
                RequestSpectrumLimits reuq = new RequestSpectrumLimits(spectrumKeys);
                reuq.FinishedEvent += new DelegateForRequest(HandleSpectrumResult);
                reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                reuq.BeginAsync();
            }
        }

        /// <summary>
        /// Requests only keys whose limits are not cached yet and that have no request pending.
        /// Example: with A, B and C registered, A cached and B pending, only C is requested, and C
        /// is added to pendingKeys until its result arrives.
        /// </summary>
        public void Push()
        {
            UpdateValidDatabaseList();
            ArrayList scalarKeys = getNewScalarQueryKeysOnly();
            //remove any pending request already registerd
            foreach(string key in pendingKeys)
            {
                if(scalarKeys.Contains(key))
                {
                    scalarKeys.Remove(key);
                }
            }
            foreach(string key in scalarKeys)
            {
                pendingKeys.Add(key);
            }

            // Keys served locally are cached now and removed from both pendingKeys and scalarKeys,
            // so no server request is sent for them.
            if (CompassData.SafetySystem)
            {
                ArrayList tmpScalarKeys = new ArrayList();
                foreach (string queryKey in scalarKeys)
                {
                    SetupLimitsSource setupLimitsSource = new SetupLimitsSource(new NodeKey(GlobalSettings.SetupApplicationId, queryKey));
                    if (setupLimitsSource != null)
                    {
                        pendingKeys.Remove(queryKey);
                        tmpScalarKeys.Add(queryKey);
                        CacheKey cacheKey = new CacheKey(typeof(ILimits), queryKey);
                        LimitsHandler limitsHandler = new LimitsHandler(setupLimitsSource.Limits);
                        DataCache.Insert(cacheKey, limitsHandler);
                    }
                }
                // Removal happens in a second loop because scalarKeys cannot change while the
                // foreach above enumerates it.
                foreach(string queryKey in tmpScalarKeys)
                {
                    scalarKeys.Remove(queryKey);
                }
            }
            if(scalarKeys.Count>0)
            {
                // ToArray(typeof(string)) produces the typed string[] that the request constructor
                // takes; the same conversion is done again for HandleDynamicLimits.
                RequestScalarLimits reuq = new RequestScalarLimits((string[])scalarKeys.ToArray(typeof(string)));
                reuq.FinishedEvent += new DelegateForRequest(HandleScalarResult);
                reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                reuq.BeginAsync();
                HandleDynamicLimits((string[]) scalarKeys.ToArray(typeof(string)));
            }



            // pendingKeys now also holds the scalar keys queued above, so a key registered as both
            // scalar and spectrum is left out of this spectrum request during the same call.
            ArrayList spectrumKeys = getNewSpectrumQueryKeysOnly();
            foreach(string key in pendingKeys)
            {
                if(spectrumKeys.Contains(key))
                {
                    spectrumKeys.Remove(key);
                }
            }
            foreach(string key in spectrumKeys)
            {
                pendingKeys.Add(key);
            }

            if(spectrumKeys.Count>0)
            {
                RequestSpectrumLimits reuq = new RequestSpectrumLimits((string[])spectrumKeys.ToArray(typeof(string)));
                reuq.FinishedEvent += new DelegateForRequest(HandleSpectrumResult);
                reuq.RequestService = NorsaVex.Compass.DataModelSubsystem.WebRequestService;
                reuq.BeginAsync();
            }

        }

        /// <summary>
        /// The first registration creates a container with count 1; later ones only raise the count
        /// and keep the database given first, even if a different one is passed now.
        /// </summary>
        public void RegisterScalarUpdate(string key, string database)
        {
            if(scalarKeyList.ContainsKey(key))
            {
                (scalarKeyList[key] as KeyContainer).referenceCount++;
                return;
            }
            scalarKeyList[key]  = new KeyContainer(key, database);
        }

        public void RegisterSpectrumUpdate(string key, string database)
        {

            if(spectrumKeyList.ContainsKey(key))
            {
                (spectrumKeyList[key] as KeyContainer).referenceCount++;
                return;
            }
            spectrumKeyList[key]  = new KeyContainer(key, database);
        }

        /// <summary>
        /// Tries the key in both lists, because the caller does not say which kind it registered;
        /// the non-generic SortedList indexer yields null for an absent key, so unknown keys are
        /// skipped. At zero the key stops being fetched, but limits already cached stay in
        /// DataCache.
        /// </summary>
        public void UnregisterUpdate(string key)
        {
            KeyContainer cnt = spectrumKeyList[key] as KeyContainer;
            if(cnt != null)
            {
                cnt.referenceCount--;
                if(cnt.referenceCount ==0)
                {
                    spectrumKeyList.Remove(key);
                }
            }
            cnt = scalarKeyList[key] as KeyContainer;
            if(cnt != null)
            {
                cnt.referenceCount--;
                if(cnt.referenceCount ==0)
                {
                    scalarKeyList.Remove(key);
                }
            }
        }
        /// <summary>
        /// Results are paired with request keys by position, so limitsA[i] is cached under Keys[i]
        /// and each entry gets its own LimitsHandler.
        /// </summary>
        private void HandleScalarResult(NorsaVex.Compass.ServerCommunication.Request request)
        {
            RequestScalarLimits reqSc = request as RequestScalarLimits;
            ScalarLimits []limitsA=null;

            // Only the result value 1 counts as success; any other outcome takes these keys out of
            // pendingKeys, so a later Push() requests them again.
            if(reqSc.FinishedResult != (Request.FinishedResults) 1)
            {
                log.Warn("No linits recieved");
                foreach (string key in reqSc.Keys)
                    pendingKeys.Remove(key);
                return;
            }
            limitsA = reqSc.GetResults();
            log.Info("Got " + limitsA.Length + " Scalar Limits");
            int i=0;
            foreach (ScalarLimits limits in limitsA)
            {
                pendingKeys.Remove(reqSc.Keys[i]);
                CacheKey cacheKey = new CacheKey(typeof(ILimits), reqSc.Keys[i]);
                LimitsHandler limitsHandler = new LimitsHandler(new ScalarLimits[] { limits });
                DataCache.Insert(cacheKey, limitsHandler);
                i++;
            }
            // Keys past the end of a shorter result leave pendingKeys too, so a later Push() asks
            // for them again.
            for (; i < reqSc.Keys.Length; i++)
                pendingKeys.Remove(reqSc.Keys[i]);
        }
        /// <summary>
        /// Works like HandleScalarResult, wrapping each SpectrumLimits alone in a LimitsHandler
        /// under the key at the same position.
        /// </summary>
        private void HandleSpectrumResult(NorsaVex.Compass.ServerCommunication.Request request)
        {
            RequestSpectrumLimits reqSc = request as RequestSpectrumLimits;
            SpectrumLimits []limitsA=null;

            if(reqSc.FinishedResult != (Request.FinishedResults) 1)
            {
                log.Warn("No linits recieved");
                foreach (string key in reqSc.Keys)
                    pendingKeys.Remove(key);
                return;
            }
            limitsA = reqSc.GetResults();
            log.Info("Got " + limitsA.Length + " Scalar Limits");
            int i=0;
            foreach (SpectrumLimits limits in limitsA)
            {
                pendingKeys.Remove(reqSc.Keys[i]);
                CacheKey cacheKey = new CacheKey(typeof(ILimits), reqSc.Keys[i]);
                LimitsHandler limitsHandler = new LimitsHandler(new SpectrumLimits[] { limits });
                DataCache.Insert(cacheKey, limitsHandler);
                i++;
            }
            for (; i < reqSc.Keys.Length; i++)
                pendingKeys.Remove(reqSc.Keys[i]);
        }
        /// <summary>
        /// Acts only on keys that NodeKey marks as measurement nodes. A node that is already loaded
        /// is handled at once; otherwise MeasurementLoaded is registered and runs once the provider
        /// has loaded it.
        /// </summary>
        private void HandleDynamicLimits( IEnumerable<string> nodeKeys)
        {
            foreach(string nodeKey in nodeKeys)
            {
                NodeKey key = new NodeKey(nodeKey);
                if (key.IsMeasurementNode)
                {
                    ViewObkectTreeElementProvider provider = new ViewObkectTreeElementProvider(nodeKey);
                    ITreeElement element = provider.element;
                    if (provider.IsLoaded)
                    {
                        OnMeasurementNodeLoaded(provider.element);
                    }
                    else
                    {
                        provider.Register(new EventHandler(MeasurementLoaded));
                    }
                }
            }
        }
        /// <summary>
        /// Callback for providers that were not loaded when HandleDynamicLimits ran; a sender of
        /// another type is ignored.
        /// </summary>
        void MeasurementLoaded (object sender, EventArgs e)
        {
            ViewObkectTreeElementProvider prov = sender as ViewObkectTreeElementProvider;
            if(prov != null)
            {
                OnMeasurementNodeLoaded(prov.element);
            }
        }
        /// <summary>
        /// Runs only for a non-null node whose Id reports Is6000Node and whose machine state equals
        /// HiddenMs. It builds the key "server/database/nodeId" from the node's PlotKey (for
        /// example "S1/D1/42") and looks it up in the tree service's node collection.
        /// </summary>
        private void OnMeasurementNodeLoaded(ITreeElement measNode)
        {
            if (measNode != null && measNode.Id.Is6000Node && measNode.PlotKey.MachineState == HiddenMs)
            {
                NodeKey parentKey = new NodeKey(string.Format("{0}/{1}/{2}", measNode.PlotKey.Server, measNode.PlotKey.Database, measNode.PlotKey.NodeId));
                GenericTreeElement conf = NorsaVex.Compass.DataModelSubsystem.TreeService.NodeCollection.Get(parentKey);
                if (conf == null)
                {
                    // When the node is not in the collection yet, an AncestorNodeLoader is created
                    // for the measurement node and nothing else happens in this call.
                    AncestorNodeLoader loader = new AncestorNodeLoader(measNode);
                }
                if (conf != null)
                {
                    // The parent of the looked-up node supplies the key for the cached plant
                    // element that DynamicLimitProvider is given along with the measurement node.
                    GenericTreeElement mPoint = conf.Parent as GenericTreeElement;
                    if (mPoint != null)
                    {
                        ITreeElement plant = NorsaVex.Compass.DataModelSubsystem.PlantNodeService.GetCashedTreeElement(mPoint.Key);
                        DynamicLimitProvider provider = new DynamicLimitProvider(measNode, plant);
                        provider.AssureUpdate();
                    }
                }
            }

        }

        /// <summary>
        /// Returns every spectrum key registered under exactly this database whose own NodeKey
        /// database is in the valid list; the cache is not checked.
        /// </summary>
        private string[] getSpectrumQueryKeys(string database)
        {
            ArrayList ret = new ArrayList();
            foreach(KeyContainer know in spectrumKeyList.Values)
            {

                if(ValidDatabase(new NodeKey(know.key).Database) && know.database==database)
                {
                    ret.Add(know.key);
                }
            }
            return (string[])ret.ToArray(typeof(string));
        }
        /// <summary>
        /// Scalar version of getSpectrumQueryKeys, with the same database and validity filter.
        /// </summary>
        private string []getScalarQueryKeys(string database)
        {
            ArrayList ret = new ArrayList();
            foreach(KeyContainer know in scalarKeyList.Values)
            {
                if(ValidDatabase(new NodeKey(know.key).Database) && know.database ==database)
                {
                    ret.Add(know.key);
                }
            }
            return (string [])ret.ToArray(typeof(string));
        }
        /// <summary>
        /// Returns spectrum keys from any database that is valid and that have no ILimits entry in
        /// DataCache yet; pending requests are filtered out by the caller.
        /// </summary>
        private ArrayList getNewSpectrumQueryKeysOnly()
        {
            ArrayList ret = new ArrayList();
            foreach(KeyContainer know in spectrumKeyList.Values)
            {
                if (ValidDatabase(new NodeKey(know.key).Database) && !DataCache.Contains(new CacheKey(typeof(ILimits), know.key)))
                {
                    ret.Add(know.key);
                }
            }
            return ret;
        }
        /// <summary>
        /// Scalar version of getNewSpectrumQueryKeysOnly.
        /// </summary>
        private ArrayList getNewScalarQueryKeysOnly()
        {
            ArrayList ret = new ArrayList();
            foreach (KeyContainer know in scalarKeyList.Values)
            {
                if (ValidDatabase(new NodeKey(know.key).Database) && !DataCache.Contains(new CacheKey(typeof(ILimits), know.key)))
                {
                    ret.Add(know.key);
                }
            }
            return ret;
        }

        /// <summary>
        /// In safety mode the lists are left as they are, because ValidDatabase accepts every
        /// database there anyway.
        /// </summary>
        private void UpdateValidDatabaseList()
        {
            if (CompassData.SafetySystem)
                return;
            // The cached list of tree elements holds one entry per server database; if that cache
            // entry is missing, databaseList stays empty and ValidDatabase rejects every key.
            plantList=(ArrayList) DataCache.Get(NorsaVex.Compass.AppModel.Model.GetTreeAllServerDBCacheKey());
            databaseList=new ArrayList();
            if(plantList != null)
            {
                foreach(ITreeElement tel in plantList)
                {
                    databaseList.Add(tel.PlotKey.Database);
                }
            }
        }
        /// <summary>
        /// Outside safety mode a key counts only if its database name is in the list built by the
        /// last UpdateValidDatabaseList call.
        /// </summary>
        private bool ValidDatabase(string db)
        {
            if (CompassData.SafetySystem)
                return true;
            return databaseList.Contains(db);
        }

        /// <summary>
        /// One entry per registered key; referenceCount starts at 1 for the registration that
        /// creates it.
        /// </summary>
        class KeyContainer
        {
            public string key;
            public string database;
            public int referenceCount=1;
            public KeyContainer(string key, string database)
            {
                this.key=key;
                this.database=database;
            }
        }


    }
}
