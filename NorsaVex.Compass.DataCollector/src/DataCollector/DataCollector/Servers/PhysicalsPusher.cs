using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
  public class PhysicalsPusher : Pusher
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(PhysicalsPusher));
      
    public bool IsCVMWin { get; set; }

    private class KeyContainer
    {
        public readonly string Key;
        public readonly string Database;
        public int ReferenceCount = 1;

        public KeyContainer(string key)
        {
            Key = key;
            // The database is parsed once here, so filtering by database needs no parsing again
            // later.
            Database = new NodeKey(Key).Database;
        }
    }

    readonly SortedList keyList = new SortedList();
    /// <summary>
    /// Keys already requested but not yet answered, so a second push does not ask for them again.
    /// </summary>
    readonly ArrayList pendingKeys = new ArrayList();

    /// <summary>The databases of the connection (set by CompassConnector); keys of other databases are not queried.</summary>
    public System.Collections.Generic.List<DbEntry> DatabaseList { get; set; }

    public PhysicalsPusher(string server)
      : base(server)
    {
    }

    public override void ForceUpdate(string key)
    {
        // The third argument is false for CVMWin, where string tables are resolved locally.
        var request = new GetNodeDetailsEx(new []{key}, Server, !IsCVMWin); // if CVMWin, stringtables local isUsed
            request.RequestService = ConnectorPlugin.WebRequestService;
        request.FinishedEvent += HandleResult;
        request.BeginAsync();
    }

    /// <summary>
    /// Asynchronous despite its name; it returns before the details arrive.
    /// </summary>
    public override void SyncUpdate(string key)
    {
        var request = new GetNodeDetailsEx(new[] { key }, Server, !IsCVMWin); // if CVMWin, stringtables local isUsed
        request.RequestService = ConnectorPlugin.WebRequestService;
        request.FinishedEvent += HandleResult;
        request.BeginAsync();
    }
      
    public override void Push(string database)
    {
        var keys = GetQueryKeys(database);

        // Returns early so no request is sent for an empty key list.
        if (keys.Length == 0) // No keys to send
            return;
        var request = new GetNodeDetailsEx(keys, Server, !IsCVMWin); // if CVMWin, stringtables local isUsed
        request.RequestService = ConnectorPlugin.WebRequestService;
        request.FinishedEvent += HandleResult;
        request.BeginAsync();
    }

      /// <summary>
    /// All registrated objects will be notified about NodeDetails,(Sensor, Component, Cmm, Source, Tacho)
    /// </summary>
    public override void Push()
    {
        var keys = GetQueryKeys();

        // Removing while iterating the other list is valid because only keys is modified.
        foreach (string pk in this.pendingKeys)
            if (keys.Contains(pk))
                keys.Remove(pk);
        // Marked pending before the request starts, so a push made before the answer skips these
        // keys.
        foreach (string newPk in keys)
            this.pendingKeys.Add(newPk);
        
      // Send Request
      if (keys.Count > 0)
      {
        var request = new GetNodeDetailsEx((string[])keys.ToArray(typeof(string)), Server, !IsCVMWin); // if CVMWin, stringtables local isUsed
        request.RequestService = ConnectorPlugin.WebRequestService;
        request.FinishedEvent += HandleResult;
        request.BeginAsync();
      }
    }

    /// <summary>
    /// Return type used to Call Send on handler to recieve objects
    /// </summary>
    /// <returns></returns>
    public Type ResultType()
    {
      return typeof(NodeDetailsEx3);
    }

    public override void Register(NodeKey key)
    {
        if (keyList.ContainsKey(key.ToString()))
            (keyList[key.ToString()] as KeyContainer).ReferenceCount++;
        else
            keyList[key.ToString()] = new KeyContainer(key.ToString());
    }

    public override void Unregister(NodeKey key)
    {
      KeyContainer res = keyList[key.ToString()] as KeyContainer;
      if (res != null)
      {
        res.ReferenceCount--;
        if (res.ReferenceCount == 0)
          keyList.Remove(key.ToString()); // No more uses of this key 
      }
    }

    /// <summary>
    /// Handle new data, since this is request for many important values
    /// Should always succeed with OK
    /// Asynchronous called
    /// </summary>
    /// <param name="request"></param>
    public override void HandleResult(Request request)
    {
        var request1 = request as GetNodeDetailsEx;

      // On failure the keys are released from pending, so a later push requests them again.
      if (request1.FinishedResult != Request.FinishedResults.OK)
      {
        log.Warn("No nodedetails recieved");
        foreach (var key in request1.Keys)
            pendingKeys.Remove(key);
        return;
      }

      NodeDetailsEx3[] newDetails = request1.GetResults();
      // Details are matched to keys by position, so a length mismatch drops the whole result and
      // releases the keys from pending.
      if (newDetails.Length != request1.Keys.Length)
      {
        log.Warn("Details Server returned has different length to requested list");
        foreach (var key in request1.Keys)
            pendingKeys.Remove(key);
        return;
      }
	  log.Info("Got "+newDetails.Length+" details");
        foreach (var key in request1.Keys)
        {
            // Cleared only after a full, matching answer.
            pendingKeys.Remove(key);
        }

      OnServerUpdate(ResultType(), request1.Keys, newDetails);
    }
 
      bool ValidDatabase(string db)
      {
          // A null database list makes every database invalid, so nothing is queried.
          return DatabaseList != null && DatabaseList.Any(dbEntry => dbEntry.Name == db);
      } 

      string[] GetQueryKeys(string database) 
    {
          var keys = new ArrayList();
          var subscribedKeys = new List<NodeKey>();

        // An unknown database gives an empty subscription list; the cache handler still decides
        // which keys to return.
        if (ValidDatabase(database))
        {
            foreach (KeyContainer v in keyList.Values)
                if (v.Database == database)
                    subscribedKeys.Add(new NodeKey(v.Key));
        }
          ((INodeDetailsCacheHandler)ConnectorPlugin.Instance.ConnectionService.GetHandler(typeof (NodeDetailsEx3)))
              .GetQueryKeys(subscribedKeys).ForEach(e => keys.Add(e));
          return (string[]) keys.ToArray(typeof (string));
    }

    ArrayList GetQueryKeys() 
    {
          var keys = new ArrayList();
          var subscribedKeys = new List<NodeKey>();

        // Keys whose database is not in the current list are skipped until it appears.
        foreach (KeyContainer v in keyList.Values)
            if (ValidDatabase(new NodeKey(v.Key).Database))
                subscribedKeys.Add(new NodeKey(v.Key));
        ((INodeDetailsCacheHandler) ConnectorPlugin.Instance.ConnectionService.GetHandler(typeof (NodeDetailsEx3))).
            GetQueryKeys(subscribedKeys).ForEach(e => keys.Add(e));
          return keys;
    }
  }
}
