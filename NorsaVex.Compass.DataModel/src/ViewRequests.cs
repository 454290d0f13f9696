/*
 * Wraps single calls to the about, classic view, log view and plot web services as Request
 * subclasses, so each call is prepared, run and read back in separate steps. Each constructor
 * stores the call's arguments and creates a service proxy whose Url is passed through
 * GlobalSettings.GetServiceUrl and replaced by its result. In most classes DoRequest makes the
 * remote call and keeps the return value and out parameters in fields, and GetResults hands those
 * fields back; results reflect only the latest DoRequest and are null or zero before it has run.
 * PlantInfo instead calls the server from a property, and GetTrafficDelta keeps per-database
 * status in static fields shared by every instance, so each poll sends back the status the server
 * last reported.
 */
using System;
using NorsaVex.Compass.ClassicViewServer;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass
{
	/// <summary>
	/// Request of AboutServer  info
	/// </summary>
	public class AboutInfo:Request
	{
		/// <summary>
		/// Filled by DoRequest from the info call's out parameters and read back through
		/// GetResults.
		/// </summary>
		string xplBuildId;
		string licenceXpl;
		double serverTime;
		
        /// <summary>
        /// The string returned by the info call itself.
        /// </summary>
        string retVal;
		AboutServer.AboutServer request;
		
		public AboutInfo()
		{
			request = new AboutServer.AboutServer();
			// GetServiceUrl receives the proxy's built-in Url and its result replaces it; every
			// request class here sets up its proxy this way before any call.
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		
		protected override void DoRequest()
		{
			// Time zone, correction, summer time, mode, demo and network values are received into
			// these locals and are lost when DoRequest returns; only build id, licence and server
			// time are kept in fields.
			string TimeZoneString="";
			int CorrectionMinutes = 0;
			int SummerTimeHours = 0;
			int serverMode=0;
			int Demomode=0;
			int Network = 0;
			
			retVal = request.info(out xplBuildId,out licenceXpl,out serverTime,out TimeZoneString,
			                      out CorrectionMinutes,out SummerTimeHours,out serverMode,out Demomode, out Network);
		}
		
		/// <summary>
		/// Returns the info call's string and copies out the three kept values; all are null or
		/// zero until DoRequest has run.
		/// </summary>
		public string GetResults(out string XplBuildId,out string LicenceXpl,out double ServerTime)
		{
			XplBuildId = xplBuildId;
			LicenceXpl = licenceXpl;
			ServerTime = serverTime;
			return retVal;
		}		       
	}
	
	/// <summary>
	/// Request to the ClassicViewServer
	/// </summary>
	public class RequestClassicView:Request
	{
		/// <summary>
		/// Key of the view asked for; traffic positions arrive as an out parameter of the same
		/// call.
		/// </summary>
		string key;
		TrafficPosition [] trafficList;
		
		VectorDrawing retVal;
		classic request;
		public RequestClassicView(string key)
		{
			this.key = key;
			request = new classic();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		
		protected override void DoRequest()
		{
			// The drawing comes back as the return value and the traffic list through the out
			// parameter; both stay in fields until GetResults.
			retVal = request.GetView(key, out trafficList);
		}
		
		public VectorDrawing GetResults(out TrafficPosition[] trafficList)
		{
			trafficList = this.trafficList;
			return retVal;
		}
	}
	
	/// <summary>
	/// Request of LogViewServer  GetMachineState
	/// </summary>
	public class GetMachineState: Request
	{
		 string[] keys;
		 LogViewServer.CurMachineState[] retVal;
		 LogViewServer.LogViewServer request;
		 public GetMachineState(string[] keys)
		 {
		 	this.keys = keys;
		 	request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		 }
		 protected override void DoRequest()
		 {
			// Keys go to the server unchanged; one CurMachineState array comes back.
			retVal = request.GetMachineState(keys);
		 }
		 public LogViewServer.CurMachineState[] GetResults()
		 {
			return retVal;
		 }
	}
	
	/// <summary>
	/// Request of LogViewServer  GetTraffic
	/// </summary>
	public class GetTraffic: Request
	{
		 string[] keys;
		 int level;
		 double since;
		 LogViewServer.NodeState[] retVal;
		 LogViewServer.LogViewServer request;
		 public GetTraffic(string[] keys, int level, double since )
		 {
		 	this.keys = keys;
		 	this.level = level;
		 	this.since = since;
		 	request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		 }
		 protected override void DoRequest()
		 {
			// Keys, level and since are forwarded unchanged; the node states are stored as
			// returned, possibly null.
			retVal = request.GetTraffic(keys, level, since);
		 }
		 public LogViewServer.NodeState[] GetResults()
		 {
			return retVal;
		 }
	}
	
	/// <summary>
	/// Reads one plant's state on demand through PlantState; DoRequest is empty, so running this
	/// request makes no remote call.
	/// </summary>
	public class PlantInfo:Request
	{
		LogViewServer.LogViewServer request;
		String db = String.Empty;
		public PlantInfo(String plantkey)
		{
			db = plantkey;
			request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		/// <summary>
		/// Every read makes a fresh GetTraffic call for the stored key alone with level 0 and since
		/// 0 and wraps the first node state in NodeStateEx. It returns null when the reply is null
		/// or empty, and nothing is cached, so two reads mean two calls.
		/// </summary>
		public DataModel.NodeStateEx PlantState{
			get{
				LogViewServer.NodeState[] res=request.GetTraffic(new string[ 1]{db},0,0);
				if (res != null && res.Length > 0){
					return new DataModel.NodeStateEx(res[0]);
				}
				return null;
			}
		}
		protected override void DoRequest(){}
	}
		
	/// <summary>
	/// Polls the log view server for changes since the last reported status of each database and
	/// turns the reply into plant nodes, change lists and node states.
	/// </summary>
	public class GetTrafficDelta: Request
	{
		/// <summary>
		/// Last status per database, shared by all instances across polls. DoRequest rebuilds it to
		/// hold just the databases of the current request, so a database left out of one poll loses
		/// its status and is sent as new the next time.
		/// </summary>
		static private System.Collections.ArrayList deltaStatusList = new System.Collections.ArrayList();
		/// <summary>
		/// Sticky flag shared by all instances: set once any reply asks for initialization, cleared
		/// only by ResetInitializeRequested.
		/// </summary>
		static private bool initializeRequested = false;
		 string[] databases;
		 LogViewServer.NodeState[] nodeStates;
		 LogViewServer.LogViewServer request;
		 
		 /// <summary>
		 /// Per-instance outputs: a plant node for each requested database, the names whose status
		 /// changed, and the names whose plantEnable flag flipped.
		 /// </summary>
		 System.Collections.ArrayList disabledDatabases = new System.Collections.ArrayList();
		 System.Collections.ArrayList needUpdateDatabases = new System.Collections.ArrayList();
		 System.Collections.Generic.List<string> dataAqusitionStatusChanged = new System.Collections.Generic.List<string>();
		 
		 public GetTrafficDelta(string[] databases )
		 {
		 	this.databases = databases;
		 	request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		 }

		 	/// <summary>
		 	/// Get data of one database by its key.
		 	/// </summary>
		 LogViewServer.DeltaStatus getDeltaStatus(string database)
		 {
		 	// Linear search of the shared list by database name. When the name is absent, a new
		 	// status with initialize set is returned but not added to the list; a first poll for a
		 	// database sends such a status.
		 	foreach(LogViewServer.DeltaStatus d in deltaStatusList)
		 	{
		 		if (d.database == database)
		 		{
		 			return d;
		 		}
		 	}
		 	LogViewServer.DeltaStatus ds = new LogViewServer.DeltaStatus();
		 	ds.initialize = true;
		 	ds.database = database;
		 	return ds;
		 }
		 
		 /// <summary>
		 /// True when the database needs updating: the new status asks for initialization, the
		 /// newest alarm date or acknowledge time grew, or the newest alarm number, active count or
		 /// active alarm number range differs. Example: old maxAlarmNo 17 and new 18 gives true; a
		 /// smaller maxAlarmDate alone gives false.
		 /// </summary>
		 bool CompareStatus(LogViewServer.DeltaStatus oldstatus, LogViewServer.DeltaStatus newStatus)
		 {
		 	return newStatus.initialize
					|| oldstatus.maxAlarmDate < newStatus.maxAlarmDate
					|| oldstatus.maxAlarmNo != newStatus.maxAlarmNo
					|| oldstatus.maxAckTime  <  newStatus.maxAckTime 
					|| oldstatus.activeCount != newStatus.activeCount
					|| oldstatus.activeMaxAlarmNo != newStatus.activeMaxAlarmNo    
					|| oldstatus.activeMinAlarmNo != newStatus.activeMinAlarmNo;

		 }
		 		 
		 		 /// <summary>
		 		 /// Set data of one database by its key.
		 		 /// </summary>
		 void setDeltaStatus(LogViewServer.DeltaStatus    deltaStatus)
		 {
		 	// Replaces the entry with the same database name in place; a status whose database is
		 	// not in the list is not stored.
		 	for(int i=0;i<deltaStatusList.Count;i++)
		 	{
		 		if (((LogViewServer.DeltaStatus)deltaStatusList[i]).database == deltaStatus.database)
		 		{
		 			deltaStatusList[i] = deltaStatus;
		 			return;
		 		}
		 	}
		 }

		 
		 /// <summary>
		 /// One poll in three passes: rebuild and send the status list, compare each returned
		 /// status with the one sent, then build plant nodes and node states from the reply.
		 /// </summary>
		 protected override void DoRequest()
		 {
		 	System.Collections.ArrayList newDeltaStatusList = new System.Collections.ArrayList();

			// These two outputs are replaced on each poll; the plantEnable list is created with
			// the instance and only appended to below.
			disabledDatabases = new System.Collections.ArrayList();
			needUpdateDatabases = new System.Collections.ArrayList();

		 	
		 	// Each requested database adds its stored status or a fresh initialize status, in
		 	// request order; a name repeated in databases adds a repeated entry.
		 	foreach(String d in databases)
		 	{
		 		newDeltaStatusList.Add( getDeltaStatus(d));
		 	}
		 	// The rebuilt list replaces the shared one before the call, so the lookups and
		 	// setDeltaStatus below see exactly the statuses just sent.
		 	deltaStatusList = newDeltaStatusList;
		 	LogViewServer.DeltaStatus[] statusArray = (LogViewServer.DeltaStatus[])deltaStatusList.ToArray(typeof(LogViewServer.DeltaStatus));
		 	// The server receives all statuses in one call and answers with one TrafficDelta per
		 	// database it reports on.
		 	LogViewServer.TrafficDelta[] trafficDeltaArray = request.GetTrafficDelta(statusArray);
			int trafficCount = 0;

			foreach(LogViewServer.TrafficDelta trafficDelta in trafficDeltaArray)
			{
				// The baseline is the status sent for this database, or a fresh initialize status
				// if the reply names a database that was not sent; it is read before
				// setDeltaStatus overwrites it.
				LogViewServer.DeltaStatus old = getDeltaStatus(trafficDelta.newDeltaStatus.database);

				// The OR keeps the shared flag set once any reply has requested initialization.
				initializeRequested = initializeRequested || trafficDelta.newDeltaStatus.initialize; 
				
				if (CompareStatus(old,trafficDelta.newDeltaStatus))
				{
			 		needUpdateDatabases.Add(trafficDelta.newDeltaStatus.database);
				}
				if (old.plantEnable != trafficDelta.newDeltaStatus.plantEnable)
				{
					dataAqusitionStatusChanged.Add(trafficDelta.newDeltaStatus.database);
				}
				// Stores the reply so the next poll sends it back as the baseline.
				setDeltaStatus(trafficDelta.newDeltaStatus);
				if (trafficDelta.trafficChanges != null)
				{
					// Traffic changes are counted first so nodeStates can be sized exactly before
					// the last pass fills it.
					trafficCount += trafficDelta.trafficChanges.Length;
				}		       
			}
			
			nodeStates = new LogViewServer.NodeState[trafficCount];			
			int n = 0;
			
			// One Plant node per requested database, whether or not the server answered for it.
			foreach(string database in databases)
			{
				bool found = false;
				LogViewServer.PlantTreeNode plantTreeNode = new LogViewServer.PlantTreeNode();
				LogViewServer.DeltaStatus deltaStatus = null;
				// If several replies name the same database, the last one wins.
				foreach(LogViewServer.TrafficDelta trafficDelta in trafficDeltaArray)
				{
					if (trafficDelta.newDeltaStatus.database != null)
					{
						if (database == trafficDelta.newDeltaStatus.database)
						{
							found = true;
							deltaStatus = trafficDelta.newDeltaStatus;
						}
					}
				}
				plantTreeNode.kind = LogViewServer.NodeType.Plant;
				plantTreeNode.nodeName ="";
				plantTreeNode.plantNode = new LogViewServer.PlantNode();
				// A database without a reply is marked disabled and not passive; otherwise passive
				// mirrors the reply's plantEnable.
				plantTreeNode.plantNode.disabled = !found;
				// Example: with ServerName srv and database db1 the key is srv/db1/1.
				plantTreeNode.nodeKey = GlobalSettings.ServerName + "/" + database + "/1";
				plantTreeNode.plantNode.passive= found?deltaStatus.plantEnable:false;
				disabledDatabases.Add(plantTreeNode);
			}
			
			// Flattens all traffic changes in reply order into nodeStates; each entry is enabled
			// and carries only the node key and the three alarm flags of its change.
			foreach(LogViewServer.TrafficDelta trafficDelta in trafficDeltaArray)
			{
				if (trafficDelta.trafficChanges != null)
				{
					foreach(LogViewServer.TrafficChange trafficChange in trafficDelta.trafficChanges)
					{
						nodeStates[n] = new LogViewServer.NodeState();
						nodeStates[n].nodeKey = trafficChange.nodeKey;
						nodeStates[n].enable = true;
						nodeStates[n].alertAlarm = trafficChange.alertAlarm;
						nodeStates[n].dangerAlarm = trafficChange.dangerAlarm;
						nodeStates[n].systemAlarm = trafficChange.systemAlarm;
						n++;
					}
				}
			}	       
		 }

		 /// <summary>
		 /// Hands out the instance's own lists and array, not copies, so changes made by the caller
		 /// reach this request's state.
		 /// </summary>
		 public LogViewServer.NodeState[] GetResults(out System.Collections.ArrayList disabledDB,out System.Collections.ArrayList needUpdataDB,out System.Collections.Generic.List<string> dataAqusitionStatus)
		 {
			disabledDB = disabledDatabases;
			needUpdataDB = needUpdateDatabases;
			dataAqusitionStatus = dataAqusitionStatusChanged;
			return nodeStates;
		 }
		 /// <summary>
		 /// static property -- true then GetTrafficDelta is called for the first time
		 ///                    or after initialize-request (e.g. after changes in setup-data)
		 /// </summary>
		 static public bool InitializeRequested
		 {
		 	// Reflects every poll since the last reset, made by any instance.
		 	get{ return initializeRequested;}
		 }
		 /// <summary>
		 /// after initialization is satisfied with the results
		 /// </summary>
		 static public void ResetInitializeRequested()
		 {
		 	// Clears the flag for all instances; the next reply that asks for initialization sets
		 	// it again.
		 	initializeRequested = false;
		 }
	}

	


	
	/// <summary>
	/// Request of LogViewServer  GetTree
	/// </summary>
	public class GetTree: Request
	{
		 public readonly string[] Keys;
		 public readonly int Level;
		 double since;
		 LogViewServer.PlantTreeNode[] retVal;
		 LogViewServer.LogViewServer request;
		 public GetTree(string[] Keys, int Level, double since )
		 {
		 	this.Keys = Keys;
		 	this.Level = Level;
		 	this.since = since;
		 	request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		 }

		 protected override void DoRequest()
		 {
			// Keys, level and since are forwarded unchanged.
			retVal = request.GetTree(Keys, Level,since);
		 }
		 /// <summary>
		 /// Drops nodes of kind DoNotExist and stores the filtered array back, so a second call
		 /// returns the same result. If DoRequest has not filled retVal, the foreach over a null
		 /// array throws NullReferenceException.
		 /// </summary>
		 public LogViewServer.PlantTreeNode[] GetResults()
		 {
		 	System.Collections.ArrayList list1 = new System.Collections.ArrayList();
		 	foreach(LogViewServer.PlantTreeNode node in retVal)
		 	{
		 		if (node.kind != LogViewServer.NodeType.DoNotExist)
		 		{
		 			list1.Add(node);
		 		}
		 	}
		 	retVal = (LogViewServer.PlantTreeNode[])list1.ToArray(typeof(LogViewServer.PlantTreeNode));
			return retVal;
		 }
	}

	/// <summary>
	/// Request of LogViewServer  GetLogViewData
	/// </summary>
	public class GetLogViewData: Request
	{
		/// <summary>
		/// The handle, the three get flags and the filters are forwarded unchanged to the server.
		/// </summary>
		string oldHandle;
		bool getAlarms;
		bool getSetupLogs;
		bool getNotes;
		LogViewServer.Filters filters;
		double timeOfAnswer;
		LogViewServer.AlarmItem[] alarmItems;
		int totalNoOfAlarms;
		LogViewServer.SetupLogItem[] setupLogItems;
		int totalNoOfSetupLogs;
		LogViewServer.NoteItem[] noteItems;
		int totalNoOfNotes;
		bool retVal;
		LogViewServer.LogViewServer request;
		 public GetLogViewData(string oldHandle,bool getAlarms, bool getSetupLogs,bool getNotes,
 			LogViewServer.Filters filters)
		 {
		 	this.oldHandle = oldHandle;
		 	this.getAlarms = getAlarms;
		 	this.getSetupLogs = getSetupLogs;
		 	this.getNotes = getNotes;
		 	this.filters = filters;
		 	request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		 }

		 protected override void DoRequest()
		 {
			// The bool result and all seven out values, the item arrays and their totals, are kept
			// in fields for GetResults.
			retVal = request.GetLogViewData(oldHandle,getAlarms, getSetupLogs,getNotes,filters, 
 			out  timeOfAnswer, out  alarmItems, out  totalNoOfAlarms, 
 			out  setupLogItems, out  totalNoOfSetupLogs, 
 			out  noteItems, out  totalNoOfNotes) ;
		 }
		 public bool GetResults(out double timeOfAnswer, out LogViewServer.AlarmItem[] alarmItems, out int totalNoOfAlarms, 
 			out LogViewServer.SetupLogItem[] setupLogItems, out int totalNoOfSetupLogs, 
 			out LogViewServer.NoteItem[] noteItems, out int totalNoOfNotes)
		 {
		 	timeOfAnswer = this.timeOfAnswer;
		 	alarmItems = this.alarmItems;
		 	totalNoOfAlarms = this.totalNoOfAlarms;
		 	setupLogItems = this.setupLogItems; 
		 	totalNoOfSetupLogs = this.totalNoOfSetupLogs;
		 	noteItems = this.noteItems;
		 	totalNoOfNotes = this.totalNoOfNotes; 
			return retVal;
		 }
	}
	/// <summary>
	/// Request of LogViewServer  AcknowledgeAlarms
	/// </summary>
	public class AcknowledgeAlarms: Request
	{
		LogViewServer.AcknFromOneDB[] alarmsToAckn;
		private System.Collections.ArrayList dbList = new System.Collections.ArrayList();
		/// <summary>
		/// Alarm numbers gathered for one database, at most 1000 per entry.
		/// </summary>
		private class DbInfo
		{
			public string database;
			public System.Collections.ArrayList alarmNos; 
		}
		
		int retVal;
		LogViewServer.LogViewServer request;
		
		public AcknowledgeAlarms()
		{
			request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		
		/// <summary>
		/// Groups alarms by database in entries of at most 1000 numbers. When the entry for a
		/// database is full, a new entry for the same database is started, so only one of its
		/// entries is open at a time; the 1001st alarm for db1 opens a second db1 entry. Repeated
		/// alarm numbers are kept.
		/// </summary>
		public void AddAlarm( string database, int alarmNo)
		{
			bool dbExists = false;
			foreach(DbInfo d in dbList)
			{
				if (d.database == database && d.alarmNos.Count < 1000)
				{
					d.alarmNos.Add(alarmNo);
					dbExists = true;
				}
			}
			if (!dbExists)
			{
				DbInfo d = new DbInfo();
				d.database = database;
				d.alarmNos = new System.Collections.ArrayList();
				d.alarmNos.Add(alarmNo);
				dbList.Add(d);
			}
		}
		protected override void DoRequest()
		{
			// Reset first so a rerun does not add to an earlier total.
			retVal = 0;
			// One server call per entry, each carrying a single database's batch of at most 1000
			// numbers; the counts returned by the calls are summed.
			for(int i=0;i<dbList.Count;i++)
			{ 
				alarmsToAckn = new LogViewServer.AcknFromOneDB[1];  
				alarmsToAckn[0] = new LogViewServer.AcknFromOneDB();
				alarmsToAckn[0].database = ((DbInfo)dbList[i]).database;
				alarmsToAckn[0].alarmNos = new int[((DbInfo)dbList[i]).alarmNos.Count];
				for(int n=0;n<((DbInfo)dbList[i]).alarmNos.Count;n++)
				{
				// Unboxes each stored number from the ArrayList into the int array sent to the
				// server.
				alarmsToAckn[0].alarmNos[n] = (int)((DbInfo)dbList[i]).alarmNos[n];
				}
			    retVal+= request.AcknowledgeAlarms(alarmsToAckn);		
			}
		}
		public 	int GetResults()
		{
			return retVal;
		}
	}
	
	/// <summary>
	/// Request of LogViewServer  GetAncestors
	/// </summary>
	public class GetAncestors: Request
	{
		string key;
		string[] retVal;
		LogViewServer.LogViewServer request;
		public GetAncestors(string key)
		{
			this.key = key;
			request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			retVal = request.GetAncestors( key);
		}
		public string[] GetResults()
		{
			return retVal;
		}
	}
	/// <summary>
	/// Request of LogViewServer   FindNodes 
	/// </summary>
	public class FindNodes: Request
	{
		string[] databases;
		string searchString;
		LogViewServer.PlantTreeNode[] retVal;
		LogViewServer.LogViewServer request;
		public FindNodes(string[] databases, string searchString)
		{
			this.databases = databases;
			this.searchString = searchString;
			request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			retVal = request.FindNodes(databases, searchString);
			
		}
		public LogViewServer.PlantTreeNode[] GetResults()
		{
			return retVal;
		}
	}
		

	/// <summary>
	/// Request of LogViewServer  ChangeNotes
	/// </summary>
	public class ChangeNotes:Request
	{
		LogViewServer.ChangeNotesOneDB[] notesToChange;
		private System.Collections.ArrayList dbList = new System.Collections.ArrayList();
		private class DbInfo
		{
			public string database;
			public System.Collections.ArrayList changeNotes; 
		}
		
		int retVal;
		LogViewServer.LogViewServer request;
		
		public ChangeNotes()
		{
			request = new LogViewServer.LogViewServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		
		/// <summary>
		/// Groups notes by database with no size limit, so all notes for one database end up in a
		/// single entry.
		/// </summary>
		public void AddChangeNote(string database, LogViewServer.OneChangeNote oneChangeNote )
		{
			bool dbExists = false;
			foreach(DbInfo d in dbList)
			{
				if (d.database == database)
				{
					d.changeNotes.Add(oneChangeNote);
					dbExists = true;
				}
			}
			if (!dbExists)
			{
				DbInfo d = new DbInfo();
				d.database = database;
				d.changeNotes = new System.Collections.ArrayList();
				d.changeNotes.Add(oneChangeNote);
				dbList.Add(d);
			}
		}
		protected override void DoRequest()
		{
			// All databases go to the server together in a single ChangeNotes call, in the order
			// they were first added.
			notesToChange = new LogViewServer.ChangeNotesOneDB[dbList.Count];
			for(int i=0;i<dbList.Count;i++)
			{ 
				notesToChange[i] = new LogViewServer.ChangeNotesOneDB();
				notesToChange[i].database = ((DbInfo)dbList[i]).database;
				notesToChange[i].changeNotes = new LogViewServer.OneChangeNote[((DbInfo)dbList[i]).changeNotes.Count];
				for(int n=0;n<((DbInfo)dbList[i]).changeNotes.Count;n++)
				{
				notesToChange[i].changeNotes[n] = (LogViewServer.OneChangeNote)((DbInfo)dbList[i]).changeNotes[n];
				}
			}
			retVal = request.ChangeNotes(notesToChange);
		}
		public 	int GetResults()
		{
			return retVal;
		}

	}
	/// <summary>
	/// Request of PlotServer  GetPlotData
	/// </summary>
	public class GetPlotData: Request
	{
		/// <summary>
		/// Key, time range, resolution, max and adjust direction are forwarded unchanged; the
		/// remaining fields receive the call's out parameters.
		/// </summary>
		string key;
		double startTicks; 
		double endTicks; 
		PlotServer.Resolution resolution;
		int max; 
		PlotServer.BufferAdjust adjustDirection; 
		PlotServer.CPoint[]  cPoints;
		PlotServer.Profile[] profList;
		PlotServer.Dut[]  dutList;
		PlotServer.Di[]  diList;
		PlotServer.Mst[]  mstList;
		PlotServer.SpectrumInfo specInfo;
		PlotServer.RuCdInfo rucdInfo;
		
 		PlotServer.Point[] retVal;
		PlotServer.PlotServer request;
		public GetPlotData(string key, double startTicks,double  endTicks, PlotServer.Resolution resolution, 
 			int max, PlotServer.BufferAdjust adjustDirection)
		{
			this.key=key; 
			this.startTicks = startTicks;
			this.endTicks = endTicks;
			this.resolution = resolution;
			this.max = max;
			this.adjustDirection = adjustDirection;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// Points come back as the return value; control points, profiles, the other lists and
			// the spectrum and RuCd info arrive as out parameters and are stored for GetResults.
			retVal = request.GetPlotData(key,  startTicks,  endTicks,  resolution,  max,  adjustDirection,  
 			out cPoints, out profList, out dutList, out diList, out mstList, out specInfo, out rucdInfo );
		}
		/// <summary>
		/// Copies the stored out values to the caller and returns the points; all are null until
		/// DoRequest has run.
		/// </summary>
		public PlotServer.Point[] GetResults(out PlotServer.CPoint[]  cPoints, out PlotServer.Profile[] profList, 
			out PlotServer.Dut[]  dutList, out PlotServer.Di[]  diList, out PlotServer.Mst[]  mstList, 
			out PlotServer.SpectrumInfo specInfo, out PlotServer.RuCdInfo rucdInfo)
		{
			cPoints = this.cPoints;
			profList = this.profList; 		
			dutList = this.dutList; 		
			diList = this.diList; 		
			mstList = this.mstList; 		
			specInfo = this.specInfo; 		
			rucdInfo = this.rucdInfo; 		
			return retVal;
		}
	}

	/// <summary>
	/// Request of PlotServer  GetArrayTimes
	/// </summary>
	public class GetArrayTimes: Request
	{
		string key;
		double startTicks;
		double endTicks; 
		/// <summary>
		/// Passed to the server with max; the request keeps no other use of it.
		/// </summary>
		int numberOfPlotSteps; 
		int max;

		double[] timeStamps;
		PlotServer.PlotServer request;
		/// <summary>
		/// create a GetArrayTimes request
		/// </summary>
		/// <param name="key">measuring point</param>
		/// <param name="startTicks">start time</param>
		/// <param name="endTicks">end time</param>
		/// <param name="numberOfPlotSteps"></param>
		/// <param name="max">maximum number of items to get</param>
		public GetArrayTimes(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max)
		{
			this.key=key; 
			this.startTicks = startTicks;
			this.endTicks = endTicks;
			this.numberOfPlotSteps = numberOfPlotSteps;
			this.max = max;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// The time stamps are stored as returned by the server.
			timeStamps = request.GetArrayTimes( key,  startTicks,  endTicks,  numberOfPlotSteps,  max);
		}
		public double[] GetResults()
		{
			return timeStamps;
		}
	}
	/// <summary>
	/// Request of PlotServer  GetEvents
	/// </summary>
	public class GetPlotEvents: Request
	{
		string key;
		double startTicks; 
		double endTicks; 
		int numberOfPlotSteps; 
		int max;
		PlotServer.CPoint[]  cPoints;
		PlotServer.Profile[] profList;
		PlotServer.Dut[]  dutList;
		PlotServer.Di[]  diList;
		PlotServer.Mst[]  mstList;
		PlotServer.SpectrumInfo specInfo;
		PlotServer.RuCdInfo rucdInfo;
 		PlotServer.Point[] retVal;
		PlotServer.PlotServer request;
		/// <summary>
		/// create a GetEvents request
		/// </summary>
		/// <param name="key">measuring point</param>
		/// <param name="startTicks">start time</param>
		/// <param name="endTicks">end time</param>
		/// <param name="numberOfPlotSteps"></param>
		/// <param name="max">maximum number of items to get</param>
		public GetPlotEvents(string key, double startTicks, double endTicks, int numberOfPlotSteps, int max)
		{
			this.key=key; 
			this.startTicks = startTicks;
			this.endTicks = endTicks;
			this.numberOfPlotSteps = numberOfPlotSteps;
			this.max = max;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// Same out shape as GetPlotData, but the server is asked by plot step count and max
			// instead of resolution and adjust direction.
			retVal = request.GetEvents( key,  startTicks,  endTicks,  numberOfPlotSteps,  max,  
 			out cPoints, out profList, out dutList, out diList, out mstList, out specInfo, out rucdInfo );
		}
		/// <summary>
		/// Copies the stored out values to the caller and returns the points; all are null until
		/// DoRequest has run.
		/// </summary>
		public PlotServer.Point[] GetResults(out PlotServer.CPoint[]  cPoints, out PlotServer.Profile[] profList, 
			out PlotServer.Dut[]  dutList, out PlotServer.Di[]  diList, out PlotServer.Mst[]  mstList, 
			out PlotServer.SpectrumInfo specInfo, out PlotServer.RuCdInfo rucdInfo)
		{
			cPoints = this.cPoints;
			profList = this.profList; 		
			dutList = this.dutList; 		
			diList = this.diList; 		
			mstList = this.mstList; 		
			specInfo = this.specInfo; 		
			rucdInfo = this.rucdInfo; 		
			return retVal;
		}
	}
	
	/// <summary>
	/// Request of PlotServer  GetEventsSet
	/// </summary>
	public class GetPlotEventsSet: Request
	{
		/// <summary>
		/// queries for which events are asked
		/// </summary>
		public readonly PlotServer.Query[] queries;
		/// <summary>
		/// One union result per entry of the server's reply, stored as returned.
		/// </summary>
		PlotServer.PlotAllUnion[] retVal; 
		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetEventsSet request
		/// </summary>
		/// <param name="queries">measuring points for which events are asked</param>
		public GetPlotEventsSet(PlotServer.Query[] queries)
		{
			this.queries = queries;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// All queries go to the server in one GetEventsSet call.
			retVal = request.GetEventsSet(queries);
		}
		public PlotServer.PlotAllUnion[] GetResults()
		{
			return retVal;
		}
	}

 	/// <summary>
	/// Request of PlotServer  GetSpectrumLimits
	/// </summary>
	public class RequestSpectrumLimits: Request
	{
		/// <summary>
		/// measuring points for which spectrum limits are asked
		/// </summary>
		public readonly string[] Keys;
		/// <summary>
		/// Limits per key, stored as returned.
		/// </summary>
		PlotServer.SpectrumLimits[] limits;
		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetSpectrumLimits request
		/// </summary>
		/// <param name="keys">measuring points for which spectrum limits are asked</param>
		public RequestSpectrumLimits(string[] keys)
		{
			Keys = keys;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// All keys go to the server in one GetSpectrumLimits call.
			limits = request.GetSpectrumLimits(Keys);
		}
		public PlotServer.SpectrumLimits[] GetResults()
		{
			return limits;
		}
	}
	
	/// <summary>
	/// Request of PlotServer  GetScalarLimits
	/// </summary>
	public class RequestScalarLimits: Request
	{
		/// <summary>
		/// measuring points for which scalar limits are asked
		/// </summary>
		public readonly string[] Keys;
		/// <summary>
		/// Limits per key, stored as returned.
		/// </summary>
		PlotServer.ScalarLimits[] limits;
		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetScalarLimits request
		/// </summary>
		/// <param name="keys">measuring points for which scalar limits are asked</param>
		public RequestScalarLimits(string[] keys)
		{
			Keys = keys;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// All keys go to the server in one GetScalarLimits call.
			limits = request.GetScalarLimits(Keys);
		}
		public PlotServer.ScalarLimits[] GetResults()
		{
			return limits;
		}
	}


	/// <summary>
	/// Request of PlotServer  GetLastMeasurementSet
	/// </summary>
	public class GetLastMeasurementSet: Request
	{
		/// <summary>
		/// queries for which the last measurement is asked
		/// </summary>
		 public readonly string[] Keys;
		 /// <summary>
		 /// Last points as returned by the server for Keys.
		 /// </summary>
		 PlotServer.Point[] retVal;
 		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetLastMeasurementSet request
		/// </summary>
		/// <param name="Keys">measuring points for which last measurement is asked</param>
		public GetLastMeasurementSet(string[] Keys)
		{
			this.Keys = Keys;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// All keys go to the server in one GetLastMeasurementSet call.
			retVal = request.GetLastMeasurementSet(Keys);
		}
		public PlotServer.Point[] GetResults()
		{
			return retVal;
		}
	}
	
	/// <summary>
	/// Request of PlotServer  GetLastTimeSet
	/// </summary>
	public class GetLastMeasTimeSet: Request
	{
		/// <summary>
		/// queries with keys and kinds for which the last time is asked
		/// </summary>
		public readonly PlotServer.KeyAndKind[] KeysEx;
		/// <summary>
		/// Last times as returned by the server for KeysEx.
		/// </summary>
		double[] retVal;
		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetLastTimeSet request
		/// </summary>
		/// <param name="KeysEx">keys and kinds for which the last time is asked</param>
		public GetLastMeasTimeSet(PlotServer.KeyAndKind[] KeysEx)
		{
			this.KeysEx = KeysEx;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// The request class is named GetLastMeasTimeSet, but the server method it calls is
			// GetLastTimeSet.
			retVal = request.GetLastTimeSet(KeysEx);
		}
		public double[] GetResults()
		{
			return retVal;
		}
	}
	
	/// <summary>
	/// Request of PlotServer  GetLastTimeEventsSet
	/// </summary>
	public class GetLastEventsSet: Request
	{
		/// <summary>
		/// queries with keys and kinds for which the last time and value are asked
		/// </summary>
		public readonly PlotServer.KeyAndKind[] KeysEx; 
		/// <summary>
		/// Union results as returned by the server for KeysEx.
		/// </summary>
		PlotServer.PlotAllUnion[] retVal;
 		PlotServer.PlotServer request;
		
		/// <summary>
		/// create a GetLastTimeEventsSet request
		/// </summary>
		/// <param name="KeysArr">keys and kinds for which the last events are asked</param>
		public GetLastEventsSet(PlotServer.KeyAndKind[] KeysArr)
		{
			KeysEx = KeysArr;
			request = new PlotServer.PlotServer();
			request.Url = GlobalSettings.GetServiceUrl(request.Url);
		}
		protected override void DoRequest()
		{
			// All key and kind pairs go to the server in one GetLastTimeEventsSet call.
			retVal = request.GetLastTimeEventsSet(KeysEx);
		}
		public PlotServer.PlotAllUnion[] GetResults()
		{
			return retVal;
		}
	}
}
