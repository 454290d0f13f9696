/*
 * Prepares and sends one VC6000 rack setup through the setup service, and records which rack
 * fields changed compared to the stored copy. The constructor loads the stored rack through the
 * local URL and chooses the rack to send: the stored one marked Deleted, the provider's rack, or a
 * rack reloaded from the service when the provider is not loaded. It then switches the client to
 * the server URL. GetState compares the chosen rack with the stored one, and DoRequest saves it
 * with SaveRackInfo.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass;
using log4net;
using System.Collections;

namespace NorsaVex.Compass.Setup.DataModel
{
    internal class CommitRackSetup : Request, ICommitRequest
    {
        private string key;
        private ServerHeader header;
        private VC6000SetupEx rack;
        private ServerFeedBack error;
        private readonly ServerSetupNode[] _plantNodesList;
        private static readonly ILog log = LogManager.GetLogger(typeof(CommitPlantList));
        private SetupServer request;
        /// <summary>
        /// Stays null until GetState runs with a non-null rack, because CompareRack creates the
        /// list.
        /// </summary>
        private ArrayList _setupChangesList = null;
        private VC6000SetupEx OriginalRack = null;
        public CommitRackSetup(string server, ServerHeader header, CommitKey Key, RackProvider provider, ServerSetupNode[] plantNodesList)
            : base(server)
        {

            this.header = header;
            _plantNodesList = new ServerSetupNode[plantNodesList.GetLength(0)];
            _plantNodesList = plantNodesList;
            key = Key.Key.ToString();
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            object t = request.GetOrg(key, typeof(VC6000SetupEx).Name);
            OriginalRack = t as VC6000SetupEx;
            // The stored rack is restored with the node id of the commit key before it is compared
            // or reused.
            if (OriginalRack != null)
                OriginalRack.Restore(Key.Key.NodeId);
            // For a deleted key the stored rack itself is sent, with the rack and all generic
            // parameters marked Deleted, when OriginalRack is present.
            if (Key.State == SetupStatus.Deleted)
            {
                rack = OriginalRack;
                if (rack != null)
                    rack.State = SetupStatus.Deleted;

                if (rack != null && rack.AllGeneric != null)
                {
                    foreach (var g in rack.AllGeneric)
                    {
                        g.State = SetupStatus.Deleted;
                    }
                }
            }
            else
            {
                rack = provider.Rack;
            }
            // A provider that is not loaded has its rack replaced by the server copy, unless the
            // rack is being deleted, and the provider is only updated when feedback is returned.
            if (!provider.IsLoaded && Key.State != SetupStatus.Deleted)
            {
                ServerFeedBack[] res = request.LoadRackInfo(header, key, out rack);
                if (res != null && res.Length > 0)
                {
                    error = res[0];
                    provider.Update(rack);
                }
            }
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        /// <summary>
        /// Must be called before GetSetupChangesList has anything to return. A null rack reports
        /// Unchanged.
        /// </summary>
        public SetupStatus GetState()
        {
            SetupStatus status = SetupStatus.Unchanged;
            if (rack != null)
                status = CompareRack(rack);
            else
                status = SetupStatus.Unchanged;

            return status;
        }

        public ArrayList GetSetupChangesList()
        {
            return _setupChangesList;
        }

        /// <summary>
        /// The rack is saved whatever GetState reported. Feedback from the load in the constructor
        /// is only replaced when the save returns an entry.
        /// </summary>
        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.SaveRackInfo(header, key, rack);
            if (res != null && res.Length > 0)
                error = res[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }

        /// <summary>
        /// The stored state and version are copied onto the new rack first, so they do not count as
        /// differences. A detected change then raises the version, for example from stored version
        /// 7 to 8.
        /// </summary>
        private SetupStatus CompareRack(VC6000SetupEx newRackInfo)
        {
            _setupChangesList = new ArrayList();
            if (newRackInfo == null)
            {
                _setupChangesList.Add("VC6000 deleted;");
                return SetupStatus.Deleted;
            }
            if (OriginalRack != null)
            {
                newRackInfo.State = OriginalRack.State;
                newRackInfo.SetupVersion = OriginalRack.SetupVersion;

                ReflectChanges h = new ReflectChanges(newRackInfo, OriginalRack);

                string[] changedFields;
                if (h.HasChanged(out changedFields, this.Server))
                {
                    // Generic parameters that the stored rack marks Deleted are added to the new
                    // rack's full parameter list, so their deletion is sent with the save.
                    if (OriginalRack.SMMList != null)
                    {
                        ArrayList genDelParams = new ArrayList();
                        foreach (SMMResource genericSmm in OriginalRack.SMMList)
                        {
                            if (genericSmm.GenericParameters != null)
                            {
                                foreach (GenParameter gp in genericSmm.GenericParameters)
                                {
                                    if (gp.State == SetupStatus.Deleted)
                                    {
                                        genDelParams.Add(gp);
                                    }
                                }
                            }
                        }
                        newRackInfo.AddToAllGenericParameters(genDelParams);
                    }
                    log.Debug(string.Format("VC6000 setup changed id({0})", newRackInfo.CIAppID));
                    foreach (string str in changedFields)
                    {
                        log.Debug("   ---> " + str);
                        // Field paths that point into the SMM list are given the plant node's name
                        // where one is found.
                        _setupChangesList.Add(string.Format("{0};", FindExplicitLabel(str, newRackInfo)));
                    }
                    newRackInfo.SetupVersion++;
                    return SetupStatus.Modified;
                }
                else
                    return SetupStatus.Unchanged;
            }
            else
            {
                if (newRackInfo.AllGeneric != null)
                {
                    foreach (GenParameter gp in newRackInfo.AllGeneric)
                    {
                        gp.State = SetupStatus.New;
                    }
                }
                _setupChangesList.Add("VC6000 created;");
                return SetupStatus.Modified;
            }

        }

        /// <summary>
        /// Handles the first "SMMList(" only. For "SMMList(2).X", the digits "2" select SMMList[2],
        /// and "SMMList(2)" is replaced by the name of the plant node whose NodeId equals that
        /// entry's SMMNodeId. An index out of range or a missing node leaves the string unchanged.
        /// </summary>
        private string FindExplicitLabel(string RawString, VC6000Setup VC6000)
        {
            if (RawString != string.Empty)
            {
                string sOpen = "SMMList(";
                string sClose = ")";
                if (RawString.IndexOf(sOpen) != -1)
                {
                    int i = 0;
                    while ((RawString[RawString.IndexOf(sOpen) + sOpen.Length + i]).ToString() != sClose)
                    {
                        i++;
                    }
                    if (i > 0)
                    {
                        int j = 0;
                        char[] output = new char[i];
                        RawString.CopyTo(RawString.IndexOf(sOpen) + sOpen.Length,
                                                 output, 0,
                                                 i);
                        string nstr = new string(output);
                        j = Convert.ToInt32(nstr);
                        if (j < VC6000.SMMList.Length)
                        {
                            foreach (ServerSetupNode node in _plantNodesList)
                            {
                                if (node.NodeId == VC6000.SMMList[j].SMMNodeId)
                                {
                                    RawString = RawString.Replace(sOpen + nstr + sClose, node.NodeName);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return RawString;
        }
    }
}
