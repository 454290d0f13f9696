// Stand-in for the backend server's SOAP service "plotServer" (namespace http://norsavex.com/plot,
// RPC/encoded), which the client's PlotServer proxy calls: plot data, events, last values and times
// from what the CMM imported through cmmServer (ReceivedStore): scalars as points, arrays as spectra,
// dual time arrays (CMK-DUT) as Duts (their timeSpan from their samples and the span of the CMM setup the
// stand-in holds, 0 without one), digital input states (CMK-DI) as Dis, machine states (CMK-MS) as Msts,
// segmented measurements as SegData. Limits come
// from the limit bands of the setup the stand-in holds; a limit not saved is none (the client's marker of a
// missing value, -1E+37; a spectrum's limit arrays empty).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CompassServer.Data;
using CompassServer.Soap;
using static CompassServer.Soap.SoapResponse;

namespace CompassServer.Services
{
    public sealed class PlotService : BackendService
    {
        public static readonly XNamespace Tns = "http://norsavex.com/plot";

        public PlotService(Backend backend) : base("plotServer", backend)
        {
            Operation("GetPlotData", r => Rpc(r, PlotParts(r, r.Text(r.Operation, "key"), r.Double(r.Operation, "startTicks"), r.Double(r.Operation, "endTicks"),
                r.Int(r.Operation, "max"), r.Text(r.Operation, "adjustDirection") != "soap-fromStart", r.Text(r.Operation, "resolution"))));
            Operation("GetEvents", r => Rpc(r, PlotParts(r, r.Text(r.Operation, "key"), r.Double(r.Operation, "startTicks"), r.Double(r.Operation, "endTicks"),
                r.Int(r.Operation, "max"), true, null)));
            Operation("GetEventsSet", r => Rpc(r, Array("PlotArrayList", Tns + "PlotAllUnion", r.Items(r.Part("QueryList")).Select(q =>
                Union(PlotParts(r, r.Text(q, "key"), r.Double(q, "startTicks"), r.Double(q, "endTicks"), r.Int(q, "max"), true, null))))));
            Operation("GetEventsOnlySet", r => Rpc(r, Array("PlotArrayList", Tns + "PlotAllUnion", r.Items(r.Part("QueryList")).Select(q =>
                Union(PlotParts(r, r.Text(q, "key"), r.Double(q, "startTicks"), r.Double(q, "endTicks"), 0, true, null))))));
            Operation("GetArrayTimes", GetArrayTimes);
            Operation("GetLastMeasurement", GetLastMeasurement);
            Operation("GetLastMeasurementSet", r => Rpc(r, Array("pointList", Tns + "Point", r.Strings(r.Part("keyList")).Select(k =>
            {
                XElement last = Values(k, "scalar").LastOrDefault();
                return Point("Item", last == null ? 0 : Time(last), last == null ? 0 : Val(last));
            }))));
            Operation("GetLastTimeSet", r => Rpc(r, Doubles("TicksList", r.Items(r.Part("KkList")).Select(kk =>
                Values(r.Text(kk, "key"), RecordKind(r.Text(kk, "kind"))).Select(Time).DefaultIfEmpty(0).Last()))));
            Operation("GetLastTimeEventsSet", r => Rpc(r, Array("PlotArrayList", Tns + "PlotAllUnion", r.Items(r.Part("KkList")).Select(kk =>
            {
                string key = r.Text(kk, "key");
                XElement last = Values(key, RecordKind(r.Text(kk, "kind"))).LastOrDefault();
                double t = last == null ? -1 : Time(last);
                return Union(PlotParts(r, key, t, t, 0, true, null));
            }))));
            Operation("GetScalarLimits", r => Rpc(r, Array("limits", Tns + "ScalarLimits", r.Strings(r.Part("keyList")).Select(ScalarLimits))));
            Operation("GetSpectrumLimits", r => Rpc(r, Array("limits", Tns + "SpectrumLimits", r.Strings(r.Part("keyList")).Select(SpectrumLimits))));
        }

