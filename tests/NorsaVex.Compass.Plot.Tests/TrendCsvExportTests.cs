/*
 * Draws a 200-point ramp, y = x, in a MultiDisplay on a ChartFX chart and exports it through
 * DataExport.DataExportScalar, reached by reflection. The export opens a modal save dialog, so a
 * WinForms timer started beforehand finds it and types a temp path into it. The dialog's own
 * message loop runs the timer's ticks while the export call blocks. The CSV is then read back: its
 * header lines must name machine, tag, state and measurement from the stub node, and its Last
 * column must match the chart's shown values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;
using PlotAxis = NorsaVex.Compass.Plot.Axis;
using MachineState = NorsaVex.Compass.WebServiceDef.LogViewService.MachineState;
using CacheKey = NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.Plot.Tests
{
    /// <summary>
    /// The trend window's data export (context menu "scalarDataExportMenu"): DataExport.DataExportScalar
    /// on a trend of the ramp y = x, the save dialog answered with a temp file.
    /// </summary>
    public class TrendCsvExportTests
    {
        private const int Points = 200;

        /// <summary>A tree node of a measurement of machine state 3 as the plant tree gives it.</summary>
        private class Measurement : ITreeElement
        {
            /// <summary>
            /// Changed never notifies anyone, because add and remove do nothing.
            /// </summary>
            public event EventHandler Changed { add { } remove { } }
            public bool IsLoaded => true;
            public ITreeElementId Id => null;
            public bool IdValid => true;
            public CacheKey CacheKeyObj => null;
            public NodeType Type => NodeType.MEASUREMENT_TYPE;
            public string NameInTree => "DC";
            public object GetExtension(string extension) => null;
            public NodeStateEnum NodeState => default(NodeStateEnum);
            public string NodeStateEnumString => "";
            public string NodeStateEnumStringDataCache => "";
            public CacheKey[] Children => null;
            public bool EnableStatus => true;
            public TrafficLightInfo TrafficLight => null;
            /// <summary>
            /// Levels are separated by newlines and two-space indents; the CSV's expected Pump and
            /// Running are the third and fifth levels.
            /// </summary>
            public string NodeIdString => "Srv\n  Plant (Db1)\n    Pump\n      Bearing\n        Running\n          DC";
            /// <summary>
            /// Backslash-separated, and Bearing, the expected tag, is its first segment.
            /// </summary>
            public string HeaderString => "Bearing\\Running\\DC";
            public string SaveName => "DC";
            public ITreeElement Parent => null;
            public NodeKey PlotKey => new NodeKey("Srv", "Db1", 6, 3, 1);
            public void Unbind() { }
            public void Dispose() { }
        }

        /// <summary>Answers the save dialog when it opens: types the path into its file name box and presses Save.</summary>
        private static Timer AnswerSaveDialog(string path)
        {
            var timer = new Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                {
                    // Gives up after 100 ticks without a dialog, about ten seconds, so the timer
                    // doesn't run forever.
                    if (++ticks > 100) timer.Stop();
                    return;
                }
                // The timer is stopped before the dialog is filled, so a later tick can't answer
                // it twice.
                timer.Stop();
                // The editable drop-down combo box is taken as the file name box, and All lets the
                // search reach nested containers.
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Depth-first: each control, then all of its descendants.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void TrendCsvExportWritesTheShownValues()
        {
            var points = new List<IScalarPoint>();
            for (int i = 0; i < Points; i++)
            {
                var v = new MeasurementValue((float)i);
                points.Add(new DefaultScalarPoint(i, v, v, v));
            }
            IScalarData data = new CompensatedVectorCollection(points);
            var chart = new Chart();
            var display = new MultiDisplay(new ChartDriver(chart, new PlotModel()), data, PlotAxis.CreateXaxis(Xtype.Time, Points), PlotModel.SmoothType.None);
            var meas = new MeasurementType(MachineState.XPRUNNING, MeasName.XPDC, MonExt.XPMERESTRICTED, false, NodeLine.XPONLINE);
            // The y axis is scaled from 0 to 199 to fit the ramp.
            IYaxis y = PlotAxis.CreateYaxis(meas, new MeasurementPhysicalsEx(new NodeDetailsEx3(), "k", "Compass"), false,
                new ScaleSize(0, Points - 1), 0, true);
            var plot = new ScalarPlot(data, y) { Displayable = true };
            display.OverlayAdd("m", plot);
            // Refresh fills chart.Data, which the assertions below read back.
            display.Refresh();

            // As PlotDataRequest keys plotArray: by the shown measurement's tree node.
            ITreeElement node = new Measurement();
            var settings = new PlotModel();
            settings.AddShowMeasurement(new ShowMeasurement(node));
            var plotArray = new Hashtable { { node, plot } };

            // A fresh GUID name keeps runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            Timer answer = AnswerSaveDialog(path);
            // Throws if the type is missing; the static method gets plotArray, display, null and
            // settings in that order.
            typeof(Display).Assembly.GetType("NorsaVex.Compass.Plot.DataExport", true)
                .GetMethod("DataExportScalar").Invoke(null, new object[] { plotArray, display, null, settings });
            // The call returns only once the dialog is answered, so the timer is no longer needed.
            answer.Dispose();

            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            // Fields are split by the current culture's list separator, which the export is
            // expected to use.
            string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.StartsWith("\"Machine\"" + sep + "Pump", lines[0]);
            Assert.StartsWith("\"Tag\"" + sep + "Bearing", lines[1]);
            Assert.StartsWith("\"Machine State\"" + sep + "Running", lines[2]);
            Assert.StartsWith("\"Measurement\"" + sep + "DC", lines[3]);
            // lines[5] is the column header row.
            Assert.Contains("\"Last(", lines[5]);
            // Data rows ("", time, min, last, max) are the plot points the chart shows (series 0 is the
            // trend's nil plot). The left-edge point is left out: the chart shows the sample at x = 0
            // there, the export's selection (DisplayBase.GetSelection) writes "-".
            string[] last = lines.Skip(6).Where(l => l.Trim().Length > 0).Select(l => l.Split(new[] { sep }, StringSplitOptions.None)[3]).ToArray();
            // Series 1 is the ramp. Values at or above 1e100 are mapped to "-", and the rest are
            // formatted G5 to match the export's text.
            string[] shown = Enumerable.Range(0, chart.Data.Points).Select(p => chart.Data.Y[1, p]).Select(v => v < 1e100 ? v.ToString("G5") : "-").ToArray();
            Assert.Equal(shown.Skip(1), last.Skip(1));
            // After the left edge, the Last column starts 0, 1, 2, as y = x gives.
            Assert.Equal(new[] { "0", "1", "2" }, last.Skip(1).Take(3));
            // The final row must lie between 196 and 199.
            Assert.InRange(double.Parse(last.Last()), Points - 4, Points - 1);
        }
    }
}
