/*
 * Holds the server's original copy of a plant's setup so commits can compare against it. The
 * constructor checks the server's database list and, when the plant's database is listed, fetches
 * the original node array over SOAP 1.2. All other members read that array or the local plant
 * provider. OriginalPlant stays null when the database is absent or the reply is not a node array,
 * and the lookups then return null, -1 or Guid.Empty.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using Cache = System.Runtime.Caching;

using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CommitHelper
    {
        private PlantTreeProvider plant;
        private NodeKey PlantNodeKey;
        public PlantServerSetupNode OrgPlantNode
        {
            // Scanned anew on each access.
            get { return findOrgPlantNode(); }
        }
        internal ServerSetupNode[] OriginalPlant = null;

        public CommitHelper(NodeKey plantnodekey)
        {
            PlantNodeKey = plantnodekey;
            plant = new PlantTreeProvider(plantnodekey);

            UpdateOrgFromServer();
        }

        public bool ExistOnServer
        {
            // The server list is queried only when the provider's original update reports false.
            get { return OrgExist() || existOnServer(); }
        }
        public int SuperSetupVersion
        {
            get
            {
                return (OrgPlantNode == null ? -1 : OrgPlantNode.SetupVersion);
            }
        }
        public Guid PlantGuid
        {
            get { return (OrgPlantNode == null ? Guid.Empty : OrgPlantNode.SetupGuid); }
        }
        public bool ValidServerDatabase
        {
            get { return (OriginalPlant != null); }
        }

        public int PlantSaveSize
        {
            // Reports 1 when the plant is not loaded.
            get { return (plant.IsLoaded ? plant.PlantForDB.Length : 1); }
        }

        public ServerSetupNode GetOrgNode(NodeKey nodekey)
        {
            if (OriginalPlant != null)
            {
                // Matches by exact node key text.
                foreach (ServerSetupNode orgNode in OriginalPlant)
                    if (orgNode.NodeKey == nodekey.ToString()) return orgNode;
            }
            return null;
        }

        /// <summary>
        /// returns null if node does not exist on server
        /// </summary>
        /// <returns></returns>
        private PlantServerSetupNode findOrgPlantNode()
        {
            if (OriginalPlant != null)
                foreach (ServerSetupNode orgNode in OriginalPlant)
                {
                    NodeKey orgNodeKey = new NodeKey(orgNode.NodeKey);
                    // The first plant-keyed node ends the search, and if it is not a
                    // PlantServerSetupNode the result is null.
                    if (orgNodeKey.IsPlantNode)
                        return orgNode as PlantServerSetupNode;
                }
            return null;
        }

        private bool OrgExist()
        {
            return plant.OrgUpdate(); 
        }

        private bool existOnServer()
        {
            DatabaseListProvider dl = new DatabaseListProvider(new NodeKey(GlobalSettings.SetupServerName));
            // The database must appear both in the server's database map and among the returned
            // plant nodes.
            dl.DoSRequest(true);

            if (!dl.IsLoaded) return false;

            NodeKey key = dl.ServerDbList[PlantNodeKey.Database] as NodeKey;

            if (key == null) return false;

            foreach (PlantServerSetupNode plantnode in dl.DatabaseList)
            {
                NodeKey nodekey = new NodeKey(plantnode.NodeKey);

                if (nodekey.Database == key.Database) return true;
            }
            return false;
        }

        private  void UpdateOrgFromServer()
        {
            if (existOnServer())
            {
                // The result is ignored; the call is made for its update of the plant provider.
                OrgExist();

                SetupServer s = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
                s.Url = LocalSettings.GetSetupServiceUrl(s.Url);

                Object result = s.GetOrg(PlantNodeKey.ToString(), (typeof(ServerSetupNode[])).Name);

                // A reply of any other type leaves OriginalPlant null.
                OriginalPlant = result as ServerSetupNode[];

            }
        }


    }
}
