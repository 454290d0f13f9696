// Stand-in for SamWrapper, the C++/CLI wrapper of the native "SAM" sample processor and the
// measuring devices (ICOM/SMM/VIM) behind it. Real devices cannot be reached here: with
// SampleProcessorSingleton.UseDataGenerator set, each channel carries a generated signal (a
// once-per-revolution sine, its second harmonic and noise, at the machine speed) and the
// measurements are computed from those samples; without it, connecting to a device fails as it
// does when no device answers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using NorsaVex.CMM.SamDataTypes;
using NorsaVex.CMM.SamDataTypes.Types;

namespace NorsaVex.CMM.SamWrapper
{
    public enum RotationDirection
    {
        RD_CLOCK_WISE,
        RD_COUNTER_CLOCK_WISE
    }

    public static class SampleProcessorSingleton
    {
        private static readonly SampleProcessor processor = new SampleProcessor();

        public static SampleProcessor SampleProcessor
        {
            get { return processor; }
        }

        /// <summary>True: the devices are simulated by the signal generator.</summary>
        public static bool UseDataGenerator { get; set; }

        /// <summary>The CMM's setup file name.</summary>
        public static string CmmConfigFile { get; set; }
    }

    public class SampleProcessor
    {
        private static string lastError = string.Empty;

        private readonly object sync = new object();
        private readonly Dictionary<int, bool> icoms = new Dictionary<int, bool>();
        private readonly Dictionary<long, Request> requests = new Dictionary<long, Request>();
        private int nextIcom = 1;
        private SamLogCallback logCallback;
        private SamDataDumpCallback dataDumpCallback;
        private int logLevel;

        /// <summary>Machine speed of the generated signals in rpm.</summary>
        public static double GeneratorSpeed = 1500.0;

        /// <summary>Relative standard deviation of the noise added to the generated signals.</summary>
        public static double GeneratorNoise = 0.05;

        /// <summary>Interval between two fast primary packets in ms.</summary>
        public static int PrimaryInterval = 1000;

        private class Request
        {
            public Measurements Type;
            public MeasParams Params;
            public SignalChannel[] Channels;
            public IntPtr MeasId;
            public int Icom;
            public Timer Timer;
            public int Counter;
        }

        public int SignalChannelSize
        {
            get { return Marshal.SizeOf(typeof(SignalChannel)); }
        }

        public static string GetErrorString()
        {
            return lastError;
        }

        public Status InitSampleProcessorOnce()
        {
            return Status.Ok;
        }

        public void ExitSampleProcessor()
        {
            lock (sync)
            {
                foreach (Request r in requests.Values)
                {
                    StopTimer(r);
                }
                requests.Clear();
                icoms.Clear();
            }
        }

        public int GetCpuAmount()
        {
            return Environment.ProcessorCount;
        }

        public int GetSRecCoreNum(int icomId)
        {
            return 0;
        }

        public int GetSProcCoreNum(int icomId)
        {
            return Environment.ProcessorCount > 1 ? 1 : 0;
        }

        public void SetLogLevel(int level)
        {
            logLevel = level;
        }

        public void SetLogCallBack(SamLogCallback callback)
        {
            logCallback = callback;
        }

        public void SetDataDumpCallback(SamDataDumpCallback callback)
        {
            dataDumpCallback = callback;
        }

        /// <summary>Opens the connection to the ICOM at ip and returns its id.</summary>
        public Status InitCI_Based_sp(ref int icomId, string ip, bool vim, bool queueEnabled)
        {
            if (!SampleProcessorSingleton.UseDataGenerator)
            {
                lastError = string.Format("No connection to device {0}.", ip);
                Log(70000, lastError);
                return Status.ConnectError;
            }
            lock (sync)
            {
                icomId = nextIcom++;
                icoms[icomId] = vim;
            }
            Log(40000, string.Format("ICOM {0} connected as {1} (signal generator).", ip, icomId));
            return Status.Ok;
        }

        public void DeleteCI_Based_sp(int icomId)
        {
            lock (sync)
            {
                icoms.Remove(icomId);
                List<long> ids = new List<long>();
                foreach (KeyValuePair<long, Request> kvp in requests)
                {
                    if (kvp.Value.Icom == icomId)
                    {
                        StopTimer(kvp.Value);
                        ids.Add(kvp.Key);
                    }
                }
                ids.ForEach(id => requests.Remove(id));
            }
        }

