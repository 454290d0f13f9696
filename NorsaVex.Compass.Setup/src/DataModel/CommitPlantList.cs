/*
 * Works out which plant tree nodes differ from the copy stored on the setup service and sends only
 * those changes back, in a fixed order by node type and status. The constructor fetches the stored
 * tree through the local service URL, marks each edited node New, Modified or Unchanged, adds
 * stored nodes that are missing as Deleted, and then points the same SOAP client at the server
 * URL. DoRequest then sends the changed nodes group by group and stops at the first group that
 * fails. The human-readable change entries that CompareNodes collects are read back through
 * GetSetupChangesList.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using System.Xml.Serialization;
using NorsaVex.Compass;
using log4net;
namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Holds the edited tree (plantNodes), the stored tree (OriginalPlant), and the two lists
    /// derived from them; changedNodes is what DoRequest sends.
    /// </summary>
    internal class CommitPlantList : Request
    {
        private string key;
        private ServerSetupNode[] plantNodes;
        /// <summary>
        /// Each entry has the form "NodeName;field;", with one entry for every changed field of
        /// every modified node.
        /// </summary>
        private readonly ArrayList _setupChangesList = null;
        private ServerSetupNode[] OriginalPlant = null;
        private ServerSetupNode[] allNodes;
        private ServerSetupNode[] changedNodes;
        private ServerHeader header;
        /// <summary>
        /// Feedback from the most recent SavePlantTree call only, so after a failure it describes
        /// the group or channel that stopped the commit.
        /// </summary>
        private ServerFeedBack[] error;
        private SetupServer request;
        private XmlSerializer ser = new XmlSerializer(typeof(ServerSetupNode), new Type[] { typeof(PlantServerSetupNode) });
        private static readonly ILog log = LogManager.GetLogger(typeof(CommitPlantList));

        public CommitPlantList(string server, ServerHeader header, string nodeKey, PlantTreeProvider pv)
            : base(server)
        {
            _setupChangesList = new ArrayList();
            this.header = header;
            key = nodeKey;
            plantNodes = pv.PlantForDB;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);

            // If the provider has not built its database view yet, it is asked to do so before the
            // nodes are compared.
            if (plantNodes == null)
            {
                pv.DoSRequest(false);
                plantNodes = pv.PlantForDB;
            }

            // The stored tree is fetched through the local URL set above; the type argument is the
            // runtime type name of the node array.
            object t = request.GetOrg(key, plantNodes.GetType().Name);
            OriginalPlant = t as ServerSetupNode[];

            // With a stored tree and an existing plant, nodes are diffed: stored keys A, B, C (ids
            // 1, 2, 3) against edited A (changed), B (same), D (id 4) give A Modified, B
            // Unchanged, D New and C Deleted, so changedNodes is A, D, C and allNodes is A, B, D,
            // C.
            if (OriginalPlant != null && pv.NewPlant == false)
            {
                ArrayList changed = new ArrayList();
                ArrayList complete = new ArrayList();

                foreach (var n in plantNodes)
                {
                    complete.Add(n);

                    n.Status = CompareNodes(n);
                    if (n.Status != SetupStatus.Unchanged)
                        changed.Add(n);
                }
                ArrayList deleted = GetDeletedNodes(plantNodes);
                complete.AddRange(deleted);
                changed.AddRange(deleted);
                changedNodes = changed.ToArray(typeof(ServerSetupNode)) as ServerSetupNode[];
                allNodes = complete.ToArray(typeof(ServerSetupNode)) as ServerSetupNode[];
            }
            else
            {
                foreach (var n in plantNodes)
                    n.Status = SetupStatus.New;
                changedNodes = plantNodes;
                allNodes = plantNodes;
            }

            // All later calls, meaning the saves in DoRequest, go to the server URL rather than
            // the local one.
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        internal ServerSetupNode[] ChangedElements
        {
            get { return changedNodes; }
        }

        internal int NoOfChangedNodes
        {
            get { return changedNodes.Length; }
        }

        internal ServerSetupNode[] CompleteList
        {
            get { return allNodes; }
        }



        /// <summary>
        /// Matches edited and stored nodes by NodeId, whereas CompareNodes matches them by NodeKey.
        /// Stored nodes with no edited counterpart are flagged Deleted on the stored objects
        /// themselves and returned.
        /// </summary>
        private ArrayList GetDeletedNodes(ServerSetupNode[] plantNodes)
        {
            ArrayList deleted = new ArrayList();

            if (OriginalPlant != null)
            {
                foreach (ServerSetupNode org in OriginalPlant)
                {
                    ServerSetupNode editet = null;
                    foreach (ServerSetupNode node in plantNodes)
                    {
                        if (node.NodeId == org.NodeId)
                            editet = node;
                    }

                    if (editet == null)
                    {
                        org.Status = SetupStatus.Deleted;
                        deleted.Add(org);
                    }
                }
            }
            return deleted;
        }


        /// <summary>
        /// Returns New when no stored node has the same NodeKey. Otherwise it returns Modified or
        /// Unchanged, depending on what ReflectChanges finds against the first stored node with
        /// that key.
        /// </summary>
        private SetupStatus CompareNodes(ServerSetupNode newNode)
        {
            ServerSetupNode org = null;
            bool hasChanged = false;
            foreach (ServerSetupNode n in OriginalPlant)
            {
                if (n.NodeKey == newNode.NodeKey)
                {
                    // Status, the SMM standard module, and the plant GUID and language are copied
                    // from the stored node before the comparison, so these fields match the stored
                    // copy. The status is replaced by the caller with the value returned here.
                    newNode.Status = n.Status;
                    if (newNode is SmmServerSetupNode)
                        (newNode as SmmServerSetupNode).StandardModule = (n as SmmServerSetupNode).StandardModule;

                    if (newNode is PlantServerSetupNode)
                    {
                        (newNode as PlantServerSetupNode).StringGuid = (n as PlantServerSetupNode).SetupGuid.ToString();
                        (newNode as PlantServerSetupNode).Language = (n as PlantServerSetupNode).Language;
                    }

                    ReflectChanges ch = new ReflectChanges(newNode, n);
                    string[] changedFields;

                    // ReflectChanges receives the server name and returns the names of the
                    // differing fields.
                    if (ch.HasChanged(out changedFields, this.Server))
                    {
                        string occStr = string.Format("{0};", newNode.NodeName);
                        log.Debug(string.Format("Server setup Node changed id({0})", newNode.NodeName));
                        foreach (string str in changedFields)
                        {
                            log.Debug("   ---> " + str);
                            _setupChangesList.Add(occStr + string.Format("{0};", str));
                        }
                        hasChanged = true;
                    }
                    else
                        org = n;

                    break;
                }
            }
            if (org != null)
                return SetupStatus.Unchanged;
            else
                return hasChanged ? SetupStatus.Modified : SetupStatus.New;
        }

        /// <summary>
        /// Order matters: new plants and machines go first, then modifications, then new channels,
        /// and deletions run from channels up to plants. The first failing group ends the commit,
        /// and the loop body runs at most once because of the final break.
        /// </summary>
        protected override void DoRequest()
        {
            bool Error = false;
            while (!Error)
            {
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Plant, SetupStatus.New)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Machine, SetupStatus.New)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Plant, SetupStatus.Modified)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Machine, SetupStatus.Modified)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Channel, SetupStatus.Modified)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Channel, SetupStatus.New)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Channel, SetupStatus.Deleted)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Machine, SetupStatus.Deleted)))
                    break;
                if ((Error = SendtoServer(changedNodes, SetupNodeType.Plant, SetupStatus.Deleted)))
                    break;

                break;
            }
        }

        public ServerFeedBack[] GetResults()
        {
            return error;
        }

        /// <summary>
        /// Returns true on a server error. More than 50 channels of one status are sent one node
        /// per call, so 51 new channels mean 51 calls, stopping at the first failure. Any other
        /// group is sent in a single call.
        /// </summary>
        private bool SendtoServer(ServerSetupNode[] nodes, SetupNodeType type, SetupStatus what)
        {
            ArrayList changed = GetNodes(nodes, type, what);
            if (changed.Count > 0)
            {
                if (changed.Count > 50 && type == SetupNodeType.Channel)
                {
                    foreach (ServerSetupNode n in changed)
                    {
                        if (RequestServer(new[] { n }))
                            return true;
                    }
                }
                else
                {
                    return RequestServer(changed.ToArray(typeof(ServerSetupNode)) as ServerSetupNode[]);
                }
            }
            return false;

        }

        /// <summary>
        /// Only the first feedback entry is checked; a null or empty feedback array counts as
        /// success.
        /// </summary>
        private bool RequestServer(ServerSetupNode[] nodes)
        {
            error = request.SavePlantTree(header, key, nodes);
            if (error != null && error.Length > 0 && error[0].ErrorCode != 0)
                return true;
            return false;
        }


        /// <summary>
        /// The Plant type collects all plant-level node kinds, such as OPC servers, SMM, VIM and
        /// group nodes, so they are saved in the plant passes. Other types must match NodeType
        /// exactly.
        /// </summary>
        private ArrayList GetNodes(ServerSetupNode[] nodes, SetupNodeType type, SetupStatus what)
        {
            ArrayList changed = new ArrayList();
            foreach (var n in nodes)
            {
                if (n.Status == what)
                {
                    if (type == SetupNodeType.Plant)
                    {
                        if (n.NodeType == SetupNodeType.Plant ||
                            n.NodeType == SetupNodeType.Unspecified ||
                            n.NodeType == SetupNodeType.OpcServer ||
                            n.NodeType == SetupNodeType.Cmm ||
                            n.NodeType == SetupNodeType.Vc6000 ||
                            n.NodeType == SetupNodeType.Smm ||
                            n.NodeType == SetupNodeType.Vim ||
                            n.NodeType == SetupNodeType.Imex ||
                            n.NodeType == SetupNodeType.ResourceGroup ||
                            n.NodeType == SetupNodeType.MachineGroup)
                            changed.Add(n);
                    }
                    else if (n.NodeType == type)
                    {
                        changed.Add(n);
                    }
                }
            }
            return changed;
        }

        public ArrayList GetSetupChangesList()
        {
            return _setupChangesList;
        }
    }
}