        /// <summary>The records of a node (full client key) of one kind in time order.</summary>
        private IEnumerable<XElement> Values(string key, string kind)
        {
            Split(key, out _, out string relative);
            return relative.Length == 0 ? Enumerable.Empty<XElement>() : RecordsOf(relative, kind).OrderBy(Time);
        }

        private static double Time(XElement record) => LogBook.UnixTime((string)record.Attribute("ts"));

        private static float Val(XElement record) => float.Parse((string)record.Attribute("val") ?? "0", CultureInfo.InvariantCulture);

        private static float Speed(XElement record) => float.Parse((string)record.Attribute("speed") ?? "0", CultureInfo.InvariantCulture);

        private static float[] ParseFloats(string values) =>
            string.IsNullOrEmpty(values) ? new float[0] : values.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        private static string RecordKind(string eventKind)
        {
            switch (eventKind)
            {
                case "SOAP-ARRAY": case "SOAP-MIN-MAX-ARRAY": case "SOAP-RU-ARRAY": case "SOAP-CD-ARRAY": case "spectrum": case "spektrum":
                case "SOAP-DUT": case "dut": return "array";
                case "segment": return "seg";
                case "alarm_events": return "alarm";
                default: return "scalar";
            }
        }

        /// <summary>
        /// The out parts every plot answer has: the points in [start, end] (at most max, the newest when
        /// fromEnd), per-interval min/max/last for a coarser resolution, the spectra and segmented values.
        /// </summary>
        private XElement[] PlotParts(SoapRequest request, string key, double start, double end, int max, bool fromEnd, string resolution)
        {
            Func<XElement, bool> inRange = r => { double t = Time(r); return t >= start && t <= end; };
            Func<IEnumerable<XElement>, IEnumerable<XElement>> limit = list =>
            {
                var l = list.ToList();
                return max <= 0 || l.Count <= max ? l : fromEnd ? l.Skip(l.Count - max) : l.Take(max);
            };
            var scalars = limit(Values(key, "scalar").Where(inRange)).ToList();
            // Digital input states (CMK-DI: 0 passive, else active) are the digital plot's records, the other scalars points.
            var digital = scalars.Where(s => (string)s.Attribute("kind") == "CMK-DI").ToList();
            // Machine states (CMK-MS: the detected state's number, 0 stopped .. 5 otherwise) are the machine-state plot's records.
            var states = scalars.Where(s => (string)s.Attribute("kind") == "CMK-MS").ToList();
            scalars = scalars.Except(digital).Except(states).ToList();
            var arrays = limit(Values(key, "array").Where(inRange)).ToList();
            // Dual time waveforms (CMK-DUT: X in values, Y in values2) are the orbit's records, the other arrays spectra.
            var duts = arrays.Where(a => (string)a.Attribute("kind") == "CMK-DUT").ToList();
            arrays = arrays.Except(duts).ToList();
            var segs = limit(Values(key, "seg").Where(inRange)).ToList();
            int seconds = ResolutionSeconds(resolution);
            var points = seconds == 0 ? scalars : new List<XElement>();
            var compressed = seconds == 0 ? new List<IGrouping<long, XElement>>() : scalars.GroupBy(s => (long)Math.Floor(Time(s) / seconds)).ToList();
            var spectra = arrays.Select(a => Struct("Item", Tns + "Spectrum",
                Double("Time", Time(a)),
                Float("Rpm", Speed(a)),
                Int("No-of-components", ParseFloats((string)a.Attribute("values")).Length),
                Int("Delta-column", 0),
                Floats("Value", ParseFloats((string)a.Attribute("values"))))).ToList();
            Split(key, out _, out string relative);
            // A waveform lasts its samples over the sample rate, 2.56 times the span its setup measures with (the dut parameters'
            // TimeSpan: Hz, or orders of the speed when tracking); 0 when the setup has none.
            XElement dut = relative.Length == 0 ? null : Backend.Plant.Find(DbOf(relative), relative)?.Input;
            Func<XElement, float> timeSpan = d =>
            {
                double hz = ((double?)dut?.Element("TimeSpan") ?? 0) * (dut?.Name.LocalName.Contains("Trk") == true ? Speed(d) / 60 : 1);
                return hz > 0 ? (float)(ParseFloats((string)d.Attribute("values")).Length / (2.56 * hz)) : 0;
            };
            return new[]
            {
                Array("points", Tns + "Point", points.Select(s => Point("Item", Time(s), Val(s)))),
                Array("cPoints", Tns + "CPoint", compressed.Select(g => Struct("Item", Tns + "CPoint",
                    Double("pTime", g.Key * (double)seconds),
                    Float("pMin", g.Min(Val)), Float("pMax", g.Max(Val)), Float("pLast", Val(g.Last()))))),
                Array("profList", Tns + "Profile", new XElement[0]),
                Array("dutList", Tns + "Dut", duts.Select(d => Struct("Item", Tns + "Dut",
                    Double("Time", Time(d)),
                    Float("Speed", Speed(d)),
                    Bool("Tracking", false),
                    Float("timeSpan", timeSpan(d)),
                    Enum("triggerValue", Tns + "analyzerTriggerEnum", "XP-FREE-RUN"),
                    Float("triggerDelay", 0),
                    Floats("X", ParseFloats((string)d.Attribute("values"))),
                    Floats("Y", ParseFloats((string)d.Attribute("values2")))))),
                Array("Dpoints", Tns + "Di", digital.Select(d => Struct("Item", Tns + "Di",
                    Double("Time", Time(d)),
                    Struct("Value", Tns + "DiBits", Bool("Passive", Val(d) == 0), Bool("Active", Val(d) != 0), Bool("Delayed", false)),
                    Enum("Last", Tns + "DiEnum", Val(d) == 0 ? "PASSIVE-DIG" : "ACTIVE-DIG")))),
                Array("Mpoints", Tns + "Mst", states.Select(m => Struct("Item", Tns + "Mst",
                    Double("Time", Time(m)),
                    Struct("Value", Tns + "MstBits", Bool("Otherwise", Val(m) == 5), Bool("Stopped", Val(m) == 0), Bool("Turning", Val(m) == 1),
                        Bool("Coast-Down", Val(m) == 4), Bool("Run-Up", Val(m) == 2), Bool("Running", Val(m) == 3)),
                    Enum("Last", Tns + "MachineState", MachineStateName((int)Val(m)))))),
                Struct("specInfo", Tns + "SpectrumInfo",
                    Int("Tracking", 0),
                    Floats("Xaxiz", Enumerable.Range(0, arrays.Count == 0 ? 0 : ParseFloats((string)arrays.Last().Attribute("values")).Length).Select(i => (float)i)),
                    Array("Speclist", Tns + "Spectrum", spectra)),
                Nil("RuCdInfo"),
                Array("SegValues", Tns + "SegData", segs.Select(s => Struct("Item", Tns + "SegData",
                    String("NodeKey", key),
                    Enum("Direction", Tns + "RotationDirection", Direction((string)s.Attribute("direction"))),
                    Float("MaxSpeed", Speed(s)),
                    Float("MinSpeed", Speed(s)),
                    Double("TimeStamp", Time(s)),
                    JaggedArray("Values", Xsd + "float", s.Elements("row").Select(row => Floats("Item", ParseFloats(row.Value))))))),
            };
        }

