/*
 * Hosts the setup plugin inside the plugin host and supplies small helpers for setup server calls.
 * WServerHeader builds a pair of server headers from a node key: one carries the setup database
 * named in the key, the other carries original storage, and both share the same user and client
 * identity. SerializeHelper turns objects into XmlDocument instances and back, either through SOAP
 * encoding or through a given XmlSerializer. SetupMainPlugin creates the setup service when it is
 * constructed. Once PluginHost is set, OnLoad starts the embedded web servers, collects host
 * services into the SetupModel singleton and subscribes to cache changes, and GetServiceObject
 * then hands the setup service to callers.
 */
namespace NorsaVex.Compass.Setup
{
    using System;
    using System.Windows.Forms;
    using System.Configuration;

    using ICSharpCode.SharpZipLib.Zip;


    using System.Collections;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.Setup.CompassSimulator;
    using NorsaVex.Compass.Setup.DataModel;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;
    using System.Reflection;
    using System.Globalization;
    using log4net;
    using System.Xml.Schema;

    #region Wheelsetup helper classes

    /// <summary>
    /// Builds two headers from a slash-separated node key: W carries the database from the key's
    /// second segment, and Org carries "OriginalStorage"; apart from the database, both get
    /// identical user, client id and handle values.
    /// </summary>
    public class WServerHeader
    {
        public ServerHeader W;
        public ServerHeader Org;
        public WServerHeader(string nodeKey)
        {
            W = new ServerHeader();
            Org = new ServerHeader();
            // Example: the key "Plant/SetupDb/Line1" splits into three parts, so W.Database
            // becomes "SetupDb"; a key with no slash yields one part, so W.Database becomes
            // "Unknown".
            string[] s = nodeKey.Split(new char[] { '/' });

            //Without a user service, the default user name of GlobalSettings is used
            if (NorsaVex.Compass.Setup.DataModel.SetupModel.Instance.UserService != null)
            {
                // The chained assignment stamps the working header and the original-storage header
                // with the same user name.
                Org.User = W.User = NorsaVex.Compass.Setup.DataModel.SetupModel.Instance.UserService.LoginUserName;
            }
            else
            {
                Org.User = W.User = NorsaVex.Compass.GlobalSettings.DefaultUserName;
            }
            //Second = setup database
            W.Database = s.Length > 1 ? s[1] : "Unknown";
            Org.Database = "OriginalStorage";

            // The client id is the machine name lowercased with the invariant culture, so it does
            // not vary with the user's locale settings.
            Org.ClientId = W.ClientId = System.Environment.MachineName.ToLower(CultureInfo.InvariantCulture);

            Org.SetupHandle = W.SetupHandle = 0;
            Org.TokenHandle = W.TokenHandle = -1;
        }
    }

