/*
 * Collects runtime statistics in one shared instance: per measurement name it counts results,
 * accepted and rejected results, trigger sources and durations, and per machine it times how long
 * each named state has been active. Every update is ignored while the static StatisticsActive flag
 * is off, and both dictionaries are guarded by one lock. Start loads earlier figures from a .stats
 * and a .mstats file named after the setup file. WriteToFile and Stop save them back, and
 * switching statistics off deletes those files and empties memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;

namespace NorsaVex.CMM.Common
{
    public class MeasurementStatisticsCollector
    {
        private const string statsExtension = ".stats";
        private const string machineStatsExtension = ".mstats";

        /// <summary>
        /// Subfolder under the common application data folder where both statistics files live.
        /// </summary>
        private readonly string cmmPath = Path.Combine("Example Vendor", "CMM");
        private ILog log = KLogger.GetLogger("MeasurementStatisticsCollector");
        private Dictionary<string, MeasuremenetStatistics> data = new Dictionary<string, MeasuremenetStatistics>();
        /// <summary>
        /// Machine name to state name to its timing record; ChangeMachineState deactivates a
        /// machine's active record before activating the next.
        /// </summary>
        private Dictionary<string, Dictionary<string, MachineStateValue>> machineStateTracking = new Dictionary<string, Dictionary<string, MachineStateValue>>();
        private object lockObject = new object();
        /// <summary>
        /// File name of the current setup, set by Start or DeleteFiles; it names the statistics
        /// files, and while it is empty WriteToFile does nothing.
        /// </summary>
        private string plant;

        private static MeasurementStatisticsCollector _collector;
        private static bool statisticsActive;

        public static MeasurementStatisticsCollector Instance
        {
            // Created on first access and reused afterwards.
            get { return _collector ?? (_collector = new MeasurementStatisticsCollector()); }
        }

        public static bool StatisticsActive
        {
            get { return statisticsActive; }
            set
            {
                statisticsActive = value;
                // Turning statistics off deletes both files for the current plant and clears all
                // collected data.
                if (!value)
                    Instance.DeleteFile();
            }
        }

        public List<MeasuremenetStatistics> GetStatistic()
        {
            lock (lockObject)
            {
                // Returns a new list, but its items are the live statistics objects that later
                // updates keep changing.
                return data.Values.ToList();
            }
        }

        /// <summary>
        /// Reading has a side effect: each active state's stopwatch time is folded into
        /// ActiveInMilliseconds and the stopwatch is restarted, so every call adds only the time
        /// since the previous fold. For example, 1000 ms stored plus 5000 ms on the watch gives
        /// 6000 and a watch back at zero. Inactive states are returned too.
        /// </summary>
        public List<MachineStateValue> GetMachineStates()
        {
            lock (lockObject)
            {
                List<MachineStateValue> states = new List<MachineStateValue>();
                foreach (KeyValuePair<string, Dictionary<string, MachineStateValue>> machine in machineStateTracking)
                {
                    foreach (KeyValuePair<string, MachineStateValue> state in machine.Value)
                    {
                        if (state.Value.IsActive)
                        {
                            state.Value.ActiveInMilliseconds += (ulong)state.Value.watch.ElapsedMilliseconds;
                            state.Value.watch.Restart();
                        }
                        states.Add(state.Value);
                    }
                }
                return states.ToList();
            }
        }

        /// <summary>
        /// Creates the machine and state entries on demand, stops the machine's currently active
        /// state and adds its elapsed time, then starts a fresh stopwatch for the requested state.
        /// Re-selecting the already active state banks its time and restarts it. Any exception is
        /// swallowed.
        /// </summary>
        public void ChangeMachineState(string machine, string machineState)
        {
            if (!StatisticsActive)
                return;

            // The lock covers the whole try/catch statement that follows.
            lock (lockObject)
            try
            {
                if (!machineStateTracking.ContainsKey(machine))
                    machineStateTracking.Add(machine, new Dictionary<string, MachineStateValue>());

                Dictionary<string, MachineStateValue> states = machineStateTracking[machine];
                if (!states.ContainsKey(machineState))
                    states.Add(machineState, new MachineStateValue { MachineName = machine, Name = machineState, IsActive = false });

                MachineStateValue previous = states.FirstOrDefault(ms => ms.Value.IsActive).Value;
                if (previous != null)
                {
                    previous.IsActive = false;
                    previous.ActiveInMilliseconds += (ulong)previous.watch.ElapsedMilliseconds;
                    previous.watch.Stop();
                }

                MachineStateValue current = states[machineState];
                current.IsActive = true;
                current.watch = Stopwatch.StartNew();
            }
            catch (Exception)
            {
            }
        }

        public void IncreaseResult(string measName)
        {
            IncreaseValue(measName, stats =>
            {
                stats.NumberOfResults++;
            });
        }

        /// <summary>
        /// Besides counting, adds the elapsed time to both Duration and AcceptedDuration,
        /// truncating fractions (12.7 ms adds 12). It also starts ProcessingTime, which
        /// IncreaseAcceptedResult later stops and adds to AcceptedDuration.
        /// </summary>
        public void IncreaseResult(string measName, TimeSpan elapsed, TriggerSource trigger)
        {
            IncreaseValue(measName, stats =>
            {
                stats.NumberOfResults++;
                stats.Duration += (ulong)elapsed.TotalMilliseconds;
                stats.AcceptedDuration += (ulong)elapsed.TotalMilliseconds;
                stats.ProcessingTime = Stopwatch.StartNew();
                switch (trigger)
                {
                    case TriggerSource.Interval:
                        stats.IntervalTrigger++;
                        break;
                    case TriggerSource.Speed:
                        stats.SpeedTrigger++;
                        break;
                    case TriggerSource.Amplitude:
                        stats.AmplitudeTrigger++;
                        break;
                    case TriggerSource.MoD:
                        stats.MoDTrigger++;
                        break;
                    // An unknown trigger throws out through the lock after NumberOfResults and
                    // both durations were already updated.
                    default:
                        throw new ArgumentOutOfRangeException("trigger", trigger, null);
                }
            });
        }

        public void IncreaseAcceptedResult(string measName)
        {
            IncreaseValue(measName, stats =>
            {
                stats.NumberOfAcceptedResults++;
                // ProcessingTime is null when only the untimed IncreaseResult overload has run for
                // this name, so then only the count grows.
                if (stats.ProcessingTime != null)
                {
                    stats.ProcessingTime.Stop();
                    stats.AcceptedDuration += (ulong)stats.ProcessingTime.ElapsedMilliseconds;
                }
            });
        }

        public void IncreaseRejectedResult(string measName)
        {
            IncreaseValue(measName, stats =>
            {
                stats.NumberOfRejectedResults++;
            });
        }

        public void StoreMeasurementInformation(string measName, string info)
        {
            IncreaseValue(measName, stats =>
            {
                // Removing one entry when more than ten are held and then adding caps the log at
                // eleven: at 11 entries one goes, and the new one makes 11 again.
                if (stats.EntryLog.Count > 10)
                    stats.EntryLog.RemoveAt(0);
                stats.EntryLog.Add(measName + " : " + info);
            });
        }

        /// <summary>
        /// Shared path for every counter update: it does nothing while statistics are off or the
        /// name is null or empty. A first call creates the record and stamps Started, later calls
        /// stamp Stopped with the current UTC time, and the action runs under the lock.
        /// </summary>
        private void IncreaseValue(string measName, Action<MeasuremenetStatistics> action)
        {
            if (!StatisticsActive)
                return;

            lock (lockObject)
            {
                if (string.IsNullOrEmpty(measName))
                    return;

                MeasuremenetStatistics stats;
                if (!data.ContainsKey(measName))
                {
                    stats = new MeasuremenetStatistics();
                    stats.EntryLog = new List<string>();
                    stats.Name = measName;
                    stats.Started = DateTime.UtcNow;
                    data[measName] = stats;
                }
                else
                {
                    stats = data[measName];
                    stats.Stopped = DateTime.UtcNow;
                }
                action(stats);
            }
        }

        /// <summary>
        /// Reduces a local path to its file name and any other URI to its last segment; a relative
        /// path makes the Uri constructor throw before the try. Data is loaded only when both files
        /// exist; otherwise measurement data is cleared while machine state tracking stays. Load
        /// errors are logged, not thrown, and may leave data partly filled.
        /// </summary>
        public void Start(string fileName)
        {
            lock (lockObject)
            {
                if (IsLocalFile(fileName))
                {
                    fileName = Path.GetFileName(fileName);
                }
                else
                {
                    Uri uri = new Uri(fileName);
                    fileName = uri.Segments.Last();
                }

                try
                {
                    plant = fileName;
                    if (File.Exists(GetAbsoluteFilePath(fileName, statsExtension)) && File.Exists(GetAbsoluteFilePath(fileName, machineStatsExtension)))
                    {
                        data.Clear();
                        foreach (KeyValueSerializationHelper<string, MeasuremenetStatistics> entry in Extensions.ToObj<List<KeyValueSerializationHelper<string, MeasuremenetStatistics>>>(File.ReadAllBytes(GetAbsoluteFilePath(fileName, statsExtension)), new Type[0]))
                        {
                            data.Add(entry.Key, entry.Value);
                        }

                        machineStateTracking.Clear();
                        foreach (MachineStateValue state in Extensions.ToObj<List<MachineStateValue>>(File.ReadAllBytes(GetAbsoluteFilePath(fileName, machineStatsExtension)), new Type[0]))
                        {
                            if (!machineStateTracking.ContainsKey(state.MachineName))
                                machineStateTracking.Add(state.MachineName, new Dictionary<string, MachineStateValue>());

                            Dictionary<string, MachineStateValue> states = machineStateTracking[state.MachineName];
                            // A repeated machine and state pair keeps the first record loaded.
                            if (!states.ContainsKey(state.Name))
                            {
                                states.Add(state.Name, state);
                                // The stopwatch is not serialised, so an active state restarts
                                // timing at load, and time before the load is not counted.
                                if (state.IsActive)
                                    state.watch = Stopwatch.StartNew();
                            }
                        }
                    }
                    else
                    {
                        data.Clear();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to start measurement statistics.", ex);
                }
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                // Saves before clearing measurement data; machine state tracking stays in memory.
                WriteToFile();
                data.Clear();
            }
        }

        private bool IsLocalFile(string path)
        {
            return new Uri(path).IsFile;
        }

        public void WriteToFile()
        {
            lock (lockObject)
            if (!string.IsNullOrEmpty(plant))
                WriteToFile(plant);
        }

        /// <summary>
        /// Saving goes through GetMachineStates, so active states have their elapsed time added
        /// right before writing, and the nested lock is re-entered by the same thread. Failures are
        /// logged and not rethrown.
        /// </summary>
        private void WriteToFile(string inputFileName)
        {
            try
            {
                string fileName = Path.GetFileName(inputFileName);
                File.WriteAllBytes(GetAbsoluteFilePath(fileName, statsExtension),
                    Extensions.ToBytes(data.Select(KeyValueSerializationHelper<string, MeasuremenetStatistics>.FromKeyValuePair).ToList(), new Type[0]));
                List<MachineStateValue> states = GetMachineStates();
                File.WriteAllBytes(GetAbsoluteFilePath(fileName, machineStatsExtension), Extensions.ToBytes(states, new Type[0]));
            }
            catch (Exception)
            {
                log.Error("Failed to write statistics data to file.");
            }
        }

        /// <summary>
        /// Also makes this name the target for later writes.
        /// </summary>
        public void DeleteFiles(string setupFilename)
        {
            plant = setupFilename;
            DeleteFile();
        }

        /// <summary>
        /// Clears both dictionaries even when no plant is set; unlike writing, a failure here is
        /// logged and rethrown.
        /// </summary>
        private void DeleteFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(plant))
                {
                    string statsFile = GetAbsoluteFilePath(Path.GetFileName(plant), statsExtension);
                    if (File.Exists(statsFile))
                        File.Delete(statsFile);

                    string machineStatsFile = GetAbsoluteFilePath(Path.GetFileName(plant), machineStatsExtension);
                    if (File.Exists(machineStatsFile))
                        File.Delete(machineStatsFile);
                }
                machineStateTracking.Clear();
                data.Clear();
            }
            catch (Exception)
            {
                log.Error("Failed to delete measurement statistics file.");
                throw;
            }
        }

        /// <summary>
        /// Appends the extension to the full name instead of replacing it: plant Line1.xml becomes
        /// Line1.xml.stats inside the cmmPath folder under CommonApplicationData.
        /// </summary>
        private string GetAbsoluteFilePath(string fileName, string extension)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), cmmPath, fileName) + extension;
        }

        /// <summary>
        /// Carries a dictionary entry as a settable pair so the collection can be serialised as a
        /// list; FromKeyValuePair serves as the Select projection.
        /// </summary>
        [Serializable]
        public class KeyValueSerializationHelper<K, V>
        {
            public K Key { get; set; }

            public V Value { get; set; }

            public static KeyValueSerializationHelper<K, V> FromKeyValuePair(KeyValuePair<K, V> kvPair)
            {
                return new KeyValueSerializationHelper<K, V> { Key = kvPair.Key, Value = kvPair.Value };
            }
        }

        /// <summary>
        /// Timing record per machine state: ActiveInMilliseconds accumulates banked time, while
        /// watch, which is excluded from serialisation, times the current active stretch.
        /// </summary>
        [Serializable]
        public class MachineStateValue
        {
            public bool IsActive;
            public string MachineName;
            public string Name;
            public ulong ActiveInMilliseconds;
            [NonSerialized]
            public Stopwatch watch;
        }
    }
}
