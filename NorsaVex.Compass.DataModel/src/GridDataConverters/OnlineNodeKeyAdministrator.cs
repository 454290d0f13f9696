/*
 * Keeps a static, process-wide registry that maps each parent channel key to the child plot keys
 * issued under it. CreateNewNodeKey builds each child key as the parent key text followed by "/8/"
 * and a number that starts at 100, and records the new key in the channel's list.
 * RemoveOnlinePlotFromSystem takes a key out of that list and also removes it from ViewInfoHelper
 * and OnlineDetectors. The lookup methods scan every list linearly, and the shared dictionary has
 * no locking.
 */
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using log4net;

namespace NorsaVex.Compass.GridDataConverters
{
    public class OnlineNodeKeyAdministrator
    {
        /// <summary>
        /// Channel entries are never removed, even when their list empties, so a later
        /// CreateNewNodeKey for that channel goes through CreateKeyDictHasChannel and starts again
        /// at 100.
        /// </summary>
        private static Dictionary<NodeKey, List<NodeKey>> measCont = new Dictionary<NodeKey, List<NodeKey>>();
        private static readonly int machineState = 8;
        private static readonly int firstKey = 100;
        private static readonly ILog log = LogManager.GetLogger(typeof(OnlineNodeKeyAdministrator));


        /// <summary>
        /// Returns true only when the plot was listed under this channel; otherwise view info and
        /// detectors are left untouched.
        /// </summary>
        public static bool RemoveOnlinePlotFromSystem(NodeKey channel, NodeKey plot)
        {
            bool result = false;
            if (OnlineNodeKeyAdministrator.measCont.ContainsKey(channel))
            {
                List<NodeKey> measurementKeys = OnlineNodeKeyAdministrator.measCont[channel];
                if (measurementKeys.Contains(plot))
                {
                    measurementKeys.Remove(plot);
                    ViewInfoHelper.RemoveElement(plot);
                    OnlineDetectors.Instance.RemoveElementFromDetector(plot.ToString());
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the path by whether the parent has been seen before, so both paths share the same
        /// key format and starting number.
        /// </summary>
        public static NodeKey CreateNewNodeKey(NodeKey parentKey)
        {
            NodeKey result;
            if (OnlineNodeKeyAdministrator.measCont.ContainsKey(parentKey))
            {
                result = OnlineNodeKeyAdministrator.CreateKeyDictHasChannel(parentKey);
            }
            else
            {
                result = OnlineNodeKeyAdministrator.CreateKeyDictAddChannel(parentKey);
            }
            return result;
        }

        private static NodeKey CreateKeyDictHasChannel(NodeKey key)
        {
            List<NodeKey> list = OnlineNodeKeyAdministrator.measCont[key];
            int num = firstKey;
            string nodeKey = string.Format("{0}{1}{2}{3}{4}", new object[]
			{
				key.ToString(),
				"/",
				OnlineNodeKeyAdministrator.machineState.ToString(),
				"/",
				num.ToString()
			}
            );
            NodeKey nodeKey2 = new NodeKey(key.ApplicationId, nodeKey);
            // Counts up from 100 to the lowest number not yet in the list, so freed numbers are
            // reused; for example, if 100 was removed and 101 remains, the new key ends in 100.
            while (list.Contains(nodeKey2))
            {
                num++;
                nodeKey = string.Format("{0}{1}{2}{3}{4}", new object[]
				{
					key.ToString(),
					"/",
					OnlineNodeKeyAdministrator.machineState.ToString(),
					"/",
					num.ToString()
				}
                );
                nodeKey2 = new NodeKey(key.ApplicationId, nodeKey);
            }
            list.Add(nodeKey2);
            return nodeKey2;
        }

        /// <summary>
        /// Only reached when the channel is absent, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static NodeKey CreateKeyDictAddChannel(NodeKey key)
        {
            string nodeKey = string.Format("{0}{1}{2}{3}{4}", new object[]
			{
				key.ToString(),
				"/",
				OnlineNodeKeyAdministrator.machineState.ToString(),
				"/",
				OnlineNodeKeyAdministrator.firstKey.ToString()
			}
            );
            NodeKey nodeKey2 = new NodeKey(key.ApplicationId, nodeKey);
            List<NodeKey> list = new List<NodeKey>();
            list.Add(nodeKey2);
            OnlineNodeKeyAdministrator.measCont.Add(key, list);
            return nodeKey2;
        }

        public static void RemoveAllMeasurements(PlotModel settings)
        {
            OnlineNodeKeyAdministrator.log.Info("Recreation of serialized plot");
            // Always takes element 0 because each removal shrinks the array, and the loop depends
            // on that shrinking to end; the key registry is not changed here.
            while (settings.ShowMeasurements.Length != 0)
            {
                ShowMeasurement measurement = settings.ShowMeasurements[0];
                settings.RemoveShowMeasurement(measurement);
            }
        }

        /// <summary>
        /// Parent channel keys give false unless they also appear in some child list.
        /// </summary>
        public static bool IsOnlineMeasurement(NodeKey key)
        {
            bool result;
            foreach (List<NodeKey> current in OnlineNodeKeyAdministrator.measCont.Values)
            {
                if (current.Contains(key))
                {
                    result = true;
                    return result;
                }
            }
            result = false;
            return result;
        }

        /// <summary>
        /// Returns the first channel, in dictionary enumeration order, whose list holds the key, or
        /// null when no list does.
        /// </summary>
        public static NodeKey GetParentOfOnlineMeasurement(NodeKey key)
        {
            NodeKey result;
            foreach (NodeKey current in OnlineNodeKeyAdministrator.measCont.Keys)
            {
                if (OnlineNodeKeyAdministrator.measCont[current].Contains(key))
                {
                    result = current;
                    return result;
                }
            }
            result = null;
            return result;
        }
    }
}