    /// <summary>
    /// Static conversions between objects and XmlDocument; the constructor holds no state, so all
    /// the work goes through the static methods.
    /// </summary>
    public class SerializeHelper
    {
        public SerializeHelper()
        {

        }
        /// <summary>
        /// Returns a soap ENCODED document as xmlDocument
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static XmlDocument GetSoapDocument(object obj)
        {
            // The object is SOAP-serialized into a memory stream, which is then rewound and read
            // as text into the document. A serialization exception is caught and ignored, and the
            // document is built from whatever bytes reached the stream.
            XmlDocument doc = new XmlDocument();
            MemoryStream memStr = new MemoryStream();
            System.Runtime.Serialization.IFormatter soapFormatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            try
            {
                soapFormatter.Serialize(memStr, obj);
            }
            catch (Exception)
            {
            }
            memStr.Flush();
            // Rewinding is needed because serialization leaves the position at the end; without it
            // the reader would return an empty string.
            memStr.Position = 0;
            doc.LoadXml(new StreamReader(memStr).ReadToEnd());
            memStr.Close();
            return doc;
        }
        /// <summary>
        /// Returns an object instance from a soap ENCODED xmldocument (id references allowed)
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static object GetObjectfromSoap(XmlDocument doc)
        {
            // Returns null when deserialization fails, because the exception is swallowed and o
            // keeps its initial value.
            object o = null;
            System.Runtime.Serialization.IFormatter soapFormatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            StreamWriter wr = new StreamWriter(new MemoryStream());
            // AutoFlush pushes the written XML into the MemoryStream at once, so rewinding
            // BaseStream and deserializing from it sees the full text; with buffering, the stream
            // could still be empty when it is read.
            wr.AutoFlush = true;
            wr.Write(doc.OuterXml);
            wr.BaseStream.Position = 0;
            try
            {
                o = soapFormatter.Deserialize(wr.BaseStream);
            }
            catch (Exception)
            {
            }
            wr.BaseStream.Close();
            return o;
        }
        /// <summary>
        /// Returns document from raw xmlSerializer (not SoapEncoded, id references not allowed)
        /// </summary>
        /// <param name="ser"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static XmlDocument GetDocument(XmlSerializer ser, object obj)
        {
            // Unlike the SOAP variant, both the serialization and the parse are guarded. Each
            // failure is written to the console, and the document object is returned either way,
            // possibly without content.
            XmlDocument doc = new XmlDocument();
            MemoryStream memStr = new MemoryStream();
            try
            {
                ser.Serialize(memStr, obj);
            }
            catch (Exception error)
            {
                System.Console.WriteLine(error.Message);
            }
            memStr.Flush();
            memStr.Position = 0;
            try
            {
                doc.LoadXml(new StreamReader(memStr).ReadToEnd());
            }
            catch (Exception error)
            {
                System.Console.WriteLine(error.Message);
            }
            memStr.Close();
            return doc;
        }
        /// <summary>
        /// Returns object from xmldocument in which Soap Encode is not active
        /// </summary>
        /// <param name="ser"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static object GetObject(XmlSerializer ser, XmlDocument doc)
        {
            // Deserialization is not guarded here, so an XmlSerializer exception reaches the
            // caller; the placeholder new object() is replaced only when deserialization succeeds.
            object obj = new object();
            // The same AutoFlush-then-rewind pattern as GetObjectfromSoap makes the whole XML
            // readable from position zero.
            StreamWriter wr = new StreamWriter(new MemoryStream());
            wr.AutoFlush = true;
            wr.Write(doc.OuterXml);
            wr.BaseStream.Position = 0;
            obj = ser.Deserialize(wr.BaseStream);
            wr.BaseStream.Close();
            wr.Close();
            return obj;
        }
    }

    #endregion
    /// <summary>
    /// Summary description for NorsaVex.Compass.Setup.SetupMainPlugin.
    /// </summary>
    public class SetupMainPlugin : System.Windows.Forms.UserControl, NorsaVex.Compass.Plugin.IPluginAdaptor, NorsaVex.Compass.Subsystem.ISubSystemServices
    {
        #region Static members

