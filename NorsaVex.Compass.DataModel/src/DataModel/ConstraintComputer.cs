using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Computes a time synchronous measurement
    /// </summary>
    public class ConstraintComputer
    {
        /// <summary>
        /// Class level constructor.
        /// </summary>
        /// <param name="timeDifference"></param>
        public ConstraintComputer(double timeDifference)
        {
            scalarDataTable = new Hashtable();
            operatingConditionTable = new Hashtable(); ;
            timeDiff = timeDifference;
        }

        /// <summary>
        /// Adds a measurement to the constraint computer.
        /// </summary>
        /// <param name="plotNode">The actual plot node that holds the measurement.</param>
        /// <param name="data">The measurement data.</param>
        public void AddMeasurement(PlotExtension plotNode, IScalarData data)
        {
            if (!scalarDataTable.Contains(plotNode))
            {
                // Only the first measurement per plot node is kept; adding the same node again
                // does nothing and does not invalidate.
                scalarDataTable.Add(plotNode, new TimeDiffComputer(data, plotNode.MeasType.IsContinuous));
                Invalidate();
            }
        }

        /// <summary>
        /// Adds an operating condition.
        /// </summary>
        /// <param name="plotNode">The actual plot node that holds the operating condition.</param>
        /// <param name="condition">The operating condition.</param>
        public void AddOperatingCondition(PlotExtension plotNode, ConstrainedData condition)
        {
            // The condition's data also goes into scalarDataTable, so it joins the time matching,
            // and its range is checked in validSetAtTime.
            if (!scalarDataTable.Contains(plotNode))
            {
                scalarDataTable.Add(plotNode, new TimeDiffComputer(condition.ScalarData, plotNode.MeasType.IsContinuous));
                operatingConditionTable.Add(plotNode, condition);
                Invalidate();
            }
        }

        /// <summary>
        /// Computes only steady points.
        /// </summary>
        /// <param name="plotNode"></param>
        /// <returns></returns>
        public IScalarData GetConstrainedMeasurement(PlotExtension plotNode)
        {
            // Results are computed lazily and cached until Invalidate is called.
            ensureConstraintsAreApplied();
            // A plot node that was never added gives a null wrapper, and an empty collection is
            // returned for it.
            ScalarDataWrapper wrapper = outputTable[plotNode] as ScalarDataWrapper;
            if (wrapper == null)
            {
                return new EmptyCollection();
            }

            return wrapper;
        }

        public void Invalidate()
        {
            constraintsApplied = false;
        }

        /// <summary>
        /// 
        /// This method makes sure calculations are done.
        /// </summary>
        private void ensureConstraintsAreApplied()
        {
            if (!constraintsApplied)
            {
                applyConstraints();
            }
        }

        /// <summary>
        ///  
        /// 	Core of the ConstraintComputer.
        ///  
        /// </summary>
        private void applyConstraints()
        {
            double timeStamp;
            double endTime;
            wrapperTable = new Hashtable();

            foreach (DictionaryEntry entry in scalarDataTable)
            {
                ScalarDataWrapper wrapper = new ScalarDataWrapper((entry.Value as TimeDiffComputer).Data);
                wrapper.List = new ArrayList();
                wrapperTable.Add(entry.Key as PlotExtension, wrapper);
            }

            // Find start and end
            timeStamp = getStartTime();
            // This is the smallest of the last timestamps, so the walk starts where every series
            // already has data.
            endTime = moveToLast();

            // Do the steady checks
            while (endTime > timeStamp)
            {
                // With timeDiff 10 and endTime 100, every series must have its current point at X
                // >= 90 for that set to be kept.
                insertDataPoints(validSetAtTime(endTime - timeDiff));
                // Each step moves to the latest of the series' new positions at or before endTime
                // - timeDiff and before endTime, so the loop ends once it reaches the earliest
                // start time, also with a time difference of zero.
                endTime = moveBackToTime(endTime - timeDiff, endTime);
            }
            // The walk stops on the earliest set, which is taken as well.
            insertDataPoints(validSetAtTime(endTime - timeDiff));

            // Store the measurements in the output
            outputTable = new Hashtable();
            foreach (DictionaryEntry entry in wrapperTable)
            {
                outputTable.Add(entry.Key, entry.Value as ScalarDataWrapper);
            }
            constraintsApplied = true;
        }

        /// <summary>
        /// 
        /// Find the earliest measurement time.
        /// Returns the time of the earliest measurement.
        /// 
        /// </summary>
        /// 
        private double getStartTime()
        {
            double timeStamp = double.MaxValue;

            foreach(DictionaryEntry entry in scalarDataTable)
            {
                // With no series added this stays double.MaxValue.
                timeStamp = Math.Min(timeStamp, (entry.Value as TimeDiffComputer).StartTime);
            }
            return timeStamp;
        } //  getStartTime()

        /// <summary>
        ///
        /// Help routine to move all measurements to their last values.
        /// Returns the latest measurement time.
        ///
        /// </summary>
        private double moveToLast()
        {
            double stamp = double.MaxValue;

            foreach(DictionaryEntry entry in scalarDataTable)
            {
                (entry.Value as TimeDiffComputer).MoveToLast();
                // Takes the minimum, not the maximum, so that the walk begins at a time every
                // series has reached.
                stamp = Math.Min(stamp, (entry.Value as TimeDiffComputer).Next.X);
            }
            return stamp;
        } //  moveToLast()

        /// <summary>
        ///
        /// Check valid operating condition at the required point in time.
        /// </summary>
        /// <returns>
        /// true if all operating conditions are within their range and all
        /// measurements have a value at or after the point in time.
        ///</returns>
        private bool validSetAtTime(double timeStamp)
        {
            bool valid = true;
            foreach (DictionaryEntry entry in scalarDataTable)
            {
                // Check constraint
                // test if the measType is from an constraint channel
                if (operatingConditionTable.ContainsKey(entry.Key as PlotExtension))
                {
                    ConstrainedData constrainedData = (ConstrainedData)operatingConditionTable[entry.Key as PlotExtension];
                    // The latest value of the condition series must lie inside [RangeMin,
                    // RangeMax]; both ends are included.
                    if (((entry.Value  as TimeDiffComputer).Next.YLast.Value > constrainedData.RangeMax) ||
                         ((entry.Value as TimeDiffComputer).Next.YLast.Value < constrainedData.RangeMin))
                    {
                        valid = false;
                    }
                }
                // Check that we have a valid time stamp.
                if((entry.Value as TimeDiffComputer).Next.X < timeStamp)
                {
                    valid = false;
                }
            }
            return valid;
        } // validSetAtTime(double)

        /// <summary>
        /// Help routine to move back to an earlier measurement.
        /// Returns the latest measurement time.
        ///
        /// </summary>
        private double moveBackToTime(double timeStamp, double before)
        {
            double stamp = double.MaxValue;

            foreach(DictionaryEntry entry in scalarDataTable)
            {
                (entry.Value as TimeDiffComputer).MoveBackToTime(timeStamp, before);
                stamp = Math.Min(stamp, (entry.Value as TimeDiffComputer).Next.X);
            }
            return stamp;
        } // moveBack(double)

        /// <summary>
        /// 
        /// Copy the points to the transferData.
        ///
        /// </summary>
        ///
        private void insertDataPoints(bool valid)
        {
            foreach(DictionaryEntry entry in scalarDataTable)
            {
                if (valid)
                {
                    ((ScalarDataWrapper)wrapperTable[entry.Key]).List.Insert(0, (entry.Value as TimeDiffComputer).Next);
                }
            }
        } // insertDataPoints(boolean)

        /// <summary>
        ///  
        /// Help class for time comparison.
        /// 
        /// 
        /// </summary>
        private class TimeDiffComputer
        {
            private IScalarData data;
            private int indexer;
            private bool continuous;

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="data">The points</param>
            /// <param name="continuous">Whether invalid values are skipped when moving back</param>
            public TimeDiffComputer(IScalarData data, bool continuous)
            {
                // Empty input is swapped for an EmptyCollection so that indexing at 0 in Next and
                // StartTime does not depend on the caller's collection.
                this.data = data.Count > 0 ? data : new EmptyCollection();
                this.continuous = continuous;
                MoveToLast();
            }

            /// <summary>
            /// Gets the actual data point to be considered.
            /// </summary>
            public IScalarPoint Next
            {
                get
                {
                    return data[indexer];
                }
            }

            /// <summary>
            /// Gets the series this computer walks over.
            /// </summary>
            public IScalarData Data
            {
                get
                {
                    return data;
                }
            }

            /// <summary>
            /// Moves the data pointer backwards in time.
            /// </summary>
            public void MoveBackToTime(double time, double before)
            {
                // Stops at index 0 even when that point is still later than the time, so the
                // cursor can stay after the target and the set is then rejected.
                while (indexer > 0 && (data[indexer].X > time || data[indexer].X >= before || (continuous && data[indexer].YLast.Invalid)))
                {
                    indexer--;
                }
            }

            /// <summary>
            /// Moves the data pointer to the end.
            /// </summary>
            public void MoveToLast()
            {
                indexer = data.Count - 1;
            }

            /// <summary>
            /// The earliest time.
            /// </summary>
            public double StartTime
            {
                get
                {
                    return data[0].X;
                }
            }
        }

        private Hashtable operatingConditionTable;
        private Hashtable scalarDataTable;
        private Hashtable wrapperTable;
        private Hashtable outputTable;
        private double timeDiff;
        private bool constraintsApplied;
    }
}
