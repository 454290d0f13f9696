/*
 * Providers that load, cache and save the setup items of one node key: IMEX and VIM resources,
 * channels, channel lists and modules. Each provider keeps its item in SetupCache under a CacheKey
 * made from the item type and the node key. DoSRequest runs a request synchronously, and a private
 * finished handler puts the result into the cache. Update sends the cached item back with a save
 * request, while OrgUpdate and UpdateOrgFileStorage write it to the "OriginalStorage" database.
 * Register attaches a handler to Changed, which most providers override so that it also subscribes
 * to cache changes on their key. The file also holds plain setup data classes and reflection
 * wrappers that read and write a named property or field.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;

using log4net;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// The cache entry under cacheKey is shared state: Imex reads it, Update saves it and the
	/// finished handler fills it.
	/// </summary>
	public class ImexResourceProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ImexResourceProvider));
		private NodeProvider node;

		public ImexResourceProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
			// The key string is "type name*node key", so every provider built for the same node
			// shares one cache entry.
			cacheKey = new CacheKey(typeof(ImexResource), key);
		}
		public ImexResource Imex { get { return SetupCache.Get(cacheKey) as ImexResource; } }

		// Interface Members
		public override bool IsLoaded { get { return Imex != null; } }
		/// <summary>
		/// Runs synchronously, so the result is handled and cached before this method returns;
		/// fromserver is passed to the request unchanged.
		/// </summary>
		public override void DoSRequest(bool fromserver)
		{
			RequestImexResource request = new RequestImexResource(key.Server, nodeKey, fromserver);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}
		/// <summary>
		/// Caches the new resource, or drops the entry on null, and then saves through Update,
		/// which reads the resource back from the cache.
		/// </summary>
		public void Update(ImexResource imex)
		{
			if (imex != null)
				SetupCache.Insert(cacheKey, imex);
			else
				SetupCache.Remove(cacheKey);
			Update();
		}
		/// <summary>
		/// Only caches: unlike Update(ImexResource), nothing is sent to the server and null is
		/// ignored.
		/// </summary>
		public void Create(ImexResource imex)
		{
			if (imex != null)
				SetupCache.Insert(cacheKey, imex);
		}
		public override void Update()
		{
			SaveImexResource request = new SaveImexResource(key.Server, nodeKey, Imex);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

		/// <summary>
		/// Requests the resource with the from-server flag set and, if one comes back, writes it
		/// into original storage. The return value only says whether a resource was received, not
		/// whether the save worked.
		/// </summary>
		public override bool OrgUpdate()
		{
			ImexResource resource;
			RequestImexResource request1 = new RequestImexResource(key.Server, nodeKey, true);
			request1.RequestService = SetupModel.Instance.RequestService;
			request1.BeginSync();
			request1.GetResults(out resource);
			if (resource != null) UpdateOrgFileStorage(resource);
			return resource != null;
		}

		/// <summary>
		/// Acts only on AllFine results. A nonzero error code throws, and a null resource is only
		/// logged. In connected server mode the loaded resource is written to original storage
		/// first and then saved back through Update.
		/// </summary>
		private void request_FinishedEvent(Request request)
		{
			RequestImexResource requestImexResource = (RequestImexResource)request;
			if (requestImexResource.FinishedResult == Request.FinishedResults.AllFine)
			{
				ImexResource newImex;
				ServerFeedBack fb1 = requestImexResource.GetResults(out newImex);
				if (fb1.ErrorCode != 0)
					throw new ApplicationException("Load Imex Resource returned error: " + fb1.ErrorText);
				if (newImex != null)
				{
					// Stamps the provider's node id onto the loaded resource before it is cached.
					newImex.ImexNodeId = Key.NodeId;
					SetupCache.Insert(cacheKey, newImex);
					if (SetupModel.Instance.ConnectionsState == SetupServerStatus.ServerModeConnected)
					{
						UpdateOrgFileStorage(newImex);
						Update();
					}
				}
				else
					log.Error("Error when requesting ImexInfo (" + key.ToString()+ "): " + (fb1 == null ? "" : fb1.ErrorText));
			}
		}

		/// <summary>
		/// Adding a handler also subscribes Updated to the cache entry, so changes that SetupCache
		/// reports for cacheKey reach the handlers through Notify; removal unsubscribes with a new
		/// delegate to the same method.
		/// </summary>
		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
				SetupCache.Subscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
			remove
			{
				changed -= value;
				SetupCache.Unsubscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
		}
		/// <summary>
		/// Same save as Update, but the header's database is replaced by OriginalStorage, and the
		/// resource passed in is saved rather than the cached one.
		/// </summary>
		private void UpdateOrgFileStorage(ImexResource imex)
		{
			WServerHeader writeHeader = new WServerHeader(nodeKey);
			writeHeader.W.Database = "OriginalStorage";                     // switches database
			SaveImexResource request = new SaveImexResource(key.Server, writeHeader.W, nodeKey, imex);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

        /// <summary>
        /// Parameterless form that saves whatever Imex currently holds in the cache.
        /// </summary>
        internal void UpdateOrgFileStorage()
        {
        	WServerHeader writeHeader = new WServerHeader(nodeKey);
        	writeHeader.W.Database = "OriginalStorage";
        	SaveImexResource request = new SaveImexResource(key.Server, writeHeader.W, nodeKey, Imex);
        	request.RequestService = SetupModel.Instance.RequestService;
        	request.BeginSync();
        }
	}


	/// <summary>
	/// Same pattern as ImexResourceProvider, applied to VIMResource; most methods take the server
	/// from a NodeKey parsed from the stored key string.
	/// </summary>
	public class VIMResourceProvider : BaseProvider
	{

		private static readonly ILog log = LogManager.GetLogger(typeof(VIMResourceProvider));
		private NodeProvider node;

		public VIMResourceProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
			cacheKey = new CacheKey(typeof(VIMResource), key);
		}
		public VIMResource VIM { get { return SetupCache.Get(cacheKey) as VIMResource; } }

		// Interface Members
		public override bool IsLoaded { get { return VIM != null; } }

		/// <summary>
		/// The local key parsed from nodeKey hides the key field inside this method.
		/// </summary>
		internal void DoRequest()
		{
			NodeKey key = new NodeKey(nodeKey);
			// In connected server mode the request asks the server directly and is handled at
			// once; otherwise it runs asynchronously with the from-server flag off.
			if (SetupModel.Instance.ConnectionsState == SetupServerStatus.ServerModeConnected)
			{
				RequestVIMResource rc = new RequestVIMResource(key.Server, nodeKey, true);
				rc.RequestService = SetupModel.Instance.RequestService;
				rc.BeginSync();
				request_FinishedEvent(rc);
			}
			else
			{
				// The handler runs only when FinishedEvent is raised, so IsLoaded stays false
				// until the asynchronous request completes.
				RequestVIMResource rc = new RequestVIMResource(key.Server, nodeKey, false);
				// when database unavailable use async request
				rc.FinishedEvent += new Request.DelegateForRequest(request_FinishedEvent);
				rc.RequestService = SetupModel.Instance.RequestService;
				rc.BeginAsync();

			}
		}

		/// <summary>
		/// Synchronous counterpart of DoRequest that leaves the from-server choice to the caller.
		/// </summary>
		public override void DoSRequest(bool fromserver)
		{
			NodeKey key = new NodeKey(nodeKey);
			RequestVIMResource request = new RequestVIMResource(key.Server, nodeKey, fromserver);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}
		public void Update(VIMResource vim)
		{
			if (vim != null)
				SetupCache.Insert(cacheKey, vim);
			else
				SetupCache.Remove(cacheKey);
			Update();
		}
		public void Create(VIMResource vim)
		{
			if (vim != null)
				SetupCache.Insert(cacheKey, vim);
		}
		public override void Update()
		{
			NodeKey key = new NodeKey(nodeKey);
			SaveVIMResource request = new SaveVIMResource(key.Server, nodeKey, VIM);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

		public override bool OrgUpdate()
		{
			VIMResource resource;
			NodeKey key = new NodeKey(nodeKey);
			RequestVIMResource request1 = new RequestVIMResource(key.Server, nodeKey, true);
			request1.RequestService = SetupModel.Instance.RequestService;
			request1.BeginSync();
			request1.GetResults(out resource);
			if (resource != null) UpdateOrgFileStorage(resource);
			return resource != null;
		}

		/// <summary>
		/// Same handling as the IMEX handler: an error code throws, VIMNodeId is stamped, the
		/// resource is cached, and in connected server mode it is also written to original storage
		/// and saved.
		/// </summary>
		private void request_FinishedEvent(Request request)
		{
			RequestVIMResource requestVIMResource = (RequestVIMResource)request;
			if (requestVIMResource.FinishedResult == Request.FinishedResults.AllFine)
			{
				VIMResource newVim;
				ServerFeedBack fb1 = requestVIMResource.GetResults(out newVim);
				if (fb1.ErrorCode != 0)
					throw new ApplicationException("Load Vim Resource returned error: " + fb1.ErrorText);
				if (newVim != null)
				{
					newVim.VIMNodeId = Key.NodeId;
					SetupCache.Insert(cacheKey, newVim);
					if (SetupModel.Instance.ConnectionsState == SetupServerStatus.ServerModeConnected)
					{
						UpdateOrgFileStorage(newVim);
						Update();
					}
				}
				else
					log.Error("Error when requesting VIMInfo (" + key.ToString() + "): " + (fb1 == null ? "" : fb1.ErrorText));
			}
		}

		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
				SetupCache.Subscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
			remove
			{
				changed -= value;
				SetupCache.Unsubscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
		}

		/// <summary>
		/// Saves the given resource with a header switched to OriginalStorage, using the server
		/// parsed from the stored key.
		/// </summary>
		private void UpdateOrgFileStorage(VIMResource vim)
		{
			NodeKey nodeKey1 = new NodeKey(nodeKey);
			WServerHeader writeHeader = new WServerHeader(nodeKey);
			writeHeader.W.Database = "OriginalStorage"; // switches database
			SaveVIMResource request = new SaveVIMResource(nodeKey1.Server, writeHeader.W, nodeKey, vim);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

        internal void UpdateOrgFileStorage()
        {
        	WServerHeader writeHeader = new WServerHeader(nodeKey);
        	writeHeader.W.Database = "OriginalStorage"; // switches database
        	NodeKey nodeKey1 = new NodeKey(nodeKey);
        	SaveVIMResource request = new SaveVIMResource(nodeKey1.Server, writeHeader.W, nodeKey, VIM);
        	request.RequestService = SetupModel.Instance.RequestService;
        	request.BeginSync();
        }
	}


	/// <summary>
	/// Uses a RequestModule instead of SetupCache: Module and IsLoaded read straight from it, and
	/// its Changed event is forwarded to this provider's handlers once data is ready.
	/// </summary>
	public class ModuleProvider : BaseProvider
	{
		private RequestModule module;

		public ModuleProvider(NodeKey key)
			: base(key)
		{
				nodeKey = key.ToString();
				cacheKey = new CacheKey(typeof(SMMSetupData), key);
				module = new RequestModule(key);
		}

		/* implementation of IProvider */

        public SMMSetupData Module
        {
			get { return module.Module; }
		}
		// Interface Members
		public override bool IsLoaded
		{
			get { return module.DataReady; }
		}

		/// <summary>
		/// The module created in the constructor has no Changed handler, so change notifications
		/// start only after this method replaces it.
		/// </summary>
		internal void DoRequest()
		{
			// If data is already present, handlers are notified at once. Otherwise the old module
			// is cleaned up and unhooked, a new one for Key is hooked, and module_Changed is
			// called directly, which notifies only if data is already there.
			if (IsLoaded)
				module_Changed(Key);
			else
			{
				if (module != null)
				{
					module.Cleanup();
					module.Changed -= new DelegateForNodeKey(module_Changed);
				}
				module = new RequestModule(Key);
				module.Changed += new DelegateForNodeKey(module_Changed);
				module_Changed(Key);
			}
		}
				
		/// <summary>
		/// fromserver is ignored; loading is left to RequestModule.
		/// </summary>
		public override void DoSRequest(bool fromserver)
		{
			DoRequest();
		}
		/// <summary>
		/// Saves go straight through RequestModule.SaveChanges, because the Update override below
		/// does nothing.
		/// </summary>
		public void Update(SMMSetupData data)
		{
			module.SaveChanges(data);
		}
		public override void Update()
		{
		}

		/// <summary>
		/// The base call detaches the registered handler first; the module's own resources are
		/// released afterwards.
		/// </summary>
		public override void Unregister()
		{
			base.Unregister();
			module.Cleanup();
		}

		private void module_Changed(NodeKey key)
		{
			if (IsLoaded)
				Notify();
		}
	}

    /// <summary>
    /// Plain data holder for a machine's setup: ids, name, machine state and channel list, with no
    /// logic.
    /// </summary>
    public class MachineSetupData
    {

        private int _MachineId;

        private int _CMMId;

        private string _CMMName;

        private MachineStateSetup _MachineState;

        private ChannelSetupData[] _ChannelList;

        public MachineSetupData()
        {
        }

        public int MachineId
        {
            get
            {
                return this._MachineId;
            }
            set
            {
                this._MachineId = value;
            }
        }

        public int CMMId
        {
            get
            {
                return this._CMMId;
            }
            set
            {
                this._CMMId = value;
            }
        }

        public string CMMName
        {
            get
            {
                return this._CMMName;
            }
            set
            {
                this._CMMName = value;
            }
        }

        public MachineStateSetup MachineState
        {
            get
            {
                return this._MachineState;
            }
            set
            {
                this._MachineState = value;
            }
        }

        public ChannelSetupData[] ChannelList
        {
            get
            {
                return this._ChannelList;
            }
            set
            {
                this._ChannelList = value;
            }
        }
    }

    /// <summary>
    /// Plain data holder for an SMM setup; ModuleProvider exposes it as Module.
    /// </summary>
    public class SMMSetupData
    {

        private int _VC6000Id;

        public int _SMMId;

        private ChannelSetupData[] _ChannelList;

        public SMMSetupData()
        {
        }

        public int VC6000Id
        {
            get
            {
                return this._VC6000Id;
            }
            set
            {
                this._VC6000Id = value;
            }
        }

        public int SMMId
        {
            get
            {
                return this._SMMId;
            }
            set
            {
                this._SMMId = value;
            }
        }

        public ChannelSetupData[] ChannelList
        {
            get
            {
                return this._ChannelList;
            }
            set
            {
                this._ChannelList = value;
            }
        }
    }

	/// <summary>
	/// Reads and writes one property of an object by name through PropertyHolder.
	/// </summary>
	public class PropertyObserver
	{
		PropertyHolder prop;

		public PropertyObserver(object obj, string property)
		{
			prop = new PropertyHolder(obj, property);
		}

		public object Value
		{
			get { return prop == null ? null : prop.Value; }
			set { if (prop != null) prop.Value = value; }
		}
	}

    public class FieldObserver
    {
        FieldHolder prop;

        public FieldObserver(object obj, string property)
        {
            prop = new FieldHolder(obj, property);
        }

        public object Value
        {
            get { return prop == null ? null : prop.Value; }
            set { if (prop != null) prop.Value = value; }
        }
    }

	/// <summary>
	/// A name that matches no public property leaves prop null, so reads return null and writes
	/// store nothing; a null object throws in the constructor when GetType is called.
	/// </summary>
	public class PropertyHolder
	{
		object obj;
		PropertyInfo prop;

		public event ChangeHandler Change;

		public PropertyHolder(object o, string propertyName)
		{
			obj = o;
			prop = obj.GetType().GetProperty(propertyName);
		}

		public object Value
		{
			get { return prop != null ? prop.GetValue(obj, null) : null; }
			// Change fires after every set, even when no property was found and nothing was
			// written.
			set { if (prop != null) prop.SetValue(obj, value, null); if (Change != null) Change(); }
		}
	}

    /// <summary>
    /// Field counterpart of PropertyHolder, with the same null rules and the same Change behaviour.
    /// </summary>
    public class FieldHolder
    {
        object obj;
        FieldInfo field;

        public event ChangeHandler Change;

        public FieldHolder(object o, string fieldName)
        {
            obj = o;
            // GetField with only a name finds public fields, so a private field name yields null.
            field = obj.GetType().GetField(fieldName);
        }

        public object Value
        {
            get { return this.field != null ? this.field.GetValue(obj) : null; }
            set { if (this.field != null) this.field.SetValue(obj, value); if (Change != null) Change(); }
        }
    }


	/// <summary>
	/// Holds the node key, its string form and the cache key that subclasses set in their
	/// constructors, and keeps at most one handler registered through Register.
	/// </summary>
	public abstract class BaseProvider : IProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BaseProvider));
		/// <summary>
		/// Holds every attached handler; Notify invokes it with Key.
		/// </summary>
		protected event DelegateForNodeKey changed;
		/// <summary>
		/// Remembers the handler added by Register so that Cleanup can remove exactly that one.
		/// </summary>
		protected event DelegateForNodeKey myHandler;
		protected NodeKey key;
		protected string nodeKey;
		protected CacheKey cacheKey;

		public BaseProvider(NodeKey Key)
		{
			key = Key;
		}

		public abstract void DoSRequest(bool fromserver);
		public abstract void Update();


		//IProvider
		public virtual void Register(DelegateForNodeKey handler)
		{
			// A second Register first unregisters the previous handler, so only the latest one
			// stays attached; because Unregister is virtual, in ModuleProvider this also cleans up
			// its RequestModule.
			if (myHandler != null)
				Unregister();
			myHandler = handler;
			// Goes through the virtual Changed accessor, so subclasses that override it also
			// subscribe to their cache entry here.
			Changed += handler;
		}
		public virtual void Unregister()
		{
			Cleanup();
		}
		public virtual bool IsLoaded
		{
			get { return false; }
		}

		/// <summary>
		/// The default writes nothing and reports success.
		/// </summary>
		public virtual bool OrgUpdate()
		{
		    return true;
		}

		protected virtual void Cleanup()
		{
			if (myHandler != null)
			{
				Changed -= myHandler;
				myHandler = null;
			}
		}
		protected virtual event DelegateForNodeKey Changed
		{
			add { changed += value; }
			remove { changed -= value; }
		}
		/// <summary>
		/// Handlers always receive this provider's Key, not the key of whatever changed.
		/// </summary>
		protected void Notify()
		{
			if (changed != null)
				changed(Key);
		}
		/// <summary>
		/// The sender is ignored; this behaves like Notify().
		/// </summary>
		protected void Notify(Object sender)
		{
			if (changed != null)
				changed(Key);
		}
		/// <summary>
		/// Cache callback: the cache key argument is ignored, and all handlers get Key.
		/// </summary>
		protected virtual void Updated(CacheKey cacheKey)
		{
			Notify();
		}

		private string GetVersionString()
		{
			Assembly[] assemblies = Thread.GetDomain().GetAssemblies();
			Assembly myAssembly = null;
			for (int i = 0; i < assemblies.Length; i++)
			{
				if (String.Compare(assemblies[i].GetName().Name, "MyAssembly") == 0)
					myAssembly = assemblies[i];
			}
			if (myAssembly != null)
			{
				Console.WriteLine("\nDisplaying the assembly name\n");
				Console.WriteLine(myAssembly);
			}
			return string.Empty;
		}

		public NodeKey Key { get { return key; } }

		/// <summary>
		/// Builds "server/database/1" from the key; for a key with server S and database D the
		/// result is "S/D/1".
		/// </summary>
		public NodeKey PlantKey
		{
			get
			{
				return new NodeKey(string.Format("{0}/{1}/{2}", key.Server, key.Database, "1"));
			}
		}

		public string SystemVersion
		{
			get { return string.Empty; }
		}
	}


	/// <summary>
	/// Loads and saves one channel's ChannelSetupDataEx through SetupCache; CommandTool calls its
	/// parameterless UpdateOrgFileStorage after a successful channel commit.
	/// </summary>
	public class ChannelProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ChannelProvider));
		public ChannelProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
			cacheKey = new CacheKey(typeof(ChannelSetupDataEx), key);
		}
		public ChannelSetupDataEx Channel 
		{ 
			get 
			{
				return SetupCache.Get(cacheKey) as ChannelSetupDataEx;
			} 
		}

		// Interface Members
		public override bool IsLoaded { get { return Channel != null; } }

		public override void DoSRequest(bool fromserver)
		{
			NodeKey key = new NodeKey(nodeKey);
			RequestChannel request = new RequestChannel(key.Server, nodeKey, fromserver);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}
		public override void Update()
		{
			SaveChannelSetup request = new SaveChannelSetup(key.Server, nodeKey, Channel);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();            
		}

		/// <summary>
		/// Requests the channel with the from-server flag set and writes it into original storage;
		/// the return value only says whether a channel came back.
		/// </summary>
		public override bool OrgUpdate()
		{
		    ChannelSetupDataEx channel;
		    GenParameter[] gspc;
		    //Manually force Load from original storage
		    RequestChannel request = new RequestChannel(key.Server, nodeKey, true);
		    request.RequestService = SetupModel.Instance.RequestService;
		    request.BeginSync();
		    request.GetResults(out channel);
            if (channel != null)
		        UpdateOrgFileStorage(channel);
		    return channel != null;
		}

		/// <summary>
		/// Wraps the plain data in ChannelSetupDataEx before caching, then saves and shows a status
		/// text; null only removes the cache entry and sends nothing.
		/// </summary>
		public void Update(ChannelSetupData channel)
		{
			if (channel != null)
			{
				ChannelSetupDataEx channelEx = new ChannelSetupDataEx(channel);
				SetupCache.Insert(cacheKey, channelEx);
				Update();
				SetupModel.Instance.StatusBarService.ShowText(string.Format("Channel {0} updated", channel.ChannelId));
			}
			else
				SetupCache.Remove(cacheKey);
		}

		/// <summary>
		/// Acts only on AllFine results. The pending server request recorded for cacheKey is
		/// cleared before the results are read, and a nonzero error code throws. A returned channel
		/// gets DistributeGenericParameters before caching.
		/// </summary>
		private void request_FinishedEvent(Request request)
		{
			RequestChannel requestChannel = (RequestChannel)request;
			if (requestChannel.FinishedResult == Request.FinishedResults.AllFine)
			{
				SetupModel.Instance.ClearServerrequest(cacheKey);
				ChannelSetupDataEx channel;

				ServerFeedBack fb = requestChannel.GetResults(out channel);
				if (fb.ErrorCode != 0)
					throw new ApplicationException("Load Channel returned error: " + fb.ErrorText);
				if (channel != null)
				{
					channel.DistributeGenericParameters();
					SetupModel.Instance.StatusBarService.ShowText(string.Format("Channel {0} loaded ", channel.ChannelId));
						  SetupCache.Insert(cacheKey, channel);
					
				}
				else
				{
					// Fallback when no channel came back: without a safety system and with the
					// server not connected, a second request with the from-server flag set is
					// made, and its result goes to SetupCache.Insert whether or not it is null.
					if (!SetupModel.Instance.ConnectionService.IsSafetySystem)
					{
						if (!SetupModel.Instance.IsConnected(key.Server))
						{
							RequestChannel request1 = new RequestChannel(key.Server, nodeKey, true);
							request1.RequestService = SetupModel.Instance.RequestService;
							request1.BeginSync();
							fb = request1.GetResults(out channel);
							if (fb.ErrorCode != 0)
								throw new ApplicationException("Load Channel returned error: " + fb.ErrorText);
							if (channel != null)
								channel.DistributeGenericParameters();
							SetupCache.Insert(cacheKey, channel);
						}
					}
				}
			}
		}

		private void UpdateOrgFileStorage(ChannelSetupDataEx channel)
		{
			WServerHeader writeHeader = new WServerHeader(nodeKey);
			writeHeader.W.Database = "OriginalStorage";                     // switches database
			SaveChannelSetup request = new SaveChannelSetup(key.Server, writeHeader.W, nodeKey, channel);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

        internal void UpdateOrgFileStorage()
        {
        	WServerHeader writeHeader = new WServerHeader(nodeKey);
        	writeHeader.W.Database = "OriginalStorage";                     // switches database
        	SaveChannelSetup request = new SaveChannelSetup(key.Server, writeHeader.W, nodeKey, Channel);
        	request.RequestService = SetupModel.Instance.RequestService;
        	request.BeginSync();
        }

		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
				SetupCache.Subscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
			remove
			{
				changed -= value;
				SetupCache.Unsubscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
		}
	}

	/// <summary>
	/// Loads and saves the channel list of a node. It builds a PlantTreeProvider for the plant's
	/// top node so that requests can tell machine nodes from other nodes.
	/// </summary>
	public class ChannelListProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ChannelListProvider));
		PlantTreeProvider tree;
		public ChannelListProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
			cacheKey = new CacheKey(typeof(ChannelResource[]), key);
			// The top node has the same "server/database/1" form as PlantKey. The tree is loaded
			// at once if it is not cached, from the server when that server is connected.
			NodeKey topNode = new NodeKey(string.Format("{0}/{1}/{2}", key.Server, key.Database, "1"));
			tree = new PlantTreeProvider(topNode);
			if (!tree.IsLoaded)
				tree.DoSRequest(SetupModel.Instance.IsConnected(key.Server));

		}

		public ChannelResource[] ChannelList 
		{ 
			get { return SetupCache.Get(cacheKey) as ChannelResource[]; } 
		}

		/* implementation of IProvider */

		// Interface Members
		public override bool IsLoaded
		{
			get { return ChannelList != null; }
		}

		/// <summary>
		/// A node found in the tree picks the request form by its node type; a node missing from
		/// the tree falls back to the request without a parent key.
		/// </summary>
		public override void DoSRequest(bool fromserver)
		{
			ServerSetupNode node = tree.GetNode(Key);
			if (node != null)
				DoSRequest(node, fromserver);
			else
			{
				RequestChannelList requestChannelList = 
					new RequestChannelList(key.Server, nodeKey, fromserver);
				requestChannelList.RequestService = SetupModel.Instance.RequestService;
				requestChannelList.BeginSync();
				request_FinishedEvent(requestChannelList);
			}
		}
		internal void DoSRequest(ServerSetupNode node, bool fromserver)
		{
			RequestChannelList requestChannelList;
			// Machine nodes are requested by their own key alone; other nodes also pass their
			// parent key from the tree.
			if (node.NodeType == SetupNodeType.Machine)
				requestChannelList = new RequestChannelList(key.Server, nodeKey, fromserver);
			else
				requestChannelList = new RequestChannelList(key.Server, nodeKey, node.ParentKey, fromserver);
			requestChannelList.RequestService = SetupModel.Instance.RequestService;
			requestChannelList.BeginSync();
			request_FinishedEvent(requestChannelList);
		}
	
		public override void Update()
		{
			SaveChannelList request = new SaveChannelList(key.Server, nodeKey, ChannelList);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
		}

		/// <summary>
		/// Only checks whether a list can be fetched with the from-server flag; nothing is cached
		/// or written.
		/// </summary>
		public override bool OrgUpdate()
		{
			ChannelResource[] resource;
			//Manually force Load from original storage
			RequestChannelList request1 = new RequestChannelList(key.Server, nodeKey, true);
			request1.RequestService = SetupModel.Instance.RequestService;
			request1.BeginSync();
			request1.GetResults(out resource);
			return resource != null;
		}

		/// <summary>
		/// Caches the new list and saves it back at once through Update.
		/// </summary>
		internal void Update(ChannelResource[] newList)
		{
			SetupCache.Insert(cacheKey, newList);
			Update();
		}

		/// <summary>
		/// fb stays null when the request did not finish AllFine, so the log line in that branch
		/// carries an empty error text.
		/// </summary>
		private void request_FinishedEvent(Request request)
		{
			RequestChannelList requestChannelList = (RequestChannelList)request;

			ServerFeedBack fb =null;

			if (requestChannelList.FinishedResult == Request.FinishedResults.AllFine)
			{
				ChannelResource[] channelList;

				fb = requestChannelList.GetResults(out channelList);

				if (fb.ErrorCode != 0)
					throw new ApplicationException("Load ChannelList returned error: " + fb.ErrorText);


				if (!SetupModel.Instance.ConnectionService.IsSafetySystem)
				{
					// Retry with the from-server flag, chosen exactly as in DoSRequest; a node
					// missing from the tree is treated like a machine node.
					if (channelList == null && !SetupModel.Instance.IsConnected(key.Server))
					{
						ServerSetupNode node = tree.GetNode(Key);
						RequestChannelList request1;
						if (node == null || node.NodeType == SetupNodeType.Machine)
							request1 = new RequestChannelList(key.Server, nodeKey, true);
						else
							request1 = new RequestChannelList(key.Server, nodeKey, node.ParentKey, true);
						request1.RequestService = SetupModel.Instance.RequestService;
						request1.BeginSync();
						fb = request1.GetResults(out channelList);
						// An error whose text equals this literal does not throw, so the method
						// goes on with whatever list came back.
						if (fb != null && fb.ErrorCode != 0 && fb.ErrorText != "The plant with the name <{0}> does not exist in the system.")
							throw new ApplicationException("Load ChannelList returned error: " + fb.ErrorText);
					}
				}
				// A list that arrives is cached and immediately saved back to the server through
				// Update.
				if (channelList != null)
				{
					SetupCache.Insert(cacheKey, channelList);
					Update();
				}
			}
			else	
				log.Error("Error when requesting ChannelList (" + key.ToString() + "): " + (fb != null ? fb.ErrorText : ""));

		}

		/// <summary>
		/// Same subscription pattern as the other providers: attaching a handler also ties Updated
		/// to this list's cache entry.
		/// </summary>
		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
				SetupCache.Subscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
			remove
			{
				changed -= value;
				SetupCache.Unsubscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
		}
	}
}
