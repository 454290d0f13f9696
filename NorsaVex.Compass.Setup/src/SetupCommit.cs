/*
 * Wraps setup web service calls for machine states as Request subclasses whose work happens in
 * DoRequest overrides. The two commit classes implement ICommitRequest. Their constructors fetch
 * the originally stored copy and, when the provider was not loaded, the current copy; GetState
 * then compares the working data with the original, and DoRequest saves it. RequestMachineStateID
 * and SaveMachineStateID read and write machine state definitions for a node key, and
 * RequestVersion reads the server's version information. Feedback from each service call is
 * reduced to its first ServerFeedBack entry and handed out through GetResults.
 */
namespace NorsaVex.Compass.Setup
{
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.Setup.CompassSimulator;
    using NorsaVex.Compass.Setup.DataModel;
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Runtime.Serialization.Formatters.Soap;

    /// <summary>
    /// Commits one machine state together with its generic parameters. GetSetupChangesList returns
    /// null until GetState has been called, because GetState is what builds the change list.
    /// </summary>
    internal class CommitMachineState : Request, ICommitRequest
    {
        #region Private
        private string key;
        private MachineStateSetup ms = null;
        private CompassSimulator.ServerHeader header;
        /// <summary>
        /// Holds the feedback of the most recent service call; DoRequest overwrites it, so
        /// GetResults reports the last call made.
        /// </summary>
        private ServerFeedBack[] error;
        /// <summary>
        /// err and gerr keep the first entries of the machine state save feedback and the generic
        /// parameter save feedback respectively.
        /// </summary>
        private ServerFeedBack err;
        private ServerFeedBack gerr;
        private readonly CompassSimulator.ServerSetupNode[] _plantNodesList;
        private readonly PlantTreeProvider _plant;
        private System.Collections.ArrayList _setupChangesList;
        private readonly SetupServer request;
        /// <summary>
        /// The copy read from original storage through GetOrg; when it is null, the comparison runs
        /// against an empty state and the change list records a creation.
        /// </summary>
        private MachineStateSetup OriginalMachineState = null;

        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(CommitMachineState));

        #endregion