        private static string Direction(string cmmDirection)
        {
            string d = (cmmDirection ?? string.Empty).ToLowerInvariant();
            return d.Contains("counter") ? "Counterclockwise" : d.Contains("clockwise") ? "Clockwise" : "unknown";
        }

        private static int ResolutionSeconds(string resolution)
        {
            switch (resolution)
            {
                case "SOAP-RES-1SEC": return 1;
                case "SOAP-RES-10SEC": return 10;
                case "SOAP-RES-1MIN": return 60;
                case "SOAP-RES-10MIN": return 600;
                case "SOAP-RES-1HOUR": return 3600;
                case "SOAP-RES-6HOUR": return 6 * 3600;
                case "SOAP-RES-1DAY": return 86400;
                case "SOAP-RES-6DAY": return 6 * 86400;
                case "SOAP-RES-1MONTH": return 30 * 86400;
                default: return 0;   // events, average: every point
            }
        }

        /// <summary>The out parts of one plot answer as a PlotAllUnion (first part renamed "points").</summary>
        private static XElement Union(XElement[] parts) => Struct("Item", Tns + "PlotAllUnion", parts);

        private static XElement Point(string name, double time, float value) => Struct(name, Tns + "Point", Double("pTime", time), Float("pVal", value));

        private SoapResponse GetArrayTimes(SoapRequest request)
        {
            XElement op = request.Operation;
            double start = request.Double(op, "startTicks"), end = request.Double(op, "endTicks");
            int max = request.Int(op, "max");
            var times = Values(request.Text(op, "key"), "array").Select(Time).Where(t => t >= start && t <= end).ToList();
            if (max > 0 && times.Count > max)
                times = times.Skip(times.Count - max).ToList();
            return Rpc(request, Doubles("TicksList", times));
        }

