/*
 * Reads version data from a server and caches it as a SystemResource holding backend,
 * setup-interface and database version numbers. DoSRequest sends one RequestVersion to the server
 * named in the plant key, and Handleresult parses the database version before caching. The
 * compatibility checks compare these numbers with fixed expected values.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using log4net;


namespace NorsaVex.Compass.Setup.DataModel
{
    public class SystemResource
    {
		private int database;
		private int backend;
		private int setup;
		public SystemResource(int backend, int setup, int database)
		{
			this.backend = backend;
			this.setup = setup;
			this.database = database;
		}
		public int BackendVersion
		{
			get { return backend; }
		}
		public int SetupVersion
		{
			get { return setup; }
		}
		public int DatabaseVersion
		{
			get { return database; }
		}
    }

    public class SystemVersionProvider : BaseProvider
    {
        private string build, licence;
        private static readonly ILog log = LogManager.GetLogger(typeof (ChannelListProvider));
        private double time;
        private string databaseVersionString;
        private string temp;
        private int db;
        private int backend;
        private int backendsetupversion;
        public readonly int CurrentSetupVersion = 33;
        public readonly int preferedDbVersion = 57;

       public SystemVersionProvider(NodeKey plantkey)
            : base(plantkey)
        {
            nodeKey = plantkey.ToString();
            cacheKey = new CacheKey(typeof(SystemResource), key);
        }

        #region properties

        public SystemResource Version
        {
            get
            {
				return SetupCache.Get(cacheKey) as SystemResource;
            }
        }

        public override bool IsLoaded
        {
            get { return Version != null; }
        }
        #endregion

        #region Access funcs
        /// <summary>
        /// Sends the request to the server part of the stored key and handles the result straight
        /// away.
        /// </summary>
        public override void DoSRequest(bool fromserver)
        {
            
            RequestVersion req = new RequestVersion(new NodeKey(nodeKey).Server);
            req.RequestService = SetupModel.Instance.RequestService;
            req.BeginSync();
            Handleresult(req);
        }
        #endregion

        #region Handling data result from server

        private void Handleresult(RequestVersion request)
        {

            if (request.FinishedResult == Request.FinishedResults.OK)
            {
                request.GetResults(out build, out licence, out time, out databaseVersionString, out backend, out backendsetupversion);
				try 
				{ 
					// The database version is the text before the first space, so "12 x" gives 12.
					// A string with no space or a non-numeric prefix reaches the catch and gives
					// -1.
					temp = databaseVersionString.Substring(0,databaseVersionString.IndexOf(" ")); 
					db = int.Parse(temp);
				}
				catch
				{
					db = -1;
				}
				SystemResource setupversion= new SystemResource(backend, backendsetupversion, db);

				SetupCache.Insert(cacheKey, setupversion);
				
            }
            else
                log.Error("Failed to handle system version info in setup");

        }
        
        /// <summary>
        /// Reads the db field set by Handleresult, not the cache. It is false until this instance
        /// has handled a result, because db starts at 0, and it is false after a parse failure,
        /// which sets -1.
        /// </summary>
        public bool IsDatabaseCompatible
        {
            get { return db >= preferedDbVersion; }
        }

        /// <summary>
        /// Requires the backend's setup version in the cached Version to equal CurrentSetupVersion
        /// exactly.
        /// </summary>
        public bool IsSetupInterfaceCompatible
        {
            get { return Version.SetupVersion == CurrentSetupVersion; }
        }

        /// <summary>
        /// Version data is only read, so there is nothing to save.
        /// </summary>
        public override void Update()
		{
        }
        #endregion
        #region Event handling

        protected override event DelegateForNodeKey Changed
        {
            add
            {
                changed += value;
				SetupCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
				SetupCache.Unsubscribe(cacheKey, Updated);
            }
        }
        #endregion
    }
}