        /// <summary>
        /// The request URL first points to the local setup service, through which the original and,
        /// if needed, the current copy are read; only at the end is it switched to the URL for the
        /// given server, which DoRequest then uses.
        /// </summary>
        public CommitMachineState(string server, ServerHeader header,
            CommitKey Key, MachineStateProvider newms, CompassSimulator.ServerSetupNode[] plantNodesList, PlantTreeProvider plant)
            : base(server)
        {
            this.header = header;

            _plantNodesList = new CompassSimulator.ServerSetupNode[plantNodesList.GetLength(0)];
            _plantNodesList = plantNodesList;

            _plant = plant;
            // The key is stored in its string form, which every service call here takes.
            key = Key.Key.ToString();

            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            // The original is fetched in two parts by type name: first the machine state, then its
            // generic parameter array, which is attached only when a machine state exists.
            object o = request.GetOrg(key, typeof(MachineStateSetup).Name);
            OriginalMachineState = o as MachineStateSetup;
            if (OriginalMachineState != null) OriginalMachineState.GenericParameters = (GenParameter[])request.
                    GetOrg(key, typeof(GenParameter[]).Name);

            // A deletion commit sends a fresh machine state marked Deleted. It carries the
            // original generic parameters, each marked Deleted; these are the original's own
            // parameter objects, so the original copy carries the Deleted marks as well.
            if (Key.State == SetupStatus.Deleted)
            {
                ms = new MachineStateSetup();
                ms.State = SetupStatus.Deleted;
                if (OriginalMachineState != null && OriginalMachineState.GenericParameters != null)
                {
                    ms.GenericParameters = OriginalMachineState.GenericParameters;
                    foreach (GenParameter g in ms.GenericParameters) g.State = SetupStatus.Deleted;
                }
            }
            else
                ms = newms.MachineState;


            // When the provider has not been loaded yet, the server copy replaces whatever was
            // chosen above, except a deletion setup.
            if (!newms.IsLoaded && Key.State != SetupStatus.Deleted)
            {
                // ms is replaced by the out value whatever the feedback; generic parameters are
                // loaded, and the provider is updated with the result, only when the first
                // feedback entry has ErrorCode 0.
                error = request.LoadMachineState(header, key, out ms);
                if (error != null && error.Length > 0)
                {
                    if (error[0].ErrorCode == 0)
                    {
                        NorsaVex.Compass.Setup.CompassSimulator.GenParameter[] parameters;

                        //now load the generic parameters
                        NorsaVex.Compass.Setup.CompassSimulator.ServerFeedBack[] err =
                            request.LoadGenericParameters(header, key, out parameters);

                        // A null parameter array leaves whatever GenericParameters the loaded
                        // state already has.
                        if (parameters != null) ms.GenericParameters = parameters;

                        newms.Update(ms);
                    }
                }
            }
            request.Url = NorsaVex.Compass.GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Returns Unchanged without comparing when there is no machine state; in that case the
        /// change list stays null.
        /// </summary>
        public SetupStatus GetState()
        {
            SetupStatus status = SetupStatus.Unchanged;



            //At this time, we must compare the process node with the one the server has...
            if (ms != null) status = CompareMachineState(ms);
            else status = SetupStatus.Unchanged;
            return status;
        }

        /// <summary>
        /// Null until GetState has run CompareMachineState; each entry ends with a semicolon.
        /// </summary>
        public System.Collections.ArrayList GetSetupChangesList()
        {
            return _setupChangesList;
        }

        /// <summary>
        /// Builds the change list and decides the status. Copying the original's State onto the new
        /// state keeps the status field out of the differences. Any reported change, or a plant
        /// flagged as new, gives Modified.
        /// </summary>
        private SetupStatus CompareMachineState(MachineStateSetup newms)
        {
            _setupChangesList = new System.Collections.ArrayList();

            //first update setup status with actual orginal (if present) MUST BE BEFORE CALLING GetChanges
            MachineStateSetup original = new MachineStateSetup();
            if (OriginalMachineState != null)
            {
                original = OriginalMachineState;
                newms.State = original.State;
            }
            else
            {
                _setupChangesList.Add("Machinestate created;");
            }
            ReflectChanges compare = new ReflectChanges(newms, original);

            string[] paramList;
            // HasChanged fills paramList with the changed member paths; each path is logged and
            // turned into a readable label by FindExplicitLabel. With NewPlant set and no
            // differences, the result is still Modified, with no paths listed.
            if (compare.HasChanged(out paramList, Server) || _plant.NewPlant)
            {
                log.Debug(String.Format("Machinestate setup changed id({0})", newms.MachineId));

                foreach (string p in paramList)
                {
                    log.Debug("   ---> " + p);
                    _setupChangesList.Add(String.Format("{0};",FindExplicitLabel(p)));
                }
                return SetupStatus.Modified;
            }
            else
                return SetupStatus.Unchanged;
        }

        /// <summary>
        /// The machine state is saved first. Generic parameters are saved only if that save gave no
        /// feedback or gave feedback with ErrorCode 0, and only when the state has parameters.
        /// error then holds the last call's feedback.
        /// </summary>
        protected override void DoRequest()
        {
            error = request.SaveMachineState(header, key, ms);
            if (error != null && error.Length > 0) err = error[0];

            if ((err == null || err.ErrorCode == 0) && ms.GenericParameters != null)    //Dont commit if the pin commit went wrong
            {
                error = request.SaveGenericParameters(header, ms.GenericParameters);
                if (error != null && error.Length > 0) gerr = error[0];
            }
        }

        /// <summary>
        /// With no feedback, a default ServerFeedBack is created and kept in error, so repeated
        /// calls return the same object.
        /// </summary>
        public ServerFeedBack GetResults()
        {
            if (error != null && error.Length > 0)
                return error[0];
            else
            {
                error = new ServerFeedBack[1] { new ServerFeedBack()};
                return error[0];
            }
        }

        /// <summary>
        /// Rewrites index tokens in a change path into names. RowDefinitions(n) becomes the name of
        /// the plant node whose NodeId equals row n's ChannelId, followed by a backslash and that
        /// row's SetupNumber. ChannelID(n) becomes the name of the node with NodeId n.
        /// ScalarCellDefinitions(d) and LogicCellDefinitions(d) become the MachineStateName of
        /// definition d. A token with no match stays as it is.
        /// </summary>
        private string FindExplicitLabel(string RawString)
        {


            // Definitions are fetched from the node service for this request's server on every
            // call, also for paths that contain no cell token.
            MachineStateDefinition[] definitions =
                NorsaVex.Compass.Setup.DataModel.SetupModel.Instance.NodeService.GetMachineStateDefinitions(Server);
                


            if(RawString!=string.Empty)
            {
                if(RawString.IndexOf("RowDefinitions(")!=-1)
                {
                    int length=0;
                    
                    // The loop counts characters from just after the opening parenthesis up to the
                    // closing one. Example: "RowDefinitions(12).Name" gives length 2, parsed "12"
                    // and ownid 12; if the matching node is named Line1 and row 12 has SetupNumber
                    // 7, the token becomes "Line1\7".
                    while(RawString[RawString.IndexOf("RowDefinitions(")+"RowDefinitions(".Length+length].ToString()!=")")
                    {
                        length++;
                    }
                    if(length>0)
                    {
                        int ownid=0;
                        char[] number=new char[length];
                        RawString.CopyTo(RawString.IndexOf("RowDefinitions(")+"RowDefinitions(".Length,number,0,length);
                        string parsed=new string(number);
                        ownid=Convert.ToInt32(parsed);
                        foreach (CompassSimulator.ServerSetupNode setupNode in _plantNodesList)
                        {
                            // ms.RowDefinitions is indexed directly with ownid, and only the first
                            // node matching that row's channel is used.
                            if (ms.RowDefinitions != null && setupNode.NodeId == ms.RowDefinitions[ownid].ChannelId)
                            {
                                RawString=RawString.Replace("RowDefinitions("+parsed+")",string.Format("{0}\\{1}",setupNode.NodeName,ms.RowDefinitions[ownid].SetupNumber));
                                break;
                            }
                        }

                    }
                }
                if(RawString.IndexOf("ChannelID(")!=-1)
                {
                    int length=0;
                    
                    // This is the same scan as for RowDefinitions: "ChannelID(5)" gives 5, and the
                    // first node with NodeId 5 supplies the name.
                    while(RawString[RawString.IndexOf("ChannelID(")+"ChannelID(".Length+length].ToString()!=")")
                    {
                        length++;
                    }
                    if(length>0)
                    {
                        int ownid=0;
                        char[] number=new char[length];
                        RawString.CopyTo(RawString.IndexOf("ChannelID(")+"ChannelID(".Length,number,0,length);
                        string parsed=new string(number);
                        ownid=Convert.ToInt32(parsed);
                        foreach (CompassSimulator.ServerSetupNode setupNode in _plantNodesList)
                        {
                            if (setupNode.NodeId == ownid)
                            {
                                RawString=RawString.Replace("ChannelID("+parsed+")",setupNode.NodeName);
                                break;
                            }
                        }
                    }
                }


                if(RawString.IndexOf("ScalarCellDefinitions(")!=-1)
                {
                    int idx=0;
                    // Only one character after the parenthesis is read, so the index is a single
                    // digit from 0 to 9. A non-digit gives -1 from GetNumericValue and fails the
                    // range check, which leaves the string unchanged. Example:
                    // "ScalarCellDefinitions(3)" becomes definitions[3].MachineStateName.
                    char[] number=new char[1];
                    RawString.CopyTo(RawString.IndexOf("ScalarCellDefinitions(")+"ScalarCellDefinitions(".Length,number,0,1);
                    idx=(int)char.GetNumericValue(number[0]);
                    if(idx>=0 && idx<definitions.Length) RawString=RawString.Replace("ScalarCellDefinitions(" + number[0].ToString() + ")",definitions[idx].MachineStateName);
                }
                if(RawString.IndexOf("LogicCellDefinitions(")!=-1)
                {
                    // LogicCellDefinitions uses the same single-digit lookup into the same
                    // definitions array.
                    int idx=0;
                    char[] number=new char[1];
                    RawString.CopyTo(RawString.IndexOf("LogicCellDefinitions(")+"LogicCellDefinitions(".Length,number,0,1);
                    idx=(int)char.GetNumericValue(number[0]);
                    if(idx>=0 && idx<definitions.Length) RawString=RawString.Replace("LogicCellDefinitions(" + number[0].ToString() + ")",definitions[idx].MachineStateName);
                }

            }



            return RawString;
        }

    }