        private SoapResponse GetLastMeasurement(SoapRequest request)
        {
            XElement last = Values(request.Text(request.Operation, "key"), "scalar").LastOrDefault();
            return Rpc(request, Double("pTime", last == null ? 0 : Time(last)), Float("pVal", last == null ? 0 : Val(last)));
        }

        /// <summary>The limits of a measurement: the ScalarLimit band saved with its channel setup, if any.</summary>
        private XElement ScalarLimits(string key)
        {
            float[] band = LimitBand(key);
            return Struct("Item", Tns + "ScalarLimits",
                Float("lowLow", band[0]), Float("low", band[1]), Float("ref", band[2]), Float("high", band[3]), Float("highHigh", band[4]));
        }

        private XElement SpectrumLimits(string key)
        {
            float[] band = LimitBand(key);
            // Without saved limits the arrays are empty: the client then draws no limit lines.
            int lines = band.All(v => v == NoLimit) ? 0 : Values(key, "array").Select(a => ParseFloats((string)a.Attribute("values")).Length).LastOrDefault();
            return Struct("Item", Tns + "SpectrumLimits",
                Floats("highHigh", Enumerable.Repeat(band[4], lines)), Floats("high", Enumerable.Repeat(band[3], lines)),
                Floats("low", Enumerable.Repeat(band[1], lines)), Floats("lowLow", Enumerable.Repeat(band[0], lines)),
                Floats("ref", Enumerable.Repeat(band[2], lines)));
        }

        private const float NoLimit = -1E+37f;

        /// <summary>lowLow, low, ref, high, highHigh of the first limit element saved under the node's channel setup.</summary>
        private float[] LimitBand(string key)
        {
            Split(key, out _, out string relative);
            float[] band = Enumerable.Repeat(NoLimit, 5).ToArray();
            XElement channel = ChannelSetup(relative);
            XElement limit = channel?.Descendants().FirstOrDefault(e => e.Name.LocalName.IndexOf("Limit", StringComparison.Ordinal) >= 0 &&
                                                                        e.Elements().Any(c => c.Name.LocalName.IndexOf("High", StringComparison.OrdinalIgnoreCase) >= 0));
            if (limit == null)
                return band;
            string[] names = { "lowlow", "low", "ref", "high", "highhigh" };
            for (int i = 0; i < names.Length; i++)
            {
                XElement value = limit.Elements().FirstOrDefault(c => c.Name.LocalName.ToLowerInvariant().Replace("alarm", "") == names[i]);
                if (value != null && float.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                    band[i] = v;
            }
            return band;
        }
    }
}
