/*
 * Keeps, for each channel key, the list of online measurement keys created under it, and hands out
 * new keys of the form "{channel}/8/{id}", where id starts at 100. Lookups scan every channel's
 * list one by one. RemoveOnlinePlotFromSystem drops a key from its channel's list and runs the
 * caller's removal action only if the key was there. Within this class a channel entry is never
 * removed, even after its list becomes empty.
 */
using System;
using System.Collections.Generic;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    public class OnlineNodeKeyAdministrator
    {

        /// <summary>
        /// Lookups in both the dictionary and the lists depend on NodeKey's Equals and GetHashCode.
        /// </summary>
        private Dictionary<NorsaVex.Compass.CommonDataModel.NodeKey, List<NorsaVex.Compass.CommonDataModel.NodeKey>> measCont = new Dictionary<NorsaVex.Compass.CommonDataModel.NodeKey, List<NorsaVex.Compass.CommonDataModel.NodeKey>>();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(OnlineNodeKeyAdministrator));

        public bool RemoveOnlinePlotFromSystem(NorsaVex.Compass.CommonDataModel.NodeKey channel, NorsaVex.Compass.CommonDataModel.NodeKey plot, Action<NorsaVex.Compass.CommonDataModel.NodeKey> removeAction)
        {
            // The removal action runs after the key has left the list, and only when it was
            // present; when the result is false, nothing has been called.
            var removed = false;
            if (measCont.ContainsKey(channel))
            {
                var plots = measCont[channel];
                if (plots.Contains(plot))
                {
                    plots.Remove(plot);
                    removeAction(plot);
                    removed = true;
                }
            }
            return removed;
        }

        public NorsaVex.Compass.CommonDataModel.NodeKey CreateNewNodeKey(NorsaVex.Compass.CommonDataModel.NodeKey parentKey)
        {
            // The first key for an unknown channel is created directly; for a known channel, a
            // free id is searched for.
            if (measCont.ContainsKey(parentKey))
                return CreateKeyDictHasChannel(parentKey);
            else
                return CreateKeyDictAddChannel(parentKey);
        }

        public bool IsOnlineMeasurement(NorsaVex.Compass.CommonDataModel.NodeKey key)
        {
            foreach (var keys in measCont.Values)
            {
                if (keys.Contains(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first channel whose list holds the key, or null if no list holds it.
        /// </summary>
        public NorsaVex.Compass.CommonDataModel.NodeKey GetParentOfOnlineMeasurement(NorsaVex.Compass.CommonDataModel.NodeKey key)
        {
            foreach (var channelKey in measCont.Keys)
                if (measCont[channelKey].Contains(key))
                    return channelKey;
            return null;
        }

        /// <summary>
        /// These are the fixed next-to-last segment and the starting id used in every generated
        /// key.
        /// </summary>
        private readonly int machineState = 8;
        private readonly int firstKey = 100;

        private NorsaVex.Compass.CommonDataModel.NodeKey CreateKeyDictHasChannel(NorsaVex.Compass.CommonDataModel.NodeKey key)
        {
            var list = measCont[key];
            var id = firstKey;
            var nk = $"{key}/{machineState}/{id}";
            var k = new NorsaVex.Compass.CommonDataModel.NodeKey(key.ApplicationId, nk);
            // Example: if ".../8/100" and ".../8/101" are in the list, the loop stops at 102. The
            // search restarts at 100 on each call, so ids freed by removal are handed out again.
            while (list.Contains(k))
            {
                id = id + 1;
                nk = $"{key}/{machineState}/{id}";
                k = new NorsaVex.Compass.CommonDataModel.NodeKey(key.ApplicationId, nk);
            }
            list.Add(k);
            return k;
        }

        private NorsaVex.Compass.CommonDataModel.NodeKey CreateKeyDictAddChannel(NorsaVex.Compass.CommonDataModel.NodeKey key)
        {
            var nodeKey = new NorsaVex.Compass.CommonDataModel.NodeKey(key.ApplicationId, $"{key}/{machineState}/{firstKey}");
            var channelList = new List<NorsaVex.Compass.CommonDataModel.NodeKey>();
            channelList.Add(nodeKey);
            // Dictionary.Add throws on a duplicate key; CreateNewNodeKey calls this method only
            // after ContainsKey returned false.
            measCont.Add(key, channelList);
            return nodeKey;
        }
    }
}