    /// <summary>
    /// Reads the machine state definitions of a node key. fromserver picks the URL for the given
    /// server; otherwise the local setup service URL is used, and ActualUrl shows which one was
    /// chosen.
    /// </summary>
    public class RequestMachineStateID : Request
    {
        private readonly string key;
        private readonly ServerHeader header;
        private MachineStateIdentifier[] result;
        private ServerFeedBack error;
        private readonly SetupServer request = null;
        public RequestMachineStateID(string server, string nodeKey, bool fromserver)
            : base(server)
        {
            key = nodeKey;
            // Only the W header is used, so the database comes from the key's second segment.
            header = (new WServerHeader(nodeKey)).W;

            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;

            if (fromserver)
            {
                request.Url = NorsaVex.Compass.GlobalSettings.GetSetupServiceUrl(server, request.Url);
            }
            else
            {
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            }
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] err = request.GetMachinestateDefinitions(header, key, out result);
            if (err != null && err.Length > 0) error = err[0];
        }

        /// <summary>
        /// error is null when the service returned no feedback entries, and data is null until
        /// DoRequest has run.
        /// </summary>
        public ServerFeedBack GetResults(out MachineStateIdentifier[] data)
        {
            data = result;
            return error;
        }

        public string ActualUrl
        {
            get
            {
                return request.Url;
            }
        }
    }
    /// <summary>
    /// Writes the definitions for a node key, always through the local setup service URL;
    /// RequestMachineStateID, by contrast, can target the server.
    /// </summary>
    public class SaveMachineStateID : Request
    {
        private readonly ServerHeader header;
        private readonly string key;
        private readonly MachineStateIdentifier[] machinestates;
        private ServerFeedBack error;
        private readonly SetupServer request = null;

        public SaveMachineStateID(string server, string nodeKey, MachineStateIdentifier[] machinestates)
            : base(server)
        {
            key = nodeKey;
            this.machinestates = machinestates;
            header = (new WServerHeader(nodeKey)).W;

            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] err = request.SaveMachineStateDefinitions(header, key, machinestates);
            if (err != null && err.Length > 0) error = err[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }
    }

    /// <summary>
    /// Commits the machine state identifier list of a key. Its change check compares serialized
    /// XML, and GetSetupChangesList gives no itemized changes because it always returns null.
    /// </summary>
    public class CommitMachineStateId : Request, ICommitRequest
    {
        #region Private
        private string key;
        private CompassSimulator.ServerHeader header;
        private MachineStateIdentifier[] Names = null;
        private ServerFeedBack error;
        private readonly SetupServer request = null;
        private MachineStateIdentifier[] OriginalNames = null;
        private readonly XmlSerializer ser = new XmlSerializer(typeof(MachineStateIdentifier[]));
        #endregion

        public CommitMachineStateId(string server, ServerHeader header, CommitKey Key, MachineStateIDProvider machinestates)
            : base(server)
        {
            this.header = header;
            key = Key.Key.ToString();
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            // The original list is read through the local URL, before the switch to the server URL
            // at the end of the constructor.
            object o = request.GetOrg(key, typeof(MachineStateIdentifier[]).Name);
            OriginalNames = o as MachineStateIdentifier[];

            //check to see if this one is deleted
            if (Key.State == SetupStatus.Deleted)
            {
                // For a deletion, the original list itself is sent back, so Names is null when no
                // original exists, and GetState then reports Unchanged.
                Names = OriginalNames;
            }
            else
                Names = machinestates.MachineStates;

            if (!machinestates.IsLoaded)
            {
                // For an unloaded provider, the definitions are fetched into Names, replacing the
                // list chosen above.
                ServerFeedBack[] err = request.GetMachinestateDefinitions(header, key, out Names);

                if (err != null && err.Length > 0)
                {
                    error = err[0];
                    machinestates.Update(Names);
                }
            }
            request.Url = NorsaVex.Compass.GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        public SetupStatus GetState()
        {
            SetupStatus status = SetupStatus.Unchanged;
            if (Names != null)
                status = CompareNames(Names);
            else
                status = SetupStatus.Unchanged;
            return status;
        }

        public ArrayList GetSetupChangesList() {
            return null;
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] err = request.SaveMachineStateDefinitions(header, key, Names);
            if (err != null && err.Length > 0) error = err[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }

        /// <summary>
        /// Both lists are serialized with the same XmlSerializer, and the hash codes of their
        /// InnerXml are compared. Example: with no original, the left side is the empty string, so
        /// any serialized list counts as Modified; identical lists give equal strings and
        /// Unchanged.
        /// </summary>
        private SetupStatus CompareNames(MachineStateIdentifier[] newNames)
        {
            if (newNames == null)
                return SetupStatus.Deleted;
            //compare the values as xml
            string orginalpin = OriginalNames == null ? string.Empty : (SerializeHelper.GetDocument(ser, OriginalNames)).InnerXml;
            string actualpin = (SerializeHelper.GetDocument(ser, newNames)).InnerXml;
            //compare using hash code
            if (orginalpin.GetHashCode() == actualpin.GetHashCode()) return SetupStatus.Unchanged;
            return SetupStatus.Modified;
        }
    }

    /// <summary>
    /// Reads server information from the AboutServer service at the URL derived for the given
    /// server. DoRequest fills the fields from the out values of info. GetResults returns version
    /// and hands out six of the other values, with setupiversion given as gsetup.
    /// </summary>
    public class RequestVersion : Request
    {
        private readonly WebServiceDef.AboutServer.AboutServer request = null;
        private string build = string.Empty;
        private string licence = string.Empty;
        private string version = string.Empty;
        private string database = string.Empty;
        private double time = 0;
        private int backend = 0;
        private int baseiversion = 0;
        private int setupiversion = 0;
        private int backendmw = 0;
        private int cmmiversion = 0;
        public RequestVersion(string server)
            : base(server)
        {
            request = new NorsaVex.Compass.WebServiceDef.AboutServer.AboutServer();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);

        }
        protected override void DoRequest()
        {
            version = request.info(out build, out licence, out time, out database, out backend,
                out baseiversion, out setupiversion, out backendmw, out cmmiversion);
        }

        /// <summary>
        /// Before DoRequest has run, the strings are empty and the numbers are zero.
        /// </summary>
        public string GetResults(out string gbuild, out string glicence, out double gtime, out string gdatabase, out int gbackend, out int gsetup)
        {
            gbuild = build;
            glicence = licence;
            gtime = time;
            gdatabase = database;
            gbackend = backend;
            gsetup = setupiversion;
            return version;

        }
    }
}
