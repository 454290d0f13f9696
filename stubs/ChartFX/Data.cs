// Stands in for the commercial chart control ChartFX.WinForms: the chart's data and its binding
// to a list of arrays (ChartFX.WinForms.DataProviders.ListProvider).
using System;
using System.Collections;
using System.Collections.Generic;
using ChartFX.WinForms.DataProviders;

namespace ChartFX.WinForms
{
    public enum FieldUsage { Value, XValue, X, YUserDefined, Label }
    [Flags] public enum DataSourceStyles { List = 0, SingleRPerSeries = 1, ItemLabels = 2, AddPointsOnly = 4, AddToUserDefinedMembers = 8 }

    public class FieldMap
    {
        public FieldMap(string name, FieldUsage usage) { Name = name; Usage = usage; }
        public string Name { get; }
        public FieldUsage Usage { get; }
    }

    public class FieldMapCollection : ChartList<FieldMap> { }

    public class DataSourceSettings
    {
        readonly Chart chart;
        object dataSource;
        internal DataSourceSettings(Chart chart) { this.chart = chart; }
        public DataSourceStyles Style { get; set; }
        public FieldMapCollection Fields { get; } = new FieldMapCollection();
        public object DataSource { get => dataSource; set { dataSource = value; chart.Data.Bind(value as ListProvider, Fields); } }
    }

    /// <summary>X or Y values of the chart by series and point.</summary>
    public class DataValues
    {
        readonly ChartData data;
        readonly bool x;
        internal DataValues(ChartData data, bool x) { this.data = data; this.x = x; }
        public double this[int series, int point]
        {
            get
            {
                if (x)
                {
                    double[] xs = data.xs[series];
                    return xs == null ? point + 1 : point < xs.Length ? xs[point] : Chart.Hidden;
                }
                double[] ys = data.ys[series];
                return point < ys.Length ? ys[point] : Chart.Hidden;
            }
        }
        public bool HasData => x ? data.xs.Exists(a => a != null) : data.ys.Count > 0;
    }

    /// <summary>Series of Y values, each with its own X values or none.</summary>
    public class ChartData
    {
        readonly Chart chart;
        internal readonly List<double[]> ys = new List<double[]>();
        internal readonly List<double[]> xs = new List<double[]>();
        internal string[] labels;
        int points;
        internal ChartData(Chart chart) { this.chart = chart; X = new DataValues(this, true); Y = new DataValues(this, false); }

        /// <summary>The Y value of a point.</summary>
        public double this[int series, int point] => Y[series, point];
        public DataValues X { get; }
        public DataValues Y { get; }

        public int Series
        {
            get => ys.Count;
            set
            {
                while (ys.Count > value) { ys.RemoveAt(ys.Count - 1); xs.RemoveAt(xs.Count - 1); }
                while (ys.Count < value) { ys.Add(Hidden(points)); xs.Add(null); }
                Chart.Touch();
            }
        }

        public int Points
        {
            get => points;
            set
            {
                points = value;
                for (int s = 0; s < ys.Count; s++)
                {
                    ys[s] = Resize(ys[s], value);
                    if (xs[s] != null) xs[s] = Resize(xs[s], value);
                }
                Chart.Touch();
            }
        }

        public void Clear()
        {
            ys.Clear(); xs.Clear(); labels = null; points = 0;
            chart.Points.Clear();
            Chart.Touch();
        }

        static double[] Hidden(int n) { var a = new double[n]; for (int i = 0; i < n; i++) a[i] = Chart.Hidden; return a; }
        static double[] Resize(double[] a, int n) { var b = Hidden(n); Array.Copy(a, b, Math.Min(n, a.Length)); return b; }

        static double[] ToDoubles(object entry)
        {
            if (entry is double[] d) return (double[])d.Clone();
            if (!(entry is IList list)) return new[] { entry == null ? Chart.Hidden : Convert.ToDouble(entry) };
            var r = new double[list.Count];
            for (int i = 0; i < r.Length; i++) r[i] = list[i] == null ? Chart.Hidden : Convert.ToDouble(list[i]);
            return r;
        }

        /// <summary>Takes the provider's list: a first entry of strings gives the point labels, in
        /// place of the X axis' own labels (those of an earlier plot).
        /// When the value and X fields match the remaining entries one to one, a value field starts
        /// a series and an X field gives the X values of the value field just before it, or of the
        /// value fields after it; otherwise every entry is one series of Y values.</summary>
        internal void Bind(ListProvider provider, IList<FieldMap> fields)
        {
            ys.Clear(); xs.Clear(); labels = null; points = 0;
            var entries = new List<object>();
            if (provider?.List != null) foreach (object o in provider.List) entries.Add(o);
            if (entries.Count > 0 && entries[0] is IList first && first.Count > 0 && first[0] is string)
            {
                labels = new string[first.Count];
                first.CopyTo(labels, 0);
                entries.RemoveAt(0);
                chart.AxisX.Labels.Clear();
            }
            var numeric = new List<FieldMap>();
            foreach (FieldMap f in fields) if (f.Usage != FieldUsage.Label) numeric.Add(f);
            if (numeric.Count > 0 && numeric.Count == entries.Count)
            {
                double[] pendingX = null;
                bool lastWasValue = false, lastGivenX = true;
                for (int i = 0; i < entries.Count; i++)
                {
                    double[] values = ToDoubles(entries[i]);
                    bool isX = numeric[i].Usage == FieldUsage.XValue || numeric[i].Usage == FieldUsage.X;
                    if (isX && lastWasValue && !lastGivenX) { xs[xs.Count - 1] = values; lastGivenX = true; }
                    else if (isX) pendingX = values;
                    else { ys.Add(values); xs.Add(pendingX); lastGivenX = pendingX != null; }
                    lastWasValue = !isX;
                }
            }
            else
                foreach (object e in entries) { ys.Add(ToDoubles(e)); xs.Add(null); }
            foreach (double[] y in ys) points = Math.Max(points, y.Length);
            for (int s = 0; s < ys.Count; s++)
            {
                ys[s] = Resize(ys[s], points);
                if (xs[s] != null) xs[s] = Resize(xs[s], points);
            }
            Chart.Touch();
        }
    }

    public class RandomData
    {
        public int Points { get; set; }
        public int Series { get; set; }
    }
}

namespace ChartFX.WinForms.DataProviders
{
    /// <summary>Gives the chart a list whose entries are the value arrays.</summary>
    public class ListProvider
    {
        public ListProvider(IList list) { List = list; }
        public IList List { get; }
    }
}
