/*
 * Checks whether a tree node is a machine and whether a direct child is a 6000 node, and submits
 * measurement-on-demand requests via MoDExtension.CommitMeasurementOnDemand. IsMachineTreeElement
 * resolves the node from the data cache into ele, which the other methods read, so it must run
 * first. The list builder gathers measurement nodes level by level into candidates, then filters
 * them by phase and machine state.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using System.Linq;

namespace NorsaVex.Compass.DataModel.MeasOnDemand
{
    public class MoDMachineElementCreator
    {
        private GenericTreeElement genEle;
        private ITreeElement ele;
        private List<ITreeElement> candidates;
        /// <summary>
        /// Recursion limit for CreateMeasChildrenList; with the first call at depth 0, measurements
        /// up to five levels below the machine are collected.
        /// </summary>
        private int maxDepth = 4;

        public MoDMachineElementCreator(GenericTreeElement ele)
        {
            this.genEle = ele;
            this.candidates = new List<ITreeElement>();
        }


        public bool IsMachineTreeElement()
        {
            // Replaces ele on every call, leaving null when the key is not cached or the cached
            // object is not a tree element.
            ele = DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(this.genEle.Key.ToString())) as ITreeElement;
            return ele != null && this.ele.Type == NodeType.Machine;
        }

        public bool IsCompass6000Machine()
        {
            if (ele == null || !ele.IsLoaded)
            {
                return false;
            }
            // Only direct children are checked; the first loaded child whose id marks a 6000 node
            // gives true.
            foreach (var child in ele.Children.ToList())
            {
                ITreeElement childEle = DataCollector.DataCollector.DataCache.Get(child) as ITreeElement;
                if (childEle != null && childEle.IsLoaded && childEle.Id.Is6000Node)
                {
                    return true;
                }
            }

            return false;
        }

        public void SubmitMachineSnapshot(object sender, EventArgs e)
        {
            // Re-resolves ele, so the check uses the cache as it is when the event fires.
            if (!IsMachineTreeElement())
            {
                throw new Exception("MachineSnapshot has been conducted from wrong node type");
            }

            List<string> plotKeys = new List<string>();
            // Only the machine's own key is committed, not its individual measurements.
            plotKeys.Add(this.genEle.Key.ToString());
            MoDExtension.CommitMeasurementOnDemand(plotKeys);
        }

        private void CreateMeasurementListForSubmit()
        {
            MachineStateProvider machineStateProvider = new MachineStateProvider(this.ele);
            candidates.Clear();

            CreateMeasChildrenList(new List<ITreeElement>() { this.ele }, 0);

            List<string> plotKeysAsStrings = new List<string>();
            foreach (var child in candidates)
            {
                // A child passes if it is valid for measurement on demand and either matches the
                // machine's current state name, resolved on the machine's server, or is in the
                // primary machine state and is not a vector measurement.
                bool phaseCorrect = Plot.MoDAvailibilityHandler.MeasurementValidForMoD(child);
                bool machineStateCorrect = machineStateProvider.MachineStateName == MachineState.Instance.AsString(child.PlotKey.MachineState, this.ele.PlotKey.Server);
                bool groupChildCorrect = MachineState.PrimaryMachineState == child.PlotKey.MachineState && !NorsaVex.Compass.DataModel.Plot.MoDAvailibilityHandler.IsVectorMeasurement(child);

                if (phaseCorrect && (machineStateCorrect || groupChildCorrect))
                {
                    plotKeysAsStrings.Add(child.PlotKey.ToString());
                }
            }

            MoDExtension.CommitMeasurementOnDemand(plotKeysAsStrings);
        }

        private void CreateMeasChildrenList(List<ITreeElement> elements, int depth)
        {
            // Incremented before scanning, so the starting call with 0 scans the machine's
            // children as level 1.
            depth++;
            List<ITreeElement> groupCache = new List<ITreeElement>();
            foreach (ITreeElement parent in elements)
            {
                foreach (var childKey in parent.Children)
                {
                    ITreeElement child = DataCollector.DataCollector.DataCache.Get(childKey) as ITreeElement;
                    if (child != null)
                    {
                        if (child.Type == NodeType.Measurement)
                        {
                            candidates.Add(child);
                        }
                        else if (child.Children != null && child.Children.Length > 0)
                        {
                            groupCache.Add(child);
                        }
                    }
                }
            }

            // With maxDepth 4, the pass at depth 4 still recurses but the pass at depth 5 does
            // not, so level 5 is the deepest scanned.
            if (groupCache.Count > 0 && depth <= maxDepth)
            {
                CreateMeasChildrenList(groupCache, depth);
            }
        }
    }
}
