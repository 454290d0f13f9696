/*
 * Saves an edited plant setup to the server database in one commit session. The constructor checks
 * interface compatibility and, for a plant node, calls Preparedatabase: it stops acquisition,
 * reloads original unit data and opens or creates the database, which sets OpenDatabase, the
 * session header and the state. CommitAll then sorts the plant's nodes by type and removes
 * configuration files of deleted or renamed CMMs. It sends the deletions, commits the plant list,
 * saves the remaining units in a fixed order and closes the session through DoEndStuff. Each unit
 * goes through CommitNode, which builds a type-specific request on the shared open header and adds
 * change lines to _setupHasChangedList. That list is sent in a setup-changed notification only
 * when no step failed.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using log4net;

using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;


namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Holds the state of one commit session between the constructor and CommitAll: the session
    /// requests, the open header, the progress window and whether acquisition must be restarted.
    /// CommitAll relies on commitPlant and OpenDatabase. These are set only when the key is a plant
    /// node, the interface check passed and Preparedatabase got as far as the open request.
    /// </summary>
    class DatabaseCommitWrapper
    {

        /// <summary>
        /// Shared by all instances; CommitNode and CommitPlant write server error texts here, and
        /// channel saves also write debug lines.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(DatabaseCommitWrapper));

        /// <summary>
        /// Collects semicolon-separated change lines from Preparedatabase, CommitAll and CommitNode
        /// for the whole session. It is handed to the setup-changed notification only after a fully
        /// successful CommitAll, and nothing here clears it.
        /// </summary>
        protected ArrayList _setupHasChangedList = new ArrayList();

        /// <summary>
        /// Version check made once in the constructor; only its compatibility flag is read
        /// afterwards.
        /// </summary>
        protected SystemVersionProvider vs;
        /// <summary>
        /// Source of the original server-side plant data: whether the plant exists, its original
        /// nodes, the save size for the preparation progress bar and the original node for a given
        /// key.
        /// </summary>
        protected CommitHelper helper;
        /// <summary>
        /// Progress list entry last added by Preparedatabase; its text is extended with the outcome
        /// of the step it reports.
        /// </summary>
        protected ListViewItem line;

        /// <summary>
        /// Starts as Unavailable and stays there when the interface is incompatible. The
        /// constructor moves it to ServerConnected, Preparedatabase to a database result, and
        /// DoEndStuff back to ServerConnected.
        /// </summary>
        protected CommitState state = CommitState.Unavailable;
        /// <summary>
        /// Null unless the key is a plant node and Preparedatabase assigned OpenDatabase; CommitAll
        /// reads it without a check, so callers must only run CommitAll when it is set.
        /// </summary>
        protected CommitPlantList commitPlant;
        /// <summary>
        /// Current, edited plant tree. It supplies node names for progress lines, is passed to the
        /// plant list and machine state commits, and gets its NewPlant flag before the database is
        /// opened.
        /// </summary>
        protected PlantTreeProvider plant;
        /// <summary>
        /// Both serializers are created by CommitAll only when channels are present, then passed to
        /// every channel commit request.
        /// </summary>
        protected XmlSerializer channelSerializer;
        protected XmlSerializer measSerializer;
        /// <summary>
        /// Result of the open request. Its OpenHeader identifies the open session; CommitNode
        /// attaches it to every unit request and CommitPlant checks it first.
        /// </summary>
        protected StartSaveFeedback OpenDatabase;
        /// <summary>
        /// Assigned only on the compatible path; Preparedatabase and CommitAll read its Database
        /// name and string form.
        /// </summary>
        protected NodeKey key;
        /// <summary>
        /// Open and close requests for the server-side session, both addressed by the server name
        /// and the key string; end receives the session header after a successful open.
        /// </summary>
        protected RequestCommitStart start;
        protected RequestCommitEnd end;
        /// <summary>
        /// Stops acquisition in Preparedatabase and restarts it in DoEndStuff; its State is read
        /// both before stopping and after restarting.
        /// </summary>
        protected AcquisitionControl servercontrol;

        /// <summary>
        /// Localized suffixes for progress lines: OKTekst after a successful unit commit, DoneTekst
        /// or FailedTekst after an acquisition stop or restart, notchangedTekst when nothing was
        /// sent, and ServerRequestError when a request did not finish Ok.
        /// </summary>
        protected string OKTekst = SetupTextRepository.Instance.GetText("Datasave.ok.Text");
        protected string DoneTekst = SetupTextRepository.Instance.GetText("Datasave.done.Text");
        protected string FailedTekst = SetupTextRepository.Instance.GetText("Datasave.failed.Text");
        protected string notchangedTekst = SetupTextRepository.Instance.GetText("Datasave.nochange.Text");
        protected string ServerRequestError = SetupTextRepository.Instance.GetText("Datasave.serverrequest.Text");
        /// <summary>
        /// Working text of the step being reported; each step overwrites it and appends the
        /// response text when the line is shown.
        /// </summary>
        protected string messageText = "Initializing....";
        /// <summary>
        /// Single progress window for the whole session: Preparedatabase shows it and sets its
        /// ranges, CommitAll steps it, and DoEndStuff enables its close button.
        /// </summary>
        protected CommitProgress progress = new CommitProgress();

        /// <summary>
        /// Set by Preparedatabase when acquisition was running or in an unknown state; DoEndStuff
        /// then restarts it from ServerStopTime.
        /// </summary>
        protected bool ServerAcquisitionWasRunning = false;
        protected DateTime ServerStopTime = DateTime.Now;
        /// <summary>
        /// Owner window for the progress dialog, read once when the instance is created.
        /// </summary>
        protected Control MainWindow = SetupModel.Instance.WindowService.ApplicationWindow;

        /// <summary>
        /// Connects to the server for the given key and, for a plant node, prepares the database at
        /// once, so building an instance already stops acquisition and opens a session on the
        /// server.
        /// </summary>
        public DatabaseCommitWrapper(NodeKey key)
        {
            vs = new SystemVersionProvider(key);
            vs.DoSRequest(true);
            string Server = key.Server;
            // The helper is built before the compatibility check, so original plant data is set up
            // even when the check fails.
            helper = new CommitHelper(key);
            // Incompatible interface: only a message box is shown, state stays Unavailable and
            // none of the session fields are set, so commitPlant and OpenDatabase stay null.
            if (!vs.IsSetupInterfaceCompatible)
            {
                MessageBox.Show(SetupTextRepository.Instance.GetText("Setup.IncompatibleInterface.text"));
            }
            else
            {
                state = CommitState.ServerConnected;
                //prepare
                start = new RequestCommitStart(Server, key.ToString());
                end = new RequestCommitEnd(Server, key.ToString());
                // Both session requests use the application's shared request service, as every
                // request in this class does before BeginSync.
                start.RequestService = SetupModel.Instance.RequestService;
                end.RequestService = SetupModel.Instance.RequestService;
                this.key = key;
                plant = new PlantTreeProvider(key);
                // Built before Preparedatabase, which reads its State and may stop acquisition
                // through it.
                servercontrol = new AcquisitionControl(key);

                // Only plant nodes open the database and build the commit list; for any other key
                // state stays ServerConnected and commitPlant stays null.
                if (key.IsPlantNode)
                {
                    Preparedatabase();
                    // The commit list takes the header of the session Preparedatabase opened, so
                    // its plant request goes into that same session.
                    if (OpenDatabase != null)
                        commitPlant = new CommitPlantList(Server, OpenDatabase.OpenHeader, key.ToString(), plant);
                }
            }
        }


        /// <summary>
        /// Read-only view of how far construction and preparation got: Unavailable,
        /// ServerConnected, DatabaseReady, AlreadyExist or NoLicense as set in this class.
        /// </summary>
        public CommitState State
        {
            get
            {
                return state;
            }
        }


        /// <summary>
        /// Runs the whole commit and returns true only when every delete, the plant commit and
        /// every save succeeded. A failed unit does not stop the others, but a failed plant commit
        /// closes the session at once and skips all saves. The first entry of the complete list is
        /// used as the plant node in every change line.
        /// </summary>
        internal bool CommitAll()
        {
            // Set by any failed unit; the run continues so the progress list shows the outcome of
            // every unit.
            bool failure = false;
            // SOAP 1.2 client for the setup service, used here only to clean up server files after
            // successful deletions.
            NorsaVex.Compass.Setup.CompassSimulator.SetupServer CMMService = new NorsaVex.Compass.Setup.CompassSimulator.SetupServer() { SoapVersion = SoapProtocolVersion.Soap12 };
            // The URL is resolved from the configured setup server name, with the client's
            // generated URL passed in as the second argument.
            CMMService.Url = NorsaVex.Compass.GlobalSettings.GetSetupServiceUrl(NorsaVex.Compass.GlobalSettings.SetupServerName, CMMService.Url);
            string responseText;
            // One list per unit type; the order in which the passes below walk these lists sets
            // the order of server commits.
            ArrayList machineList = new ArrayList();
            ArrayList cmmList = new ArrayList();
            ArrayList vc6List = new ArrayList();
            ArrayList chList = new ArrayList();
            ArrayList vimList = new ArrayList();
            ArrayList imexList = new ArrayList();

            //
            // Build complete list of objects that has changed
            //

            foreach ( ServerSetupNode setupNode in commitPlant.ChangedElements )
            {
                // Every changed non-plant node adds one line before any request is sent, so the
                // list also holds units whose commit may fail later; it is only published if
                // nothing fails.
                if ( setupNode.NodeType != SetupNodeType.Plant )
                {
                    CommitKey nodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                    // The format string skips indexes 1 and 4, so the plant name passed twice
                    // never reaches the text; only machine name, database, node type, node name
                    // and status appear, separated by semicolons.
                    _setupHasChangedList.Add( string.Format( "{0};{2};{3};{5};{6}",
                                            System.Environment.MachineName,
                                            commitPlant.CompleteList[0].NodeName,
                                            string.Format( "database: {0}", key.Database ),
                                            setupNode.NodeType,
                                            commitPlant.CompleteList[0].NodeName, 
                                            setupNode.NodeName,
                                            setupNode.Status ) );
                }
            }

            // Plant-level change entries from the commit list, each a semicolon-terminated string.
            // Example: machine M, database D, plant type P and entry "x;y;" give the line
            // "M;database: D;P;x;y".
            ArrayList obList = commitPlant.GetSetupChangesList();

            foreach ( string obState in obList )
            {
                // Indexes 0, 2, 3 and 4 are used, so the plant name at index 1 is left out; the
                // trailing semicolon is trimmed from each state entry so the joined line does not
                // end in an empty field.
                _setupHasChangedList.Add( string.Format( "{0};{2};{3};{4}",
                                        System.Environment.MachineName,
                                        commitPlant.CompleteList[0].NodeName,
                                        string.Format( "database: {0}", key.Database ),
                                        commitPlant.CompleteList[0].NodeType,
                                        obState.TrimEnd( System.Convert.ToChar( ";" ) ) ) );
            }


            // Sorts the complete node list by type. Plant, Smm, OpcServer and ResourceGroup nodes
            // get no unit commit of their own, and default machines are left out.
            foreach ( ServerSetupNode setupNode in commitPlant.CompleteList )
            {
                // Each key carries the node's status and name; the status decides between the
                // delete and save passes, and the name is used in progress text and change lines.
                CommitKey currentNodeCommitKey;
                switch ( setupNode.NodeType )
                {
                    case SetupNodeType.Plant:
                        break;
                    case SetupNodeType.Smm:
                        break;
                    case SetupNodeType.OpcServer:
                        break;
                    case SetupNodeType.ResourceGroup:
                        break;
                    case SetupNodeType.Channel:
                        currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                        currentNodeCommitKey.State = setupNode.Status;
                        currentNodeCommitKey.Name = setupNode.NodeName;
                        chList.Add( currentNodeCommitKey );
                        break;
                    case SetupNodeType.Cmm:
                        currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                        currentNodeCommitKey.State = setupNode.Status;
                        currentNodeCommitKey.Name = setupNode.NodeName;
                        cmmList.Add( currentNodeCommitKey );
                        break;
                    case SetupNodeType.Machine:
                        // Default machines get no key, so they are neither deleted nor saved in
                        // the passes below and are not counted in the progress maximum.
                        if ( ( setupNode as MachineServerSetupNode ).DefaultMachine == false )
                        {
                            currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                            currentNodeCommitKey.State = setupNode.Status;
                            currentNodeCommitKey.Name = setupNode.NodeName;
                            machineList.Add( currentNodeCommitKey );
                        }
                        break;
                    case SetupNodeType.Vc6000:
                        currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                        currentNodeCommitKey.State = setupNode.Status;
                        currentNodeCommitKey.Name = setupNode.NodeName;
                        vc6List.Add( currentNodeCommitKey );
                        break;
                    case SetupNodeType.Vim:
                        currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                        currentNodeCommitKey.State = setupNode.Status;
                        currentNodeCommitKey.Name = setupNode.NodeName;
                        vimList.Add( currentNodeCommitKey );
                        break;
                    case SetupNodeType.Imex:
                        currentNodeCommitKey = new CommitKey( new NodeKey( setupNode.NodeKey ) );
                        currentNodeCommitKey.State = setupNode.Status;
                        currentNodeCommitKey.Name = setupNode.NodeName;
                        imexList.Add( currentNodeCommitKey );
                        break;
                }
            }
            // The two extra steps are the plant commit and the final step before the closing
            // message. VIM and Imex units are not counted, so with three channels and one CMM the
            // maximum is 2 + 3 + 1 = 6 even if VIM or Imex saves also step the bar.
            int nodes = 2 + cmmList.Count + chList.Count + machineList.Count + vc6List.Count;
            progress.progressBar1.Maximum = nodes;

            // The init line is shown before any server call; the bar's minimum and step were set
            // by Preparedatabase.
            progress.ShowTextLine( SetupTextRepository.Instance.GetText( "Datasave.init.Text" ));

            // The serializers are only needed by channel commits, so they are built once here and
            // shared; with no channels they stay null and are never used.
            if (chList.Count > 0)
            {
                channelSerializer = new XmlSerializer(typeof(BaseChannelSetup));
                measSerializer = new XmlSerializer(typeof(MeasurementSetup));
            }

            //commit order:
            //1 delete CMMs
            //   remove configuration
            //2 delete Channels -> cleanup

            foreach (CommitKey nodeCommitKey in cmmList)
            {
                // The original node holds the name the configuration file was stored under, while
                // the key's Name is the current, possibly edited name. Example: a CMM renamed from
                // A to B has original name A and key name B, so the file for A is removed even
                // though the CMM itself is kept.
                ServerSetupNode snode = helper.GetOrgNode(nodeCommitKey.Key);
                // A CMM that is deleted or renamed has its configuration file removed under its
                // old name, taken from the original node. A node with no original node has no
                // stored configuration file and is skipped here.
                if (snode != null && (nodeCommitKey.State == SetupStatus.Deleted ||
                    snode.NodeName != nodeCommitKey.Name))
                {
                        // This removal goes through the preference service directly, not through a
                        // commit request, and does not set failure.
                        messageText = snode.NodeName + ": Removing CMM Configuration file on CVM";
                        SetupModel.Instance.PreferenceService.RemoveCMMConfig(GlobalSettings.SetupServerName,
                            nodeCommitKey.Key.Database, snode.NodeName);
                        progress.StepProgressBar(messageText);
                } 
            }


            // Channels and machine states are deleted before CMMs and racks, so children go before
            // the units they hang on.
            foreach ( CommitKey nodeCommitKey in chList )
            {
                // Only deleted channels are handled in this pass; new and modified channels wait
                // until after the plant commit.
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                        // Only the channel delete line carries a time stamp, formatted as hours,
                        // minutes, seconds and hundredths, for example "14:05:09.37".
                        messageText = DateTime.Now.ToString("HH:mm:ss.ff") + ": " + nodeCommitKey.Name + ": Deleting Channel Setup... ";
                        // For a deleted key CommitNode sends the delete request directly and adds
                        // a "deleted" change line on success.
                        if (CommitNode(nodeCommitKey, NodeType.Channel, out responseText))
                        {
                            // Leftover server files for the deleted node are cleaned up only after
                            // the delete commit succeeds.
                            CMMService.CleanupFiles(new WServerHeader(nodeCommitKey.Key.ToString()).Org, nodeCommitKey.Key.ToString());
                            progress.StepProgressBar(messageText + responseText);
                        }
                        else
                        {
                            progress.StepProgressBarError(messageText + responseText);
                            failure = true;
                        }
                }
            }

            //
            // Delete Machines here
            //

            foreach ( CommitKey nodeCommitKey in machineList )
            {
                // Deleted machine states go after channels and before CMMs; a failure is shown and
                // recorded, and the loop moves on to the next machine.
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                    messageText = nodeCommitKey.Name + ": Deleting Machine State Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Machine, out responseText ) )
                    {
                        CMMService.CleanupFiles( new WServerHeader( nodeCommitKey.Key.ToString() ).Org, nodeCommitKey.Key.ToString() );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        progress.StepProgressBarError(messageText + responseText);
                        failure = true;
                    }
                }
            }

            // CMM deletes run after the first pass removed the configuration files, so a deleted
            // CMM loses its file before its setup is deleted.
            foreach ( CommitKey nodeCommitKey in cmmList )
            {
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                    messageText = nodeCommitKey.Name + ": Deleting CMM Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Cmm, out responseText ) )
                    {
                        CMMService.CleanupFiles( new WServerHeader( nodeCommitKey.Key.ToString() ).Org, nodeCommitKey.Key.ToString() );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                     
                    {
                        progress.StepProgressBarError(messageText + responseText);
                        failure = true;
                    }
                }
            }

            // Racks, VIM and Imex units are deleted last among the units, each with the same
            // cleanup on success as the passes above.
            foreach ( CommitKey nodeCommitKey in vc6List )
            {
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                    messageText = nodeCommitKey.Name + ": Deleting VC6000 Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Vc6000, out responseText ) )
                    {
                        CMMService.CleanupFiles( new WServerHeader( nodeCommitKey.Key.ToString() ).Org, nodeCommitKey.Key.ToString() );
                        progress.StepProgressBar(messageText + responseText);
                    }                   
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }
            foreach ( CommitKey nodeCommitKey in vimList )
            {
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                    messageText = nodeCommitKey.Name + ": Deleting VIM Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Vim, out responseText ) )
                    {
                        CMMService.CleanupFiles( new WServerHeader( nodeCommitKey.Key.ToString() ).Org, nodeCommitKey.Key.ToString() );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }

            foreach ( CommitKey nodeCommitKey in imexList )
            {
                if ( nodeCommitKey.State == SetupStatus.Deleted )
                {
                    messageText = nodeCommitKey.Name + ": Deleting Imex Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Imex, out responseText ) )
                    {
                        CMMService.CleanupFiles( new WServerHeader( nodeCommitKey.Key.ToString() ).Org, nodeCommitKey.Key.ToString() );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                     
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }

            //Now commit changes:
            //1 Plant
            //2 CMMs
            //3 VC6000
            //4 VIM
            //5 Imex
            //6 Machines
            //7 Channels

            if ( CommitPlant( commitPlant, out responseText ) )
                progress.StepProgressBar(responseText);
            else                
            {
                // A failed plant commit closes the session and restarts acquisition through
                // DoEndStuff, then returns without saving any unit and without the change
                // notification; deletes sent earlier are not undone here.
                DoEndStuff( SetupTextRepository.Instance.GetText( "Datasave.plantfailed.Text" ));
                return false;
            }


            // Save order is CMMs, racks, VIM, Imex, machine states, then channels, so every unit a
            // channel refers to is already stored when the channel is saved.
            foreach ( CommitKey nodeCommitKey in cmmList )
            {
                // Every non-deleted CMM key is handed to CommitNode, which itself skips units
                // whose request state is neither New nor Modified and reports them with the
                // no-change text.
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    // The message name comes from the current plant tree; a key missing from it is
                    // still committed, only shown with a placeholder name.
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    if ( nvo != null )
                        messageText = nvo.NodeName + ": Saving CMM Setup... ";
                    else
                        messageText = "Unknown Node?: Saving CMM Setup... ";

                    if ( CommitNode( nodeCommitKey, NodeType.Cmm, out responseText ) )
                    {
                        // The provider made after a successful commit is never used here; any
                        // effect comes only from its constructor.
                        CMMSetupProvider pv = new CMMSetupProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }            

            // Racks are saved after CMMs and before VIM, Imex, machine states and channels.
            foreach ( CommitKey nodeCommitKey in vc6List )
            {
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    if ( nvo != null )
                        messageText = nvo.NodeName + ": Saving VC6000 Setup... ";
                    else
                        messageText = "Unknown Node?: Saving VC6000 Setup... ";
                    
                    if ( CommitNode( nodeCommitKey, NodeType.Vc6000, out responseText ) )
                    {
                        RackProvider pv = new RackProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }
           
            // VIM units follow racks; a failed VIM save sets failure like any other unit.
            foreach ( CommitKey nodeCommitKey in vimList )
            {
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    if ( nvo != null )                    
                        messageText = nvo.NodeName + ": Saving VIM Setup... ";                    
                    else                     
                        messageText = "Unknown Node?: Saving Vim Setup... ";
                    
                    if ( CommitNode( nodeCommitKey, NodeType.Vim, out responseText ) ==true)
                    {
                        VIMResourceProvider pv = new VIMResourceProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }

            // Imex units are saved after VIM and before machine states.
            foreach ( CommitKey nodeCommitKey in imexList )
            {
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    if ( nvo != null )
                        messageText = nvo.NodeName + ": Saving Imex Node Setup... ";
                    else                    
                        messageText = "Unknown Node?: Saving Imex Node Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Imex, out responseText ) )
                    {
                        ImexResourceProvider pv = new ImexResourceProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }

            // Machine states are saved after all hardware units and before channels.
            foreach ( CommitKey nodeCommitKey in machineList )
            {
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    if ( nvo != null )                    
                        messageText = nvo.NodeName + ": Saving Machine State Setup... ";                    
                    else
                        messageText = "Unknown Node?: Saving Machine State Setup... ";

                    if ( CommitNode( nodeCommitKey, NodeType.Machine, out responseText ) )
                    {
                        MachineStateProvider pv = new MachineStateProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else                    
                    {
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }
            }

            // Channels are saved last; a channel key missing from the plant tree is still sent and
            // logged under the placeholder name.
            foreach ( CommitKey nodeCommitKey in chList )
            {
                if ( nodeCommitKey.State != SetupStatus.Deleted )
                {
                    ServerSetupNode nvo = plant.GetNode( nodeCommitKey.Key );
                    string nodename = nvo != null ? nvo.NodeName : "Unknown Node?";

                    messageText =nodename + ": Saving Channel Setup... ";
                    if ( CommitNode( nodeCommitKey, NodeType.Channel, out responseText ) )
                    {
                        // Channel outcomes are also written to the debug log, which no other unit
                        // type does here.
                        log.Debug( string.Format( "ok channel {0}", nodename ) );
                        ChannelProvider pv = new ChannelProvider( nodeCommitKey.Key );
                        progress.StepProgressBar(messageText + responseText);
                    }
                    else
                    {
                        log.Debug( string.Format( "channel {0} failed", nodename ) );
                        failure = true;
                        progress.StepProgressBarError(messageText + responseText);
                    }
                }

            }

            // This is the last of the steps counted in the progress maximum.
            progress.StepProgressBar();
            //now finishup
            if (failure)
                DoEndStuff( SetupTextRepository.Instance.GetText( "Datasave.commitfailed.Text" ));
            else
            {
                // The change notification follows the session close and carries every line
                // collected since construction, including the per-node lines added before any
                // request was sent.
                DoEndStuff( SetupTextRepository.Instance.GetText( "Datasave.commitsuccess.Text" ));
                CompassSetupService.SetupHasChangedEventArgs setupEv = new CompassSetupService.SetupHasChangedEventArgs( _setupHasChangedList );
                SetupModel.Instance.CompassSetupServiceInstance.NotifySetupHasChanged( setupEv );
            }

            // False when any unit failed, even though the session was closed and acquisition
            // restarted.
            return !failure;
        }


        /// <summary>
        /// Ends the server-side commit session and restarts acquisition if it was stopped or its
        /// state was unknown before the save. It runs on both success and failure, so acquisition
        /// is never left stopped after an attempt.
        /// </summary>
        protected void DoEndStuff(string message)
        {
            // Closes the session with the header set after a successful open; state goes back to
            // ServerConnected whatever the outcome of the commit.
            end.BeginSync();
            state = CommitState.ServerConnected;
            // ServerAcquisitionWasRunning is true when Preparedatabase found acquisition running
            // or in an unknown state and stopped it.
            if (ServerAcquisitionWasRunning)
            {
                messageText = SetupTextRepository.Instance.GetText("Datasave.restart.Text");
                // Acquisition restarts from the time it was stopped so the gap left by the save
                // can be accounted for.
                servercontrol.Start(ServerStopTime);
                // The restart result is read back from the control's State rather than from Start.
                // A failed restart is only shown as a warning and does not change the value
                // CommitAll returns.
                if (servercontrol.State == AcquisitionControl.AcquisitionState.Running)
                    progress.StepProgressBar(messageText + DoneTekst);
                else
                    progress.StepProgressBarWarning( messageText + FailedTekst );
            }

            // The closing message is added after any restart line, so it is the last line in the
            // list.
            progress.StepProgressBar( message );
            // Toggling TopMost brings the progress window to the front once without keeping it
            // above other windows.
            progress.TopMost = true;
            progress.BringToFront();
            progress.TopMost = false;
            // The close button is enabled here and on the license error path in Preparedatabase.
            progress.CloseBtn.Enabled = true;
            SetupModel.Instance.CompassSetupServiceInstance.NotifiView();
        }



        /// <summary>
        /// Commits one unit of the given type. It returns true on success, and also when the unit
        /// has no changes, and puts the text to show in responseText. If the database header is
        /// missing, or the type has no case here, no request is built and the result is "Internal
        /// Error".
        /// </summary>
        protected bool CommitNode(CommitKey nodeCommitKey, NodeType nodeType, out string responseText)
        {
            // Each case builds the provider from the key and an observer on the unit object's
            // State property. Only when a session header exists does it also build the
            // type-specific request.
            IProvider nodeProvider = null;
            Request cmd = null;
            PropertyObserver observer = null;
            string Server = nodeCommitKey.Key.Server;
            // NodeType values without a case leave cmd null and end in the internal error result
            // below.
            switch (nodeType)
            {
                case NodeType.Vc6000:
                    nodeProvider = new RackProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((RackProvider)nodeProvider).Rack, "State");
                    // OpenDatabase itself is read here, so this method needs Preparedatabase to
                    // have assigned it; a null header only leaves cmd null.
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitRackSetup(Server, OpenDatabase.OpenHeader, nodeCommitKey, (RackProvider)nodeProvider,
                                   commitPlant.CompleteList);
                    break;
                case NodeType.Channel:
                    nodeProvider = new ChannelProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((ChannelProvider)nodeProvider).Channel, "State");
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitChannelSetup(Server, OpenDatabase.OpenHeader, nodeCommitKey, (ChannelProvider)nodeProvider, channelSerializer,
                                   measSerializer);
                    break;
                case NodeType.Cmm:
                    nodeProvider = new CMMSetupProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((CMMSetupProvider)nodeProvider).CMM, "State");
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitCMMSetup( Server, OpenDatabase.OpenHeader, nodeCommitKey, ( CMMSetupProvider ) nodeProvider );
                    break;
                case NodeType.Machine:
                    nodeProvider = new MachineStateProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((MachineStateProvider)nodeProvider).MachineState, "State");
                    // The machine state request also receives the complete node list and the
                    // current plant tree.
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitMachineState(Server, OpenDatabase.OpenHeader, nodeCommitKey, (MachineStateProvider)nodeProvider,
                                   commitPlant.CompleteList, plant);
                    break;
                case NodeType.Vim:
                    nodeProvider = new VIMResourceProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((VIMResourceProvider)nodeProvider).VIM, "State");
                    // VIM and Imex requests take the server straight from the key, the same value
                    // as Server above.
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitVIMSetup(nodeCommitKey.Key.Server, OpenDatabase.OpenHeader, nodeCommitKey, (VIMResourceProvider) nodeProvider );
                    break;
                case NodeType.Imex:
                    nodeProvider = new ImexResourceProvider(nodeCommitKey.Key);
                    observer = new PropertyObserver(((ImexResourceProvider)nodeProvider).Imex, "State");
                    if ( OpenDatabase.OpenHeader != null )
                        cmd = new CommitImexSetup(nodeCommitKey.Key.Server, OpenDatabase.OpenHeader, nodeCommitKey, (ImexResourceProvider) nodeProvider );
                    break;
            }
            //if delete or new or modified
            if (cmd != null)
            {
                // Deleted nodes are sent without checking their state, because the provider may no
                // longer hold meaningful data for them.
                if (nodeCommitKey.State == SetupStatus.Deleted)
                {
                    // The request service must be set before BeginSync, as for every request in
                    // this class.
                    cmd.RequestService = SetupModel.Instance.RequestService;
                    // FinishedResult is read right after BeginSync returns, so the outcome of the
                    // request is known by then.
                    cmd.BeginSync();
                    if (cmd.FinishedResult == Request.FinishedResults.Ok)
                    {
                        // Results are read through ICommitRequest, which every request type built
                        // above is cast to.
                        ServerFeedBack feedback = ((ICommitRequest)cmd).GetResults();
                        // A null feedback counts as success; only a non-zero error code fails.
                        if (feedback != null && feedback.ErrorCode != 0)
                        {
                            log.Error((feedback.ErrorText));
                            responseText = " Delete failed: " + feedback.ErrorText;
                            return false;
                        }
                        // Example: machine M, database D, type Channel and name C give
                        // "M;database: D;Channel;C;C deleted"; index 1, the plant name, is
                        // skipped.
                        _setupHasChangedList.Add( string.Format( "{0};{2};{3};{4};{5}",
                                                                 System.Environment.MachineName,
                                                                 commitPlant.CompleteList[0].NodeName,
                                                                 string.Format( "database: {0}", nodeProvider.Key.Database ),
                                                                 nodeType.ToString(),
                                                                 nodeCommitKey.Name,
                                                                 nodeCommitKey.Name + " deleted" ) );

                        responseText = OKTekst;
                        return true;
                    }
                    // The request did not finish Ok, so no feedback is read and the step fails
                    // with the server request text.
                    responseText = ServerRequestError;
                    return false;
                }
                {
                    // The delete branch above returns in every case, so this block handles only
                    // non-deleted keys. The state to commit is taken from the request, not from
                    // the key.
                    SetupStatus newStatus = ((ICommitRequest)cmd).GetState();
                    if (newStatus == SetupStatus.Modified || newStatus == SetupStatus.New)
                    {
                        // The unit's State property is set through the observer before sending, so
                        // the provider carries the status being committed.
                        observer.Value = newStatus;
                        cmd.RequestService = SetupModel.Instance.RequestService;
                        cmd.BeginSync();
                        if (cmd.FinishedResult == Request.FinishedResults.Ok)
                        {
                            ServerFeedBack feedback = ((ICommitRequest)cmd).GetResults();
                            if (feedback != null && feedback.ErrorCode != 0)
                            {
                                log.Error((feedback.ErrorText));
                                responseText = feedback.ErrorText;
                                return false;
                            }
                            // Each change entry the request reports becomes one line, with the
                            // unit type and name in front and its trailing semicolon trimmed.
                            ArrayList setupChangesObjectStateList = ((ICommitRequest)cmd).GetSetupChangesList();
                            foreach ( string setupObjectState in setupChangesObjectStateList )
                                _setupHasChangedList.Add( string.Format( "{0};{2};{3};{4};{5}",
                                                              System.Environment.MachineName,
                                                              commitPlant.CompleteList[0].NodeName,
                                                              string.Format( "database: {0}", nodeProvider.Key.Database ),
                                                              nodeType,
                                                              nodeCommitKey.Name,
                                                              setupObjectState.TrimEnd( System.Convert.ToChar( ";" ) ) ) );

                            // Success is reported only after all change lines of this unit were
                            // added.
                            responseText = OKTekst;
                            return true;
                        }
                        responseText = ServerRequestError;
                        return false;
                    }
                    // Neither New nor Modified: nothing is sent and the step counts as a success
                    // with the no-change text.
                    responseText = notchangedTekst;
                    return true;
                }
            }
            // Reached when cmd is null, because the type matched no case or no session header was
            // available.
            log.Error( "CommitDevice: Illegal or unknown devicetype" );
            responseText = "Internal Error";
            return false;
        }

        /// <summary>
        /// Commits the plant node list. With no changed nodes it succeeds without a server call; a
        /// failed request or a non-zero first error code returns false.
        /// </summary>
        private bool CommitPlant(CommitPlantList cmd, out string textResponse)
        {
            // OpenDatabase must be non-null here; only a missing header inside it leads to the
            // internal error branch.
            if ( OpenDatabase.OpenHeader != null )
            {
                textResponse = SetupTextRepository.Instance.GetText( "Datasave.saveplant.Text" );
                // With no changed nodes no request is sent and the plant step succeeds with the
                // no-change text.
                if ( cmd.NoOfChangedNodes > 0 )
                {
                    cmd.RequestService = SetupModel.Instance.RequestService;
                    cmd.BeginSync();
                    // A request that did not finish Ok falls through to the false result below
                    // with only the save-plant text.
                    if ( cmd.FinishedResult == Request.FinishedResults.Ok )
                    {
                        ServerFeedBack[] feedback = cmd.GetResults();
                        // Only the first feedback entry is checked for an error.
                        if ( feedback != null && feedback[0].ErrorCode != 0 )
                        {
                            log.Error( ( feedback[0].ErrorText ) );
                            // The error text is appended to the save-plant text, so the progress
                            // line shows both.
                            textResponse += feedback[0].ErrorText;
                            return false;
                        }
                        textResponse += OKTekst;
                        return true;
                    }
                }
                else
                {
                    // The no-change text is appended to the save-plant prefix, and CommitAll
                    // treats this as success.
                    textResponse += notchangedTekst;
                    return true;
                }
                // Reached only when changes existed but the request did not finish Ok.
                return false;
            }
            else
            {
                // CommitAll treats this like any failed plant commit and closes the session.
                log.Error( "CommitPlant: OpenHeader is missing" );
                textResponse = "Internal Error";
                return false;
            }
        }


        /// <summary>
        /// Runs from the constructor for plant nodes. It stops acquisition, refreshes the original
        /// data for every existing unit, then opens the database, or creates it for a new plant,
        /// and sets state to match.
        /// </summary>
        private void Preparedatabase()
        {
            // A plant with no original node on the server is treated as a new database.
            bool newdatabase = helper.OrgPlantNode == null;

            // The bar starts at 1 with step 1; each phase below sets its own range.
            progress.progressBar1.Minimum = 1; progress.progressBar1.Step = 1;
            progress.Message.Items.Clear();
            // Show with an owner opens the dialog modeless, so the rest of this method runs while
            // it is visible.
            progress.Show(MainWindow);

            // For a plant not yet on the server acquisition is not touched and no original data is
            // reloaded; only the open or create step runs.
            if (helper.ExistOnServer)
            {
                progress.ShowHeader( "Preparing to save..." );
                // The checking steps below advance the bar within the range given by
                // PlantSaveSize.
                progress.progressBar1.Maximum = helper.PlantSaveSize;

                // Acquisition must be stopped before the database is written. If stopping fails
                // the method returns early, OpenDatabase stays null and no commit list is built.
                if (servercontrol.State == AcquisitionControl.AcquisitionState.Running)
                {
                    ServerAcquisitionWasRunning = true;
                    // The stop time is taken just before the stop request and is later passed to
                    // Start when acquisition is restarted.
                    ServerStopTime = DateTime.Now;
                    messageText = SetupTextRepository.Instance.GetText( "Datasave.stop.Text" );
                    line = new ListViewItem( messageText );
                    progress.Message.Items.Add(line);
                    line.EnsureVisible();
                    // Refresh repaints the dialog at once, so the line shows before the blocking
                    // stop call.
                    progress.Refresh();
                    if (servercontrol.Stop())
                    {
                        line.Text += DoneTekst;
                        progress.Refresh();
                    }
                    else
                    {
                        line.Text += SetupTextRepository.Instance.GetText( "Datasave.cannotstop.Text" );
                        progress.Refresh();
                        return;
                    }
                }
                else if (servercontrol.State == AcquisitionControl.AcquisitionState.Unknown)
                {
                    // An unknown state is handled like a running one: a stop is tried and a
                    // restart follows in DoEndStuff.
                    ServerAcquisitionWasRunning = true;
                    ServerStopTime = DateTime.Now;
                    messageText = SetupTextRepository.Instance.GetText( "Datasave.trying.Text" );
                    line = new ListViewItem(messageText);
                    progress.Message.Items.Add(line);
                    line.EnsureVisible();
                    progress.Refresh();
                    if (servercontrol.Stop())
                    {
                        line.Text += DoneTekst;
                        progress.Refresh();
                    }
                    else
                    {
                        line.Text += SetupTextRepository.Instance.GetText( "Datasave.cannotstop.Text" );
                        progress.Refresh();
                        return;
                    }
                }

                // Original data is reloaded for each existing unit so deletes and renames can be
                // compared with the stored setup. Default machines are skipped.
                foreach ( ServerSetupNode orgNode in helper.OriginalPlant )
                {
                    IProvider nodeProvider = null;
                    // Name lookup uses the current plant tree; a unit deleted from the tree shows
                    // as "Unknown".
                    ServerSetupNode nvo = plant.GetNode( new NodeKey( orgNode.NodeKey ) );
                    if ( nvo != null )                    
                        messageText = nvo.NodeName + ": Saving Channel Setup... ";
                    else                     
                        messageText = "Unknown Node?: Saving Channel Setup... ";

                    switch ( orgNode.NodeType )
                    {
                        case SetupNodeType.Channel:
                            nodeProvider = new ChannelProvider( new NodeKey( orgNode.NodeKey ) );

                            break;
                        case SetupNodeType.Cmm:
                            nodeProvider = new CMMSetupProvider( new NodeKey( orgNode.NodeKey ) );
                            break;
                        case SetupNodeType.Machine:
                            if ( ( orgNode as MachineServerSetupNode ).DefaultMachine == false )
                            {
                                nodeProvider =
                                    new MachineStateProvider( new NodeKey( orgNode.NodeKey ) );
                            }
                            break;
                        case SetupNodeType.Vc6000:
                            nodeProvider = new RackProvider( new NodeKey( orgNode.NodeKey ) );
                            break;
                        case SetupNodeType.Vim:
                            nodeProvider = new VIMResourceProvider( new NodeKey( orgNode.NodeKey ) );
                            break;
                        case SetupNodeType.Imex:
                            nodeProvider = new ImexResourceProvider( new NodeKey( orgNode.NodeKey ) );
                            break;
                        case SetupNodeType.Smm:
                            break;
                        case SetupNodeType.OpcServer:
                            break;
                        case SetupNodeType.ResourceGroup:
                            break;
                    }

                    // Only unit types with a provider are reloaded and counted as a checking step;
                    // Smm, OpcServer, ResourceGroup and default machines are passed over.
                    if ( nodeProvider != null )
                    {
                        nodeProvider.OrgUpdate();

                        string nodename = nvo != null ? nvo.NodeName : "Unknown";


                        progress.StepProgressBar( "Checking data: " + nodename );
                    }
                }
            }

            //
            //  Create the database if the plant is new
            //
            progress.ShowHeader( "Saving the Compass database..." );
            // The bar is reset to its start for the open phase; its maximum keeps the last value
            // set.
            progress.progressBar1.Minimum = 1;
            progress.progressBar1.Value = 1;
            progress.progressBar1.Step = 1;

            // Whether the plant is new decides between the create and open texts shown for this
            // step.
            messageText = newdatabase?SetupTextRepository.Instance.GetText( "Datasave.create.Text" ):SetupTextRepository.Instance.GetText( "Datasave.open.Text" );

            // NewPlant is set on the plant tree before the open request is sent.
            plant.NewPlant = newdatabase;

            line = new ListViewItem(messageText);
            progress.Message.Items.Add(line);
            line.EnsureVisible();

            progress.Refresh();

            
            OpenDatabase = new StartSaveFeedback();
            // A header is set before the start request; if the request fails, this header stays in
            // place and state stays Unavailable.
            OpenDatabase.OpenHeader = new WServerHeader( key.ToString() ).W;

            // The open request runs synchronously; its result is read right after.
            start.BeginSync();            
            // State drops to Unavailable before the result is read, so any outcome other than the
            // cases below leaves it there.
            state = CommitState.Unavailable;
            if ( start.FinishedResult == Request.FinishedResults.Ok )
            {
                // GetResults replaces OpenDatabase through its out parameter with the server's
                // answer, which carries the session header and whether the database was newly
                // created.
                ServerFeedBack feedback = start.GetResults( out OpenDatabase );
                if ( feedback != null && feedback.ErrorCode == 0 )
                {
                    // A new plant is ready only if the server reports it actually created the
                    // database; otherwise a database of that name already exists.
                    if ( OpenDatabase.NewCreated && newdatabase )
                    {
                        state = CommitState.DatabaseReady;
                        // Example: machine M and database D give the line "M;database:
                        // D;Database;D -> created".
                        _setupHasChangedList.Add( string.Format( "{0};{1};{2};{3} -> {4}",
                                                      System.Environment.MachineName,
                                                      string.Format( "database: {0}", key.Database ),
                                                      "Database", key.Database, "created" ) );
                    }
                    else if ( newdatabase ) state = CommitState.AlreadyExist;
                    else
                        state = CommitState.DatabaseReady;
                    // The end request must use the header returned by the open so it closes the
                    // same session.
                    end.Header = OpenDatabase.OpenHeader;
                }
                else if ( feedback != null && feedback.ErrorCode == -2 )
                {
                    // The code treats error code -2 as a missing license; the error line is shown
                    // and the close button enabled. Any other error code or a null feedback leaves
                    // state Unavailable with no further message.
                    state = CommitState.NoLicense;
                    progress.StepProgressBarError(SetupTextRepository.Instance.GetText("Setup.InvalidLicense.Text"));
                    progress.CloseBtn.Enabled = true;
                }                
            }
        }


    }
    
}
