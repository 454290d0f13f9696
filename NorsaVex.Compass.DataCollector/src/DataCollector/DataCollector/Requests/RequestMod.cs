using NorsaVex.Compass.WebServiceDef.UserService;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Summary description for RequestMod.
	/// </summary>
	public class RequestMod : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="requests"></param>
        /// <param name="server"></param>
        /// <param name="id"></param>
        public RequestMod(string[] requests, string server, string id)
            : base(server)
		{
			request = new UserServer();
            clientID = id;
            // GlobalSettings.GetServiceUrl takes the server first and the URL second. This is the
            // reverse of ConnectorPlugin.Instance.GetServiceURL used by the log view requests.
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
			this.requests = requests;
		}

		/// <summary>
		/// Handles the result messages
		/// </summary>
		public MoDResponse GetResult()
		{
			// Null until DoRequest has run.
			return retVal;
		}
		/// <summary>
		/// gets the requests
		/// </summary>
		public string[] Requests
		{
			get {return requests;}
		}
        /// <summary>
        /// make server request
        /// </summary>
        protected override void DoRequest()
        {
            // The client id is sent with every MoD request, and the response is stored without
            // being checked.
            this.retVal = request.MoDRequest(clientID, requests);
        }
        #region PRIVATE ATTRIBUTES

        private static readonly ILog log = LogManager.GetLogger(typeof(RequestMod));
		private string[] requests;
        private UserServer request;
        private MoDResponse retVal;
        private string clientID = string.Empty;
        #endregion	
	}

    /// <summary>
    ///  Login to the given server
    /// </summary>
    public class DoLogin : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="clientId">Current GUID of the WorkStation</param>
        /// <param name="server">Server to log into</param>
        public DoLogin(string clientId, string server)
            : base(server)
        {
            this.clientId = clientId;

            request = new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Request the servers "Login" service
        /// </summary>
        protected override void DoRequest()
        {
            // The status message is filled through the out parameter in the same call as the login
            // result.
            int retVal = request.Login(clientId, out statusMessage);
            this.retVal = retVal;
        }
        /// <summary>
        /// Handles the result messages
        /// </summary>
        public int GetResults(out UMDMessages statusMessage)
        {
            // Before DoRequest has run, the status message has its default value and the result is
            // 0.
            statusMessage = this.statusMessage;
            return retVal;
        }
        #region Private Attributes
        private string clientId;
        private int retVal;
        private UMDMessages statusMessage;
        private UserServer request;
        #endregion
    }

	/// <summary>
	/// Keeps the login alive
	/// </summary>
	public class KeepAlive : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="clientId">Current GUID of the WorkStation</param>
        /// <param name="sequence">Sequence number of the next WorkStation message</param>
        /// <param name="server">Server to log into</param>
        public KeepAlive(string clientId, int sequence, string server)
            : base(server)
		{
			this.clientId = clientId;
			// The sequence number is fixed for this object. Nothing here increments it, so each
			// new sequence number needs a new KeepAlive.
			this.sequence = sequence;

			request = new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request the servers "KeepAlive" service
		/// </summary>
        protected override void DoRequest()
		{
			// Sends the client id together with the stored sequence number, and keeps the returned
			// status message.
			int retVal = request.KeepAlive(clientId, sequence, out statusMessage);
			this.retVal = retVal;
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public int GetResults(out UMDMessages statusMessage)
		{
			statusMessage = this.statusMessage;
			return retVal;
		}
		#region Private Attributes
		private string clientId;
		private int sequence;
		private int retVal;
		private UMDMessages statusMessage;
		private UserServer request;
		#endregion 
	}
	/// <summary>
	/// Request server "ReleaseAll"
	/// </summary>
	public class ReleaseAll : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="clientId">Current GUID of the WorkStation</param>
        /// <param name="server">Server to log into</param>
        public ReleaseAll(string clientId, string server)
            : base(server)
		{
			this.clientId = clientId;

			request = new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request the servers "ReleaseAll" service
		/// </summary>
        protected override void DoRequest()
		{
			// Releases everything held under this client id. The status message comes back through
			// the out parameter.
			int retVal = request.ReleaseAll(clientId, out statusMessage);
			this.retVal = retVal;
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public int GetResults(out UMDMessages statusMessage)
		{
			statusMessage = this.statusMessage;
			return retVal;
		}
		#region Private Attributes
		private string clientId;
		private int retVal;
		private UMDMessages statusMessage;
		private UserServer request;
		#endregion
	}

	/// <summary>
	/// Get a preference (File) from server ".../Preferences/shared(currentUser)/FileName"
	/// </summary>
	public class GetPreference : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">(Sub)Folder & File name</param>
        /// <param name="server">Server received from - part of Base typeof</param>
        public GetPreference(string currentUser, string preferenceKey, string server) : base(server)
		{
            this.currentUser = currentUser;
            this.preferenceKey = preferenceKey;

			request =  new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">(Sub)Folder & File name</param>
        /// <param name="server">Server received from - part of Base typeof</param>
        public GetPreference(string currentUser, string preferenceKey, bool isLocal, string server)
            : base(server)
        {
            this.currentUser = currentUser;
            this.preferenceKey = preferenceKey;

            request = new UserServer();
            // When isLocal is set, the local service path is used and server only reaches the base
            // class.
            request.Url = isLocal ? GlobalSettings.GetLocalServicePath : GlobalSettings.GetServiceUrl(server, request.Url);
        }

		/// <summary>
		/// Request the servers desired preference
		/// </summary>
        protected override void DoRequest()
		{
			// The server fills both the Unicode and the character output in this one call.
			this.format = request.GetPreference(this.currentUser, this.preferenceKey, out this.unicodeData, out this.charData);
		}
		/// <summary>
		/// Handles the results
		/// </summary>
		public ResponseFormat GetResults(out string data)
		{
			// Any format other than Unicode returns the character data.
			if (this.format == ResponseFormat.Unicode)
				data = this.unicodeData;
			else
				data = this.charData;

			return this.format;
		}

		#region Private Variables
		private readonly string currentUser;
		private readonly string preferenceKey;
		private ResponseFormat format;
		private string unicodeData;
		private string charData;
		private readonly UserServer request;
		#endregion 
	}

	/// <summary>
	/// Save a preference (File) on server to ".../Preferences/shared(currentUser)/FileName"
	/// </summary>
	public class SavePreference : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">(Sub)Folder & File name</param>
        /// <param name="preferenceData">Data as string</param>
        /// <param name="server">Server to save to</param>
        public SavePreference(string currentUser, string preferenceKey,
            string preferenceData, string server)
            : base(server)
        {
            this.currentUser = currentUser;
            this.preferenceKey = preferenceKey;
            this.preferenceData = preferenceData;

			request =  new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">(Sub)Folder & File name</param>
        /// <param name="preferenceData">Data as string</param>
        /// <param name="server">Server to save to</param>
        public SavePreference(string currentUser, string preferenceKey,
            string preferenceData, bool isLocal, string server)
            : base(server)
        {
            this.currentUser = currentUser;
            this.preferenceKey = preferenceKey;
            this.preferenceData = preferenceData;

            request = new UserServer();
            // When isLocal is set, the local service path is used instead of a URL built from
            // server.
            request.Url = isLocal ? GlobalSettings.GetLocalServicePath : GlobalSettings.GetServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Request the servers desired preference
        /// </summary>
        protected override void DoRequest()
		{
			// The preference data is sent as one string. The integer result is stored unchanged.
			this.retVal = request.SavePreference(this.currentUser, this.preferenceKey, this.preferenceData);
		}

		/// <summary>
		/// Handles the results
		/// </summary>
		public int GetResults()
		{
			return this.retVal;
		}

		#region Private Variables
		private readonly string currentUser;
		private readonly string preferenceKey;
		private readonly string preferenceData;
		private int retVal;
		private readonly UserServer request;
		#endregion 
	}
	/// <summary>
	/// Save a CMM-configuration (File) on server to ".../Preferences/system/other/XPL_CMMLIST"
	/// </summary>
	public class SaveCmmConfig : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="database">The database </param>
        /// <param name="cmmname">The cmm (File)name</param>
        /// <param name="configData">Data as string</param>
        /// <param name="server">Server to save to</param>
        public SaveCmmConfig(string database, string cmmname,
            string configData, string server)
            : base(server)
		{
			this.database = database;
			this.cmmname = cmmname;
			this.configData = configData;

			request = new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request the servers desired preference
		/// </summary>
        protected override void DoRequest()
		{
			// The ".cmm" extension is added here, so cmmname must be given without it. For
			// example, "pump" is saved as "pump.cmm".
			this.retVal = request.SaveCMMConfig(this.database, this.cmmname + ".cmm", this.configData);
		}

		/// <summary>
		/// Handles the results
		/// </summary>
		public int GetResults()
		{
			return this.retVal;
		}

		#region Private Variables
		private readonly string database;
		private readonly string cmmname;
		private readonly string configData;
		private int retVal;
		private readonly UserServer request;
		#endregion 
	}

	/// <summary>
	/// Delete a preference (File) on server to ".../Preferences/shared(currentUser)/FileName"
	/// </summary>
	public class DeleteCmmConfig : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="database">Database</param>
        /// <param name="cmmname">(Sub)Folder & File name</param>
        /// <param name="server">Server to save to</param>
        public DeleteCmmConfig(string database, string cmmname, string server)
            : base(server)
		{
			this.database = database;
			this.cmmname = cmmname;
	
			request =  new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request the servers desired preference
		/// </summary>
        protected override void DoRequest()
		{
			// The same ".cmm" suffix is added as in SaveCmmConfig, so the same cmmname deletes the
			// file that was saved.
			this.retVal = request.DeleteCMMConfig(this.database, this.cmmname + ".cmm");
		}

		/// <summary>
		/// Handles the results
		/// </summary>
		public int GetResults()
		{
			return this.retVal;
		}

		#region Private Variables
		private readonly string database;
		private readonly string cmmname;
		private int retVal;
		private UserServer request;
		#endregion 
	}

	/// <summary>
	/// Delete a preference (File) on server to ".../Preferences/shared(currentUser)/FileName"
	/// </summary>
	public class DoDeletePreference : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">(Sub)Folder & File name</param>
        /// <param name="server">Server to save to</param>
        public DoDeletePreference(string currentUser, string preferenceKey,
           string server)
            : base(server)
		{
			this.currentUser = currentUser;
			this.preferenceKey = preferenceKey;
	
			request =  new UserServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="currentUser">The current User</param>
        /// <param name="preferenceKey">>(Sub)Folder & File name</param>
        /// <param name="server">Server to save to</param>
        public DoDeletePreference(string currentUser, string preferenceKey,
            string server, bool isLocal)
            : base(server)
        {
            this.currentUser = currentUser;
            this.preferenceKey = preferenceKey;

            request = new UserServer();
            // When isLocal is set, the local service path is used instead of a URL built from
            // server.
            request.Url = isLocal ? GlobalSettings.GetLocalServicePath : GlobalSettings.GetServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Request the servers desired preference
        /// </summary>
        protected override void DoRequest()
		{
			// Deletes the preference for the same user and key pair that GetPreference and
			// SavePreference use.
			this.retVal = request.DeletePreference(this.currentUser, this.preferenceKey);
		}

		/// <summary>
		/// Handles the results
		/// </summary>
		public int GetResults()
		{
			return this.retVal;
		}

		#region Private Variables
		private string currentUser;
		private string preferenceKey;
		private int retVal;
		private UserServer request;
		#endregion 
	}

    /// <summary>
    /// Starts or stops data acquisition for one database on the server.
    /// </summary>
    public class AcquisitionRequest : NorsaVex.Compass.ServerCommunication.Request
    {
        public AcquisitionRequest(string server, string database, bool start) : base(server)
        {
            this.db = database;
            this.start = start;

            request = new WebServiceDef.RemoteAdmin.StartStopServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
        }

        protected override void DoRequest()
        {
            // Parameters are rebuilt on every run, so each call sends the database and flag given
            // at construction.
            this.parameters = new WebServiceDef.RemoteAdmin.Parameters();

            // true requests a start, false a stop.
            parameters.startComm = this.start;
            parameters.database = this.db;
            parameters.user = "WoRkStAtIoN";
            parameters.password = "ìE\u0005G\u0002ÇÓ¸Ï]Âx\u0091ãíI";


            this.retVal = request.StartStop(parameters);
        }

        public int GetResults()
        {
            // 0 until DoRequest has run.
            return this.retVal;
        }

        #region Private Variables
        private WebServiceDef.RemoteAdmin.StartStopServer request;
        private string db;
        private bool start;
        private WebServiceDef.RemoteAdmin.Parameters parameters;
        private int retVal;
        #endregion
    }
}
