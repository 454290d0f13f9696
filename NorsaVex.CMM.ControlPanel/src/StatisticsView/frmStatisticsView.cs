/*
 * Shows measurement statistics from the control service in a list view: a sum row, an optional row
 * summing the filtered entries, then one row per entry, with sorting by column and filtering by
 * machine state and name text. Load and the Update button both call GetAndProcessStatistic, which
 * fetches and converts the data into Statistics, sorts it and hands it to UpdateView. UpdateView
 * rebuilds every row from Statistics using the shared fields filterMachineState, sortType and
 * sortOrder, and refills the machine-state combo box from machineStates. client is set only by the
 * two-argument constructor, and the load handler uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.CMM.ControlPanel.ControlService;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel.StatisticsView
{
    public partial class FrmStatisticsView : Form
    {
        /// <summary>
        /// Row colours are picked by Items.Count % 2 when each row is added, so rows alternate
        /// White, Silver, White and so on across the sum, filtered-sum and data rows.
        /// </summary>
        private readonly Color[] backColors = { Color.White, Color.Silver };
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(frmCMMPanel));

        /// <summary>
        /// Static, so it is shared by every instance of the form; UpdateLabels overwrites it with
        /// the same resource text each time a form is built.
        /// </summary>
        private static string machineStateFilterOFF = KResManager.GetResString("_CMM.MachineState.All.Text");
        /// <summary>
        /// UpdateLabels replaces this literal with the localized Primary text before the
        /// constructor adds it to machineStates.
        /// </summary>
        private static string machineStateFilterPrimary = "Primary";

        private IControlService client; // set in the constructor
        private frmCMMPanel mainPanel;  // set in the constructor
        /// <summary>
        /// Holds the full, unfiltered list; it is sorted in place, and filtering always produces a
        /// new list, so this one keeps every entry.
        /// </summary>
        private List<MeasurementStatisticsEx> Statistics { get; set; }
        private MeasurementStatisticsEx SumStats { get; set; }
        /// <summary>
        /// Rebuilt only when a name or machine-state filter is active; otherwise it keeps its last
        /// value and is not shown.
        /// </summary>
        private MeasurementStatisticsEx FilteredSum { get; set; }

        private SortByType sortType;
        /// <summary>
        /// Empty means no machine-state filter; FilterByMachineState then keeps everything, because
        /// Name.Contains of an empty string is true.
        /// </summary>
        private string filterMachineState = string.Empty;
        private SortOrder sortOrder = SortOrder.Ascending;
        /// <summary>
        /// Backs the combo box items and the Primary exclusion in FilterByMachineState; it starts
        /// with the All and Primary texts and only grows, as UpdateView finds new machine states on
        /// visible rows.
        /// </summary>
        private readonly List<string> machineStates = new List<string>();
        /// <summary>
        /// Raised while UpdateView restores the combo selection, so the SelectedIndexChanged
        /// handler does not start another UpdateView.
        /// </summary>
        private bool machineStateFilterIgnoreEvent = false;

        public FrmStatisticsView()
        {
            DoubleBuffered = true;
            InitializeComponent();

            // Must run before machineStates is filled, because it sets the two static filter
            // strings to their resource texts.
            UpdateLabels();

            machineStates.Add(machineStateFilterOFF);
            machineStates.Add(machineStateFilterPrimary);


            if (DesignMode)
            {
                lbStartStop.Text = "Here will be the text showing when the data collection started and when the last value arrived.";
            }

            // Each pair gives a column header text and the SortByType stored in its Tag; this
            // order of twelve columns must match the order of sub-items that UpdateView adds to
            // each row.
            var sortByTypes =
                new List<Tuple<SortByType, string>>
                {
                    new Tuple<SortByType, string>(SortByType.Name, KResManager.GetResString("_CMM.Common.Name.Text")),
                    new Tuple<SortByType, string>(SortByType.Results,
                        KResManager.GetResString("_CMM.Common.Results.Text")),
                    new Tuple<SortByType, string>(SortByType.Accepted,
                        KResManager.GetResString("frmStatisticsView.colHeadAcceptedResults.Text")),
                    new Tuple<SortByType, string>(SortByType.AcceptedPercentage,
                        KResManager.GetResString("frmStatisticsView.colHeadAcceptedPercentage.Text")),
                    new Tuple<SortByType, string>(SortByType.EventsPerSecond,
                        KResManager.GetResString("frmStatisticsView.colHeadEventsPerSecond.Text")),
                    new Tuple<SortByType, string>(SortByType.AcceptedEventsPerSecond,
                        KResManager.GetResString("frmStatisticsView.colHeadAcceptedEventsPerSecond.Text")),
                    new Tuple<SortByType, string>(SortByType.Activity,
                        KResManager.GetResString("frmStatisticsView.colHeadActivityTime.Text")),
                    new Tuple<SortByType, string>(SortByType.MachineStateTime,
                        KResManager.GetResString("frmStatisticsView.colHeadMachineStateTime.Text")),
                    new Tuple<SortByType, string>(SortByType.AmplitudeTrigger,
                        KResManager.GetResString("frmStatisticsView.colHeadTriggerAmplitude.Text")),
                    new Tuple<SortByType, string>(SortByType.IntervalTrigger,
                        KResManager.GetResString("frmStatisticsView.colHeadTriggerInterval.Text")),
                    new Tuple<SortByType, string>(SortByType.SpeedTrigger,
                        KResManager.GetResString("frmStatisticsView.colHeadTriggerSpeed.Text")),
                    new Tuple<SortByType, string>(SortByType.MoDTrigger,
                        KResManager.GetResString("frmStatisticsView.colHeadTriggerMoD.Text"))
                };

            // Drops the seven designer columns, because lvStatisticResults_ColumnClick casts every
            // column Tag to SortByType, and those columns have no Tag.
            lvStatisticResults.Columns.Clear();
            cbMachineStateFilter.Items.Clear();
            foreach (var machineState in machineStates)
            {
                cbMachineStateFilter.Items.Add(machineState);
            }
            // Setting the index raises SelectedIndexChanged; the handler sees the All text, clears
            // filterMachineState and calls UpdateView, which returns at once while Statistics is
            // still null.
            cbMachineStateFilter.SelectedIndex = 0;

            for (var i = 0; i < sortByTypes.Count; i++)
            {
                var columnHeader =
                    new ColumnHeader
                    {
                        Text = sortByTypes[i].Item2,
                        Tag = sortByTypes[i].Item1
                    };
                // Right alignment applies to every column, the name column included.
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvStatisticResults.Columns.Add(columnHeader);
            }

            // Stays empty until UpdateView has data and the service reports that statistics
            // collection is enabled.
            lbStartStop.Text = string.Empty;
        }

        /// <summary>
        /// Applies localized resource texts to the button, the designer columns, the labels and the
        /// form caption, and refreshes the static filter strings.
        /// </summary>
        private void UpdateLabels()
        {
            machineStateFilterOFF = KResManager.GetResString("_CMM.MachineState.All.Text");

            machineStateFilterPrimary = KResManager.GetResString("_CMM.MachineState.Primary.Text");

            // Button
            btUpdate.Text = KResManager.GetResString("_CMM.Common.Update.Text");



            // _CMM.Common.Name.Text
            colName.Text = KResManager.GetResString("_CMM.Common.Name.Text");

            // frmStatisticsView.StartTime.Text
            colStarted.Text = KResManager.GetResString("frmStatisticsView.StartTime.Text");

            // frmStatisticsView.LastStopped.Text
            colStopped.Text = KResManager.GetResString("frmStatisticsView.LastStopped.Text");

            // frmStatisticsView.Starts.Text
            colStartedMeas.Text = KResManager.GetResString("frmStatisticsView.Starts.Text");

            // _CMM.Common.Results.Text
            colResults.Text = KResManager.GetResString("_CMM.Common.Results.Text");

            // frmStatisticsView.AcceptedResults.Text
            colAcceptedResults.Text = KResManager.GetResString("frmStatisticsView.AcceptedResults.Text");

            // frmStatisticsView.RejectedResults.Text
            colRejectedResults.Text = KResManager.GetResString("frmStatisticsView.RejectedResults.Text");
            lbStartStop.Text = "some placeholder text";

            // _CMM.MachineState.All.Text
            // _CMM.MachineState.Stopped.Text
            // _CMM.MachineState.Turning.Text
            // _CMM.MachineState.RunUp.Text
            // _CMM.MachineState.Running.Text
            // _CMM.MachineState.CoastDown.Text
            // _CMM.MachineState.Primary.Text

            cbMachineStateFilter.Items.Clear();

            // Seven localized machine-state entries; the constructor clears them afterwards and
            // puts the contents of machineStates in their place.
            cbMachineStateFilter.Items.AddRange(new object[]{
                KResManager.GetResString("_CMM.MachineState.All.Text"),
                KResManager.GetResString("_CMM.MachineState.Stopped.Text"),
                KResManager.GetResString("_CMM.MachineState.Turning.Text"),
                KResManager.GetResString("_CMM.MachineState.RunUp.Text"),
                KResManager.GetResString("_CMM.MachineState.Running.Text"),
                KResManager.GetResString("_CMM.MachineState.CoastDown.Text"),
                KResManager.GetResString("_CMM.MachineState.Primary.Text")});
            // frmStatisticsView.lblFilterByMachineState.Text
            lblFilterByMachineState.Text =
                KResManager.GetResString("frmStatisticsView.lblFilterByMachineState.Text");

            // frmStatisticsView.lbFilterNameForText.Text
            lbFilterNameForText.Text =
                KResManager.GetResString("frmStatisticsView.lbFilterNameForText.Text");

            Text = KResManager.GetResString("frmStatisticsView.Caption.Text");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls, columns and combo box
        /// are already set up when the service and panel are stored.
        /// </summary>
        public
            FrmStatisticsView(IControlService client, frmCMMPanel mainPanel) : this()
        {
            this.client = client;
            this.mainPanel = mainPanel;
        }



        /// <summary>
        /// Calls the service twice, then converts each measurement statistic into a
        /// MeasurementStatisticsEx that also receives the list of machine-state statistics.
        /// </summary>
        private void GetAndProcessStatistic()
        {
            MeasuremenetStatistics[] cmmStatistics;
            List<MeasurementStatisticsCollectorMachineStateValue> machineStates;
            try
            {
                cmmStatistics = client.GetStatistics();
                machineStates = client.GetMachineStateStatistics().ToList();
                Statistics = cmmStatistics.Select(item => MeasurementStatisticsEx.FromMeasurementStatistics(item, machineStates)).ToList();
            }
            catch (Exception ex)
            {
                // Communication with CMM Process failed...
                MessageBox.Show(KResManager.GetResString("MsgBoxConnectionErrorText"),
                    KResManager.GetResString("MsgBoxConnectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any failure in fetching or converting leads to the message box, this log entry
                // and closing the form; the return skips summing and drawing.
                Log.Error("Error while loading data from CMM process.", ex);
                Close();
                return;
            }

            // Sorting happens before drawing because UpdateView keeps the list order, and the
            // machine-state filter keeps the order of its input.
            UpdateSumStats(Statistics);
            SortStatistics();
            UpdateView(Statistics);
        }

        /// <summary>
        /// Rebuilds every row from scratch on each call; a null list, as before the first load,
        /// leaves the view untouched.
        /// </summary>
        private void UpdateView(List<MeasurementStatisticsEx> stats)
        {
            if (stats == null)
            {
                return;
            }
            // BeginUpdate and EndUpdate hold back redrawing while rows are cleared and added.
            lvStatisticResults.BeginUpdate();
            lvStatisticResults.Items.Clear();

            // The starting values are extremes, so the first shown row replaces both; in the end
            // they hold the earliest start and latest stop among the rows shown.
            var startTime = DateTime.MaxValue;
            var stopTime = DateTime.MinValue;

            // Only the machine-state filter is applied here; the name filter is checked row by row
            // below.
            var filtered = FilterByMachineState(stats, filterMachineState);

            string dateFormat = "yyyy-MM-dd HH:mm:ss";
            // The backslashes escape the colons, which custom TimeSpan format strings require.
            string timeFormat = "hh\\:mm\\:ss";

            // The sum row is always built from the whole Statistics list, whatever filters are
            // set; its machine-state time cell is left blank.
            UpdateSumStats(Statistics);
            var sumItem = new ListViewItem(SumStats.DisplayName);
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.NumberOfResults)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.NumberOfAcceptedResults)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.AcceptedPercentage)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.EventsPerSecond)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.AcceptedEventsPerSecond)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, string.Format("{0:0.###}", SumStats.ActivityTime)));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, ""));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, SumStats.AmplitudeTrigger.ToString()));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, SumStats.IntervalTrigger.ToString()));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, SumStats.SpeedTrigger.ToString()));
            sumItem.SubItems.Add(new ListViewItem.ListViewSubItem(sumItem, SumStats.MoDTrigger.ToString()));
            sumItem.BackColor = backColors[lvStatisticResults.Items.Count % 2];
            lvStatisticResults.Items.Add(sumItem);

            // True when either the name text or the machine-state filter is non-empty.
            if (!(string.IsNullOrEmpty(txtFilterName.Text) && string.IsNullOrEmpty(filterMachineState)))
            {
                // Gets the list filtered by machine state and applies the name filter itself, so
                // this row sums the same entries the name check below lets through.
                UpdateFilteredStats(filtered);
                var filteredItem = new ListViewItem(FilteredSum.DisplayName);
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.NumberOfResults)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.NumberOfAcceptedResults)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.AcceptedPercentage)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.EventsPerSecond)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.AcceptedEventsPerSecond)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, string.Format("{0:0.###}", FilteredSum.ActivityTime)));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, ""));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, FilteredSum.AmplitudeTrigger.ToString()));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, FilteredSum.IntervalTrigger.ToString()));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, FilteredSum.SpeedTrigger.ToString()));
                filteredItem.SubItems.Add(new ListViewItem.ListViewSubItem(filteredItem, FilteredSum.MoDTrigger.ToString()));
                filteredItem.BackColor = backColors[lvStatisticResults.Items.Count % 2];
                lvStatisticResults.Items.Add(filteredItem);
            }

            foreach (var item in filtered)
            {
                // string.Contains compares ordinally, so the name filter is a case-sensitive
                // substring match on DisplayName.
                if (string.IsNullOrEmpty(txtFilterName.Text) || item.DisplayName.Contains(txtFilterName.Text))
                {
                    var lvi = new ListViewItem(item.DisplayName);
                    // ActiveMachineState is read as milliseconds; TimeSpan.FromMilliseconds throws
                    // when a value exceeds the TimeSpan range, so such rows are logged and
                    // skipped.
                    var ms = (double)item.ActiveMachineState;

                    if (ms >= TimeSpan.MaxValue.TotalMilliseconds)
                    {
                        Log.ErrorFormat("Value for machine state duration is too large. Skipping entry.");
                        // A skipped row does not change the start or stop times or machineStates,
                        // but UpdateFilteredStats has already counted it in the filtered sum.
                        continue;
                    }

                    var machinestatetime = TimeSpanExtension.FormatTimeSpan(TimeSpan.FromMilliseconds(item.ActiveMachineState));

                    // Keeps the earlier start and the later stop; for example starts 08:00 and
                    // 07:30 leave 07:30.
                    startTime = startTime < item.Started ? startTime : item.Started;
                    stopTime = stopTime > item.Stopped ? stopTime : item.Stopped;

                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.NumberOfResults)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.NumberOfAcceptedResults)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.AcceptedPercentage)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.EventsPerSecond)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.AcceptedEventsPerSecond)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, string.Format("{0:0.###}", item.ActivityTime)));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, machinestatetime));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, item.AmplitudeTrigger.ToString()));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, item.IntervalTrigger.ToString()));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, item.SpeedTrigger.ToString()));
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, item.MoDTrigger.ToString()));
                    // The colour uses the row count before the row is added; with both sum rows
                    // shown, the first data row is at index 2 and is White.
                    lvi.BackColor = backColors[lvStatisticResults.Items.Count % 2];
                    lvStatisticResults.Items.Add(lvi);

                    // New, non-empty machine states of visible rows are appended, which keeps the
                    // index of every existing entry unchanged.
                    if (!machineStates.Contains(item.MachineState) &&
                        !string.IsNullOrEmpty(item.MachineState))
                    {
                        machineStates.Add(item.MachineState);
                    }
                }
            }

            // The index rather than the text is restored; because machineStates only appends, the
            // same index still points to the same entry after the refill.
            var value = cbMachineStateFilter.SelectedIndex;
            cbMachineStateFilter.Items.Clear();
            cbMachineStateFilter.Items.AddRange(machineStates.ToArray());
            machineStateFilterIgnoreEvent = true;
            cbMachineStateFilter.SelectedIndex = value;
            machineStateFilterIgnoreEvent = false;

            lvStatisticResults.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lvStatisticResults.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

            // let the last column be right at the border of the list view            
            lvStatisticResults.Columns[lvStatisticResults.Columns.Count - 1].Width = -2;

            lvStatisticResults.EndUpdate();

            // A failed query is ignored and leaves the flag false, which empties the start and
            // stop label.
            var machineStorageWasEnabled = false;
            try
            {
                machineStorageWasEnabled = client.GetStatisticsCollection();
            }
            catch (Exception)
            {
            }

            // stopTime stays at MinValue when no row was shown, so this hides the label when the
            // list is empty; for example a start at 08:00:00 and a stop at 09:30:15 give a
            // duration of 01:30:15.
            if (startTime != DateTime.MinValue && stopTime != DateTime.MinValue && machineStorageWasEnabled)
            {
                var duration = (stopTime - startTime).ToString(timeFormat);
                lbStartStop.Text = KResManager.GetResFormatString("frmStatisticsView.lbStartStopText.Text",
                    startTime.ToLocalTime().ToString(dateFormat, CultureInfo.CurrentUICulture), stopTime.ToLocalTime().ToString(dateFormat, CultureInfo.CurrentUICulture), duration);
            }
            else
            {
                lbStartStop.Text = string.Empty;
            }

            if (DesignMode)
            {
                lbStartStop.Text = "Here will be the text showing when the data collection started and when the last value arrived.";
            }

        }

        /// <summary>
        /// Matches the machine state by substring in Name, not DisplayName; choosing the Primary
        /// text instead keeps entries whose Name contains none of the strings in machineStates.
        /// </summary>
        private
            List<MeasurementStatisticsEx> FilterByMachineState(IEnumerable<MeasurementStatisticsEx> statsEx, string machineState)
        {
            if (machineState == KResManager.GetResString("_CMM.MachineState.Primary.Text"))
            {
                IEnumerable<MeasurementStatisticsEx> result = statsEx;
                foreach (var mState in machineStates)
                {
                    result = result.Where(item => !item.Name.Contains(mState));
                }

                return result.ToList();
            }

            // An empty machineState keeps all entries, since every string contains the empty
            // string.
            return statsEx.Where(item =>
                item.Name.Contains(machineState))
                .ToList();
        }

        /// <summary>
        /// Adds up all entries, then turns ActivityTime and AcceptedPercentage into averages; for
        /// example percentages 80 and 60 sum to 140 and become 70. An empty list leaves every field
        /// at its default.
        /// </summary>
        private void UpdateSumStats(List<MeasurementStatisticsEx> stats)
        {
            SumStats = new MeasurementStatisticsEx();
            SumStats.Name = "Internal_Sum";
            SumStats.DisplayName = "Sum of all Entries";

            var controlCounter = 0;
            foreach (var stat in stats)
            {
                controlCounter++;
                SumMeasurementStatistics(SumStats, stat);
            }
            if (controlCounter != 0)
            {
                SumStats.ActivityTime /= controlCounter;
                SumStats.AcceptedPercentage /= controlCounter;
            }
        }

        /// <summary>
        /// Same summing and averaging as UpdateSumStats, but with a name filter set, only entries
        /// whose DisplayName contains it are counted and used as divisor.
        /// </summary>
        private void UpdateFilteredStats(List<MeasurementStatisticsEx> stats)
        {
            FilteredSum = new MeasurementStatisticsEx();
            FilteredSum.Name = "Internal_Sum_Filtered";
            FilteredSum.DisplayName = "Sum of Visible Entries";

            var controlCounter = 0;
            if (!string.IsNullOrEmpty(txtFilterName.Text))
            {
                foreach (var stat in stats)
                {
                    if (stat.DisplayName.Contains(txtFilterName.Text))
                    {
                        controlCounter++;
                        SumMeasurementStatistics(FilteredSum, stat);
                    }
                }
            }
            else
            {
                foreach (var stat in stats)
                {
                    controlCounter++;
                    SumMeasurementStatistics(FilteredSum, stat);
                }
            }

            if (controlCounter != 0)
            {
                FilteredSum.ActivityTime /= controlCounter;
                FilteredSum.AcceptedPercentage /= controlCounter;
            }
        }

        /// <summary>
        /// Adds each field of item into target; AcceptedPercentage and ActivityTime are only summed
        /// here, and the callers divide them by the entry count.
        /// </summary>
        private void SumMeasurementStatistics(MeasurementStatisticsEx target, MeasurementStatisticsEx item)
        {
            target.NumberOfResults += item.NumberOfResults;
            target.NumberOfAcceptedResults += item.NumberOfAcceptedResults;
            target.AcceptedPercentage += item.AcceptedPercentage;
            target.EventsPerSecond += item.EventsPerSecond;
            target.AcceptedEventsPerSecond += item.AcceptedEventsPerSecond;
            target.ActivityTime += item.ActivityTime;
            target.AmplitudeTrigger += item.AmplitudeTrigger;
            target.IntervalTrigger += item.IntervalTrigger;
            target.MoDTrigger += item.MoDTrigger;
            target.SpeedTrigger += item.SpeedTrigger;
        }

        /// <summary>
        /// Sorts Statistics in place with the current field and direction; UpdateView then shows
        /// rows in this order.
        /// </summary>
        private void SortStatistics()
        {
            Statistics.Sort(
                new MeasurementStatisticsExComparer
                {
                    SortByType = sortType,
                    SortOrder = sortOrder
                }
                );
        }

        /// <summary>
        /// Clicking the current sort column flips the direction; clicking another column sorts by
        /// it ascending. For example Results, Results, Name gives ascending, descending, then Name
        /// ascending.
        /// </summary>
        private void lvStatisticResults_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            var sortTag = (SortByType)((ListView)sender).Columns[e.Column].Tag;

            if (sortTag == sortType)
            {
                if (sortOrder == SortOrder.Ascending)
                {
                    sortOrder = SortOrder.Descending;
                }
                else
                {
                    sortOrder = SortOrder.Ascending;
                }
            }
            else
            {
                sortType = sortTag;
                sortOrder = SortOrder.Ascending;
            }
            SortStatistics();

            UpdateView(Statistics);
        }


        private void cbMachineStateFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the event raised when UpdateView restores the selection, which would otherwise
            // call UpdateView again.
            if (machineStateFilterIgnoreEvent)
            {
                return;
            }

            var cbMachineState = cbMachineStateFilter;
            if (cbMachineState == null)
            {
                filterMachineState = string.Empty;
                UpdateView(Statistics);
                return;
            }

            // The All entry is recognised by comparing upper-cased text with the resource text and
            // means no filter; any other entry, Primary included, becomes the filter text.
            if (cbMachineState.SelectedItem.ToString().ToUpperInvariant() == KResManager.GetResString("_CMM.MachineState.All.Text").ToUpperInvariant())
            {
                filterMachineState = string.Empty;
            }
            else
            {
                filterMachineState = cbMachineState.SelectedItem.ToString();
            }

            UpdateView(Statistics);
        }

        /// <summary>
        /// Each text change rebuilds the whole view from the stored data without calling the
        /// service.
        /// </summary>
        private void txtFilterName_TextChanged(object sender, EventArgs e)
        {
            UpdateView(Statistics);
        }

        /// <summary>
        /// Fetches fresh data from the service and redraws with the current sort and filters.
        /// </summary>
        private void btUpdate_Click(object sender, EventArgs e)
        {
            GetAndProcessStatistic();
        }

        /// <summary>
        /// The first data fetch happens here, once the form is loading.
        /// </summary>
        private void frmStatisticsView_Load(object sender, EventArgs e)
        {
            GetAndProcessStatistic();
        }
    }
}