        /// <summary>
        /// Registers a measurement. Fast primaries start streaming at once; other kinds deliver
        /// one result for each ActivateMeasurement.
        /// </summary>
        public Status RequestMeasurement(Measurements type, ref MeasParams mp, ref IntPtr measId, int icomId)
        {
            lock (sync)
            {
                if (!icoms.ContainsKey(icomId))
                {
                    lastError = string.Format("Unknown ICOM id {0}.", icomId);
                    return Status.ForwardFailure;
                }
                if (mp.Callback == null || mp.Channels < 0 || (mp.Channels > 0 && mp.Samples == IntPtr.Zero))
                {
                    lastError = "Invalid measurement parameters.";
                    return Status.InvalidParameter;
                }
                Request r = new Request { Type = type, Params = mp, Icom = icomId, Channels = new SignalChannel[mp.Channels] };
                int size = SignalChannelSize;
                for (int i = 0; i < mp.Channels; i++)
                {
                    r.Channels[i] = (SignalChannel)Marshal.PtrToStructure(mp.Samples + i * size, typeof(SignalChannel));
                }
                if (measId == IntPtr.Zero || requests.ContainsKey(measId.ToInt64()))
                {
                    measId = new IntPtr(1000000 + requests.Count);
                }
                r.MeasId = measId;
                requests[measId.ToInt64()] = r;
                if (type == Measurements.Primaries)
                {
                    r.Timer = new Timer(SendPrimaries, r, PrimaryInterval, PrimaryInterval);
                }
            }
            return Status.Ok;
        }

        /// <summary>Starts one measurement session; its result arrives through the callback.</summary>
        public void ActivateMeasurement(IntPtr measId)
        {
            Request r;
            lock (sync)
            {
                if (!requests.TryGetValue(measId.ToInt64(), out r) || r.Type == Measurements.Primaries)
                {
                    return;
                }
            }
            ThreadPool.QueueUserWorkItem(state => Measure(r));
        }

        public void CancelMeasurement(IntPtr measId, int icomId)
        {
            lock (sync)
            {
                Request r;
                if (requests.TryGetValue(measId.ToInt64(), out r))
                {
                    StopTimer(r);
                    requests.Remove(measId.ToInt64());
                }
            }
        }

        private static void StopTimer(Request r)
        {
            if (r.Timer != null)
            {
                r.Timer.Dispose();
                r.Timer = null;
            }
        }

        private void Log(int level, string message)
        {
            SamLogCallback cb = logCallback;
            if (cb != null && level >= logLevel)
            {
                cb(level, message);
            }
        }

        private void Measure(Request r)
        {
            lock (sync)
            {
                if (!requests.ContainsKey(r.MeasId.ToInt64()))
                {
                    return;
                }
            }
            DateTime now = DateTime.UtcNow;
            float[][] data = SignalGenerator.Compute(r.Type, r.Params, r.Channels, now);
            int length = data.Length == 0 ? 0 : data[0].Length;
            SamResult result = new SamResult
            {
                Channels = data.Length,
                Length = length,
                TimeStamp = SignalGenerator.SamTime(now),
                Data = Marshal.AllocHGlobal(Math.Max(1, data.Length * length * sizeof(float))),
                Dimension = Marshal.AllocHGlobal(sizeof(int))
            };
            try
            {
                for (int c = 0; c < data.Length; c++)
                {
                    Marshal.Copy(data[c], 0, result.Data + c * length * sizeof(float), length);
                }
                Marshal.WriteInt32(result.Dimension, (int)SignalGenerator.ResultDimension(r.Type, r.Params));
                r.Params.Callback(r.MeasId, Status.Ok, result);
            }
            catch (Exception ex)
            {
                Log(70000, "Measurement callback failed: " + ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(result.Data);
                Marshal.FreeHGlobal(result.Dimension);
            }
        }

        private void SendPrimaries(object state)
        {
            Request r = (Request)state;
            lock (sync)
            {
                if (!requests.ContainsKey(r.MeasId.ToInt64()))
                {
                    return;
                }
            }
            bool vim;
            lock (sync)
            {
                icoms.TryGetValue(r.Icom, out vim);
            }
            DateTime now = DateTime.UtcNow;
            object packet = vim ? (object)SignalGenerator.PrimaryVimPacket(now) : SignalGenerator.PrimarySmPacket(now, r.Counter++);
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(packet));
            try
            {
                Marshal.StructureToPtr(packet, data, false);
                SamResult result = new SamResult { Channels = 1, Length = Marshal.SizeOf(packet), Data = data, TimeStamp = SignalGenerator.SamTime(now) };
                r.Params.Callback(r.MeasId, Status.Ok, result);
            }
            catch (Exception ex)
            {
                Log(70000, "Primary callback failed: " + ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
