// CmmPerfmon: the CMM's own performance-counter library (category "NorsaVex CMM").
// Written from its callers in 001: counters are System.Diagnostics counters of that category when
// the category is registered on the machine; otherwise a counter set that keeps the values in
// memory only, so the CMM runs the same either way.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CmmPerfmon
{
    /// <summary>
    /// Counters that count measurements and output activity.
    /// </summary>
    public enum CmmMeasurementCounterTypes
    {
        /// <summary>
        /// The member names are the counter names: IncrementBy and SetValue write the counter named
        /// by counter.ToString(), so renaming a member changes which counter of the category is
        /// written.
        /// </summary>
        BPs,
        Gaps,
        RPMs,
        Spectrums,
        TRFs,
        Vectors,
        ScalarPrimaryData,
        cmmProcessedValues,
        TotalRequests,
        TotalServerCalls,
        TotalOutputScalar,
        TotalOutputArrays,
        TotalOutputAlarms,
        CmmBasicCountOutputFIFOFillLevel
    }

    /// <summary>
    /// Counters that hold the duration of one measurement kind, from request to result.
    /// </summary>
    public enum CmmDurationCounterTypes
    {
        /// <summary>
        /// EndOperationInterval writes two counters per member, "Duration" plus the name and that
        /// name plus "Count", e.g. DurationRPMs and DurationRPMsCount.
        /// </summary>
        BPs,
        Gaps,
        RPMs,
        Spectrums,
        TRFs,
        Vectors
    }

    public interface ICmmPerformanceCounters
    {
        /// <summary>Starts timing the operation of one input block.</summary>
        void BeginOperationInterval(int id);

        /// <summary>Ends the timing started for id and adds it to the duration counter.</summary>
        void EndOperationInterval(int id, CmmDurationCounterTypes counter, long count);

        void IncrementBy(CmmMeasurementCounterTypes counter, long value);

        /// <summary>
        /// Overwrites the counter's value instead of adding to it.
        /// </summary>
        void SetValue(CmmMeasurementCounterTypes counter, long value);
    }

    public static class Util
    {
        public const string CategoryName = "NorsaVex CMM";

        private static readonly object sync = new object();
        /// <summary>
        /// Created on first request under the lock, so every caller shares one set.
        /// </summary>
        private static ICmmPerformanceCounters instance;

        /// <summary>
        /// The one counter set of the process.
        /// </summary>
        public static ICmmPerformanceCounters GetICmmPerformanceCountersInstance()
        {
            lock (sync)
            {
                if (instance == null)
                {
                    // The category is checked only here, once per process: a category registered
                    // later is not picked up, and the values stay in memory.
                    instance = new CmmPerformanceCounters(CategoryExists());
                }
                return instance;
            }
        }

        private static bool CategoryExists()
        {
            try
            {
                return PerformanceCounterCategory.Exists(CategoryName);
            }
            catch (Exception)
            {
                // Any exception from the check counts as no category, which selects the in-memory
                // set.
                return false;
            }
        }
    }

    internal class CmmPerformanceCounters : ICmmPerformanceCounters
    {
        /// <summary>
        /// Caches a null for a name the category lacks, so the existence check runs once per name.
        /// </summary>
        private readonly Dictionary<string, PerformanceCounter> counters = new Dictionary<string, PerformanceCounter>();
        /// <summary>
        /// Kept in both modes; the system counters, when used, are written in addition.
        /// </summary>
        private readonly Dictionary<string, long> values = new Dictionary<string, long>();
        /// <summary>
        /// One stopwatch per id; calling BeginOperationInterval again with the same id replaces it
        /// and restarts the timing.
        /// </summary>
        private readonly Dictionary<int, Stopwatch> intervals = new Dictionary<int, Stopwatch>();
        private readonly bool useSystemCounters;

        public CmmPerformanceCounters(bool useSystemCounters)
        {
            this.useSystemCounters = useSystemCounters;
        }

        public void BeginOperationInterval(int id)
        {
            lock (intervals)
            {
                intervals[id] = Stopwatch.StartNew();
            }
        }

        public void EndOperationInterval(int id, CmmDurationCounterTypes counter, long count)
        {
            Stopwatch watch;
            lock (intervals)
            {
                // An end without a begin, or a second end for the same id, does nothing.
                if (!intervals.TryGetValue(id, out watch))
                {
                    return;
                }
                intervals.Remove(id);
            }
            // The watch is already out of the dictionary, so it is stopped and reported outside
            // the lock.
            watch.Stop();
            string name = "Duration" + counter;
            // The duration holds only the last interval, while the count accumulates: intervals of
            // 40 ms with count 3, then 25 ms with count 2, leave DurationRPMs at 25 and
            // DurationRPMsCount at 5.
            Set(name, watch.ElapsedMilliseconds);
            Add(name + "Count", count);
        }

        public void IncrementBy(CmmMeasurementCounterTypes counter, long value)
        {
            Add(counter.ToString(), value);
        }

        public void SetValue(CmmMeasurementCounterTypes counter, long value)
        {
            Set(counter.ToString(), value);
        }

        private void Add(string name, long value)
        {
            lock (values)
            {
                long old;
                // An unseen name leaves old at 0, so the first Add stores value itself.
                values.TryGetValue(name, out old);
                values[name] = old + value;
            }
            PerformanceCounter pc = GetCounter(name);
            if (pc != null)
            {
                // A failing system counter is ignored; the in-memory total is already updated.
                try { pc.IncrementBy(value); } catch (Exception) { }
            }
        }

        private void Set(string name, long value)
        {
            lock (values)
            {
                values[name] = value;
            }
            PerformanceCounter pc = GetCounter(name);
            if (pc != null)
            {
                try { pc.RawValue = value; } catch (Exception) { }
            }
        }

        private PerformanceCounter GetCounter(string name)
        {
            // In-memory mode never touches System.Diagnostics counters.
            if (!useSystemCounters)
            {
                return null;
            }
            lock (counters)
            {
                PerformanceCounter pc;
                if (!counters.TryGetValue(name, out pc))
                {
                    try
                    {
                        // Opened writable (readOnly false), as Add and Set change it.
                        pc = PerformanceCounterCategory.CounterExists(name, Util.CategoryName)
                            ? new PerformanceCounter(Util.CategoryName, name, false)
                            : null;
                    }
                    catch (Exception)
                    {
                        pc = null;
                    }
                    counters[name] = pc;
                }
                return pc;
            }
        }
    }
}
