/*
 * Sends a measurement-on-demand command for a set of node keys, one command per server. Each key
 * string is parsed into a NodeKey, the keys are grouped by that key's Server in a dictionary, and
 * then every group is sent as a MoDCommand through DataModelSubsystem.ConnectionService.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.CacheHandlers;
using NorsaVex.Compass.CvmLicence;

namespace NorsaVex.Compass.DataModel.MeasOnDemand
{
    /// <summary>
    /// This is an extension of the MeasurementOnDemand
    /// </summary>
    public class MoDExtension
    {
        protected static ILog log = LogManager.GetLogger(typeof(MoDExtension));

        /// <summary>
        /// Sends the measurement on demand command to the server of each node key.
        /// </summary>
        /// <param name="nodeKeys"></param>
        public static void CommitMeasurementOnDemand(List<string> nodeKeys)
        {
            var keysByServer = SeperateNodeKeysByServer(nodeKeys);

            // One SendCommand per distinct server, so keys for S1, S2, S1 give two commands: S1
            // with two keys and S2 with one. An empty list sends nothing.
            keysByServer.Keys.ToList().ForEach(st => SendCommandToServer(st, keysByServer[st]));

        }

        private static void SendCommandToServer(string server, List<NodeKey> keys)
        {
            var nks = new List<string>();
            // What is sent is NodeKey.ToString() of the parsed key, not the caller's original
            // string.
            keys.ForEach(k => nks.Add(k.ToString()));
            
            // The payload is the licence client ID followed by the list of key strings for this
            // server.
            var moD = new MoDCommand(new List<Object> { LicenceManager.Instance.ClientID, nks});
            DataModelSubsystem.ConnectionService.SendCommand(server, moD);
        }

        private static Dictionary<string, List<NodeKey>> SeperateNodeKeysByServer(List<string> nodeKeys)
        {
            var keysByServer = new Dictionary<string, List<NodeKey>>();
            nodeKeys.ForEach(nk => AddToDictionary(nk, keysByServer));

            return keysByServer;
        }

        private static void AddToDictionary(string nodeKey, Dictionary<string, List<NodeKey>> dictionary)
        {
            var nk = new NodeKey(nodeKey);
            // Duplicates are kept, so a key given twice is sent twice in its server's list.
            if (dictionary.ContainsKey(nk.Server))
                dictionary[nk.Server].Add(nk);
            else
                dictionary.Add(nk.Server, new List<NodeKey> { nk });
        }


    }

}