        /// <summary>
        /// Virtual path passed to the setup InternalAspServer; VirtualLocalService plays the same
        /// part for the local server.
        /// </summary>
        public const string VirtualSetupService = "/Compass-6000-Setup";
        const string VirtualLocalService = "/LocalWebservices";
        /// <summary>
        /// Both servers are created in OnLoad; localasp is created only when the host offers no
        /// INodeService.
        /// </summary>
        private InternalAspServer localasp;
        private InternalAspServer setupasp;

        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(SetupMainPlugin));
        #region Private
        /// <summary>
        /// Set through PluginHost; OnLoad does nothing while it is null.
        /// </summary>
        private NorsaVex.Compass.Plugin.IPluginHost host = null;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion
        #endregion
        /// <summary>
        /// Constructing the control replaces the SetupModel singleton's setup service with a new
        /// CompassSetupService, which GetServiceObject later returns; a second instance would
        /// overwrite the first one's service.
        /// </summary>
        public SetupMainPlugin()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            SetupModel.Instance.CompassSetupServiceInstance = new CompassSetupService();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // SetupMainPlugin
            // 
            this.Name = "SetupMainPlugin";
            this.Size = new System.Drawing.Size(312, 304);
        }
        #endregion

        //All must have these:
        #region IPluginAdaptor implementation
        public void OnLoad()
        {
            // The whole load sequence depends on the host, so PluginHost must be assigned before
            // OnLoad; with no host, nothing is started or registered.
            if (host != null)
            {
                if (host.HasPluginService("NorsaVex.Compass.Plugin.ITreeNodeContextMenuService"))
                {
                    SetupModel.Instance.ContextService = host.GetPluginService("NorsaVex.Compass.Plugin.ITreeNodeContextMenuService") as NorsaVex.Compass.Plugin.ITreeNodeContextMenuService;
                }
                else
                {
                    log.Error("No menu service was found!");
                }

                // Missing config entries are only logged; loading continues with the null or empty
                // value.
                string service = ConfigurationSettings.AppSettings["SetupService"];
                string local = ConfigurationSettings.AppSettings["LocalService"];

                if (service == null || service == String.Empty) log.Error("No 'SetupService' entry found in config file");
                if (local == null || local == String.Empty) log.Error("No 'Localservice' entry found in config file");

                // Relative web service paths are resolved against the parent of the application's
                // base directory. Example: the base "C:\App\bin\" is trimmed to "C:\App\bin",
                // GetDirectoryName gives "C:\App", and a relative entry "SetupWS" becomes
                // "C:\App\SetupWS".
                string cp = string.Empty;
                cp = AppDomain.CurrentDomain.BaseDirectory;

                if (cp != null && cp.Length > 0)
                {
                    // Trimming first is needed because GetDirectoryName of a path ending in a
                    // separator returns that same directory rather than its parent.
                    if (cp.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        cp = cp.TrimEnd(Path.DirectorySeparatorChar);
                    cp = Path.GetDirectoryName(cp);
                }
                else
                {
                    cp = String.Empty;
                    log.Error("Could not find application's home directory for web services!");
                }

                // Rooted config paths are used unchanged.
                if (!Path.IsPathRooted(service)) service = Path.Combine(cp, service);
                if (!Path.IsPathRooted(local)) local = Path.Combine(cp, local);

                // The server is built with the last known port string, and its DataDirectory
                // becomes the file handler's storage directory before the server starts.
                setupasp = new InternalAspServer(service, NorsaVex.Compass.GlobalSettings.SetupServicePortString, VirtualSetupService);
                SetupModel.Instance.FileHandler.StorageDirectory = setupasp.DataDirectory;

                try
                {
                    // Start returns the port actually used, which is written back into
                    // GlobalSettings; on failure only an error is logged, and GlobalSettings keeps
                    // its previous value.
                    string port = setupasp.Start();
                    NorsaVex.Compass.GlobalSettings.SetupServicePortString = port;
                }
                catch
                {
                    log.Error("Could not start AspHosting. Dll missing?");
                }

                // With a host-provided node service the local web server is never started;
                // otherwise it is started here, and the root setup node is added to the tree
                // further down.
                if (host.HasPluginService("NorsaVex.Compass.Plugin.INodeService"))
                    SetupModel.Instance.NodeService = host.GetPluginService("NorsaVex.Compass.Plugin.INodeService") as NorsaVex.Compass.Plugin.INodeService;
                else
                {
                    localasp = new InternalAspServer(local, NorsaVex.Compass.GlobalSettings.LocalServicePortString, VirtualLocalService);

                    try
                    {
                        string port = localasp.Start();
                        NorsaVex.Compass.GlobalSettings.LocalServicePortString = port;
                    }
                    catch
                    {
                        log.Error("The Assembly: 'AspHosting.dll' must be included in GAC");
                    }                    
                }

                //Find tree
                if (host.HasPluginService("NorsaVex.Compass.Plugin.ITreeViewService"))
                {
                    SetupModel.Instance.Tree = host.GetPluginService("NorsaVex.Compass.Plugin.ITreeViewService") as NorsaVex.Compass.Plugin.ITreeViewService;
                }
                else
                {
                    log.Error("No tree service was found!");
                }

                if (host.HasPluginService("NorsaVex.Compass.Plugin.IWindowService"))
                    SetupModel.Instance.WindowService = host.GetPluginService("NorsaVex.Compass.Plugin.IWindowService") as NorsaVex.Compass.Plugin.IWindowService;
                else
                    log.Error("No tree service was found!");

                //find user service
                SetupModel.Instance.UserService = PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IUserService") as NorsaVex.Compass.Plugin.IUserService;

                if (SetupModel.Instance.UserService == null)
                    log.Error("Failed to initialize userService: " + PluginName);

                SetupModel.Instance.ConnectionService = PluginHost.GetPluginService("NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService") as NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService;

                if (SetupModel.Instance.ConnectionService == null)
                    log.Error("Failed to initialize ConnectionService: " + PluginName);

                //find web request service
                SetupModel.Instance.RequestService = PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IWebRequestService") as NorsaVex.Compass.Plugin.IWebRequestService;

                if (SetupModel.Instance.RequestService == null)
                    log.Error("Failed to initialize WebRequestService: " + PluginName);

                //find StatusBar service
                SetupModel.Instance.StatusBarService = PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IStatusBarService") as NorsaVex.Compass.Plugin.IStatusBarService;

                if (SetupModel.Instance.StatusBarService == null)
                    log.Error("Failed to initialize StatusBarService: " + PluginName);

                //find ISetupModelService client object
                SetupModel.Instance.SetupModelService = PluginHost.GetPluginService(typeof (ISetupModelService).FullName) as ISetupModelService;

                if (SetupModel.Instance.SetupModelService == null)
                    log.Error("Failed to initialize SetupModelService: " + PluginName);

                // Loading starts with no active setup node.
                SetupModel.Instance.FileHandler.ActiveSetupNode = null; 

                // Only in the local-server case is the setup root node inserted with a null parent
                // at position 0 and then updated with the setup server name.
                if (SetupModel.Instance.NodeService == null)
                {
                    SetupModel.Instance.Tree.InsertNode(null, new NodeKey(NorsaVex.Compass.GlobalSettings.SetupApplicationId, NorsaVex.Compass.GlobalSettings.SetupServerName), 0);
                    NodeKey setupnode = new NodeKey(NorsaVex.Compass.GlobalSettings.SetupApplicationId, NorsaVex.Compass.GlobalSettings.SetupServerName);
                    SetupModel.Instance.Tree.UpdateNode(setupnode, 16, NorsaVex.Compass.GlobalSettings.SetupServerName);
                }
                
                SetupModel.Instance.PreferenceService = PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IPreferenceService") as NorsaVex.Compass.Plugin.IPreferenceService;

                if (SetupModel.Instance.PreferenceService == null)
                    log.Error("Failed to initialize PreferenceService: " + PluginName);


                //Help to chain model changes in Setup with tree changes
                SetupCache.Subscribe(typeof(ISetupElement), new DelegateForCacheKey(elementChanged));

                //get a notification where datamodel isclosing 
                if(host.HasPluginService(typeof(ISetupModelDbService).FullName))
                {
                    // When the host offers ISetupModelDbService, each plant close request flushes
                    // that plant's key from SetupCache through OnSetupPlantClosed.
                    ISetupModelDbService dbService = host.GetPluginService(typeof (ISetupModelDbService).FullName) as ISetupModelDbService;
                    if (dbService != null)
                    {
                        dbService.RequestClosePlant += new  NorsaVex.Compass.GlobalDelegates.DelegateSetupToViewMode(OnSetupPlantClosed);
                    }
                }

            }
        }

        /// <summary>
        /// Removes what SetupCache holds under the closed plant's key.
        /// </summary>
        void OnSetupPlantClosed(NodeKey key)
        {
            SetupCache.Flush(key);
        }

        public void OnUnLoad()
        {
        }

        /// <summary>
        /// PluginType and PluginName both return the class's full type name, so the name in error
        /// logs equals this type string.
        /// </summary>
        public string PluginType
        {
            get
            {
                return typeof(SetupMainPlugin).FullName;
            }
        }

        public NorsaVex.Compass.Plugin.IPluginHost PluginHost
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        public string PluginName
        {
            get
            {
                return this.PluginType;
            }
        }
        #endregion

        //Must have these:
        #region ISubSystemServices implemetation
        public System.Collections.ArrayList SubSystemServices
        {
            get
            {
                // A new list is built on every read; its single entry is the name GetServiceObject
                // answers to.
                System.Collections.ArrayList arl = new System.Collections.ArrayList();

                arl.Add(typeof(ISetupService).FullName);

                return arl;

            }
        }
        #endregion
        /// <summary>
        /// The case literal must match the name listed in SubSystemServices for the lookup to
        /// succeed; any other name returns null.
        /// </summary>
        public NorsaVex.Compass.Plugin.IPluginService GetServiceObject(string serviceName)
        {
            switch(serviceName)
            {
                case "NorsaVex.Compass.Setup.ISetupService":
                    return SetupModel.Instance.CompassSetupServiceInstance;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Called after an edit commited. The related object is loaded and stored to cache with a unique key
        /// and a subscriber function is notified here. For a plant, the tree element text is updated.
        /// </summary>
        /// <param name="cacheKey">A key that is associated with an edited object</param>
        private void elementChanged(CacheKey cacheKey)
        {
            // Cache misses and entries that are not ISetupElement are logged and dropped; elements
            // that are not plants pass through with no effect.
            object o = SetupCache.Get(cacheKey);
            if(o==null)
            {
                log.Error("elementChanged was called, but no object found in cache.");
                return;
            }
            ISetupElement plant = o as ISetupElement;
            if (plant == null)
            {
                log.Error("elementChanged was called, but no ISetupElement found in cache");
                return;
            }
            if (plant.Type == SetupNodeType.Plant)
            {
                GenericTreeElement ele = new GenericTreeElement(plant.Key);
                ele.Text = plant.NameInTree;
            }
        }
        
    }
}
