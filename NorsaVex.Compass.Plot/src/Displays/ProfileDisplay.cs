/*
 * Draws a polar profile plot of per-pole gap values: each sensor's values become a ring of arcs
 * around the origin, with pole dots, a cursor line to the selected pole, alarm-limit rings, an
 * optional snapshot ring, sensor direction markers and, for a single overlay, a stator outline.
 * Refresh rebuilds everything: it scales the shared axis, then walks the overlays by display
 * number to fill xyPoints as consecutive X/Y list pairs. PrepareCurveSettings then adds one curve
 * setting per pair, in the same order, before both go to the chart driver. UpdateCursor and the
 * ShowStator setter change the selected pole or stator mode and redraw through Refresh. Radii are
 * gaps measured inward from the stator radius, rescaled by MagnitudeAdjusted.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.Extensions;
using ChartFX.WinForms;
using log4net;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.DataModel;
using System.Collections.Generic;
using System.Globalization;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Keeps per-Refresh plot state in fields: Init resets most collections, the Create/Get helpers
    /// fill them, and Refresh reads them in a fixed order.
    /// </summary>
    public class ProfileDisplay : Display
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProfileDisplay));

        /// <summary>
        /// Each GetStatorProfile call appends one list of unscaled stator radii, one per sensor.
        /// Refresh reads only the first list to place the sensor markers.
        /// </summary>
        private ArrayList sensorMarkerList = new ArrayList();

        /// <summary>
        /// Set true in the constructor, so IsDisplayConditionSatisfied rejects negative gaps and
        /// they show as breaks in the line.
        /// </summary>
        internal bool isSuppressNegativeValues;
        /// <summary>
        /// Copied from the last displayable overlay in AxisScaling; when true, UpdateAxixSize
        /// leaves the axis size alone.
        /// </summary>
        protected bool IsManualScaling;
        /// <summary>
        /// Largest limit or snapshot value from the current Refresh; UpdateAxixSize folds it in so
        /// limit rings and the snapshot fit on the axis.
        /// </summary>
        protected float MaxLimitOrSnapshotValue;

        /// <summary>
        /// Chart data for one Refresh as consecutive X list, Y list pairs; its order must match the
        /// curve order built in PrepareCurveSettings.
        /// </summary>
        private ArrayList xyPoints;
        private XYPlotModes plotMode;
        private bool showStator;
        private bool SnapShotEnabled;
        /// <summary>
        /// Number of sensor direction markers drawn. Refresh resets it to 0, and
        /// PrepareCurveSettings adds one marker curve per sensor.
        /// </summary>
        private int sensorCount;
        /// <summary>
        /// Scalar limit paths (danger high, alert high, alert low, danger low, reference) built in
        /// Refresh; each non-empty one gets a curve in PrepareCurveSettings.
        /// </summary>
        private IList dh;
        private IList ah;
        private IList dl;
        private IList al;
        private IList reflim;
        /// <summary>
        /// The same five levels for per-pole profile limits; each holds one X list and one Y list
        /// when computed.
        /// </summary>
        private IList dhArray;
        private IList ahArray;
        private IList dlArray;
        private IList alArray;
        private IList reflimArray;

        /// <summary>
        /// Curve index of the pole dots, handed to the Profile driver; it stays int.MaxValue until
        /// a pole curve has been created.
        /// </summary>
        private int poleSerie = int.MaxValue;
        /// <summary>
        /// One entry per overlay display index: the number of sensor profiles for that overlay, or
        /// 0 if it was skipped. PrepareCurveSettings indexes it by display number.
        /// </summary>
        private ArrayList profileCountList;

        /// <summary>
        /// Closed ring for the reference snapshot, filled only when snapshots are enabled.
        /// </summary>
        private ArrayList snapshotX;
        private ArrayList snapshotY;

        /// <summary>
        /// One X list and one Y list per drawn sensor profile, each already closed.
        /// </summary>
        private ArrayList profileX;
        private ArrayList profileY;

        private ArrayList statorX;
        private ArrayList statorY;

        /// <summary>
        /// Per-pole points of the first visible sensor, with null markers for invalid poles, so
        /// position i is pole i+1. UpdateCursor(bool) uses its count as the pole count.
        /// </summary>
        protected ArrayList poleX;
        protected ArrayList poleY;

        /// <summary>
        /// Two-point line from the origin to the selected pole. Init does not clear it; only
        /// CreateCursorPoints does.
        /// </summary>
        protected ArrayList cursorX = new ArrayList();
        protected ArrayList cursorY = new ArrayList();
        /// <summary>
        /// Angle in degrees of every pole, rewritten by each GetProfile call and read by
        /// UpdateCursor(double[]) to find the nearest pole.
        /// </summary>
        protected ArrayList poleAngles = new ArrayList();
        protected List<SensorAngles> sensorAnglesList;

        /// <summary>
        /// For each visible sensor that holds the minimum, a one-point list marks it; the yellow
        /// lists do the same for the maximum.
        /// </summary>
        protected ArrayList redPointX;
        protected ArrayList redPointY;
        protected ArrayList yellowPointX;
        protected ArrayList yellowPointY;

        /// <summary>
        /// Copied from the overlay in Refresh; GetAngularPosition and GetSpecialStyle use it to
        /// number poles clockwise or counterclockwise from the top.
        /// </summary>
        protected bool poleNumberClockwise;

        /// <summary>Currently selected pole's index # in a 1 based indexing.</summary>
        protected int selectedPoleNo = 1;

        /// <summary>Index of sensors in a group of sensor settings.</summary>
        protected int selectedSensorNo = 1;

        /// <summary>Sensor axis value is multiplied by this factor unless it is overwritten by a custom scale.</summary>
        protected int ScalingFactor = 1;

        /// <summary>
        /// Casts driver to Profile, so the chart driver must be one, and loads its background image
        /// before the setups are initialised. With ScalingFactor 3, automatic scaling makes the
        /// axis at least three times the largest value: a maximum gap of 12 gives 36, rounded to
        /// 40.
        /// </summary>
        public ProfileDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, List<SensorAngles> angles, int selectedPole) : base(chart, source, xAxis)
        {
            commonAxis = new ArrayList();
            definedAxis = new SortedList();
            sensorAnglesList = angles;

            var dr = (Profile)driver;
            dr.LoadBackgroundImage();

            // Refresh clears and refills the curves of this setup on every call.
            MainSetup = new XYChartSetup(DisplayDriverType.Orbit);
            driver.Init();
            driver.AuxDriver.Init();
            isSuppressNegativeValues = true;
            selectedPoleNo = selectedPole;
            ScalingFactor = 3;
        }

        public XYPlotModes PlotMode
        {
            set 
            { 
                plotMode = value;
            }
        }

        /// <summary>
        /// Redraws only when the value actually changes. In Refresh it chooses between the measured
        /// stator outline and a plain circle, and decides whether sensor profiles are shifted.
        /// </summary>
        public bool ShowStator
        {
            get { return showStator; }
            set
            {
                if (showStator != value)
                {
                    showStator = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Setting does not redraw or check the range. The next Refresh indexes every sensor's
        /// values with it, and Validate skips overlays with fewer poles.
        /// </summary>
        public int SelectedPole
        {
            get
            {
                return selectedPoleNo;
            }
            set
            {
                selectedPoleNo = value;
            }
        }

        /// <summary>
        /// Rebuilds all plot data from scratch. Init clears state, overlays fill the profile lists,
        /// and xyPoints is then assembled in exactly the order in which PrepareCurveSettings emits
        /// curves.
        /// </summary>
        public override void Refresh()
        {
            Init();
            // Fallback radius for sensor markers and limit rings when no overlay is displayable;
            // otherwise it is replaced by the axis maximum.
            double statorRadius = 15;
            SnapShotEnabled = false;

            try
            {
                // Computed before AxisScaling because UpdateAxixSize, called from there, reads it.
                MaxLimitOrSnapshotValue = GetLimitOrSnapshotExtrema((n1, n2) => Math.Max(n1, n2));
                // Despite its name this holds the shared radial axis; its Size.Max becomes the
                // stator radius.
                IYaxis tempXaxis = AxisScaling();

                for (int index = 0; index < overlays.Count; index++)
                {
                    // Overlays are visited by display number, not insertion order, so indexes here
                    // line up with profileCountList.
                    IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);

                    if (enumerator != null && ((ISegPlot)enumerator.Value).Displayable)
                    {
                        // Reassigned for each displayable overlay, so the last one decides whether
                        // the snapshot pair is added.
                        SnapShotEnabled = ((IScalarPlot)enumerator.Value).ShowSnapShot && (((IScalarPlot)enumerator.Value).RefPlot != null);
                        var segPlot = (ISegPlot)enumerator.Value;

                        if (!Validate(segPlot))
                        {
                            // A zero keeps profileCountList aligned with display indexes when an
                            // overlay lacks the selected pole.
                            profileCountList.Add(0);
                            continue;
                        }
                        
                        poleNumberClockwise = segPlot.IsPoleNumberClockwise;

                        var singleSeg = segPlot.SingleSeg;
                        statorRadius = tempXaxis.Size.Max;
                        // One value per sensor: that sensor's gap at the selected pole. Validate
                        // has already ensured the index exists.
                        var statorProfile = singleSeg.SegData.Values.Select(x => x[selectedPoleNo - 1]).ToArray();

                        // A stator outline is drawn only when exactly one overlay exists;
                        // PrepareCurveSettings applies the same test.
                        if (overlays.Count == 1) //Stator
                        {
                            DrawStator(statorProfile, tempXaxis, statorRadius, out statorX, out statorY);

                            // GetStatorProfile returns empty lists when the sensor angle count
                            // differs from the sensor count. Then no stator pair is added and no
                            // stator curve is created.
                            if (statorX.Count > 0)
                            {
                                xyPoints.Add(statorX);
                                xyPoints.Add(statorY);
                            }
                        }

                        // Adds this overlay's sensor count to profileCountList and fills the
                        // profile, pole, cursor and highlight lists.
                        CreateAllProfiles(enumerator.Key as ITreeElement, segPlot, statorProfile, statorRadius);

                        if (SnapShotEnabled)
                        {
                            // The snapshot ring uses the same stator radius as the live profiles,
                            // so the two line up.
                            CreateSnapShotPoints(enumerator.Value as IScalarPlot, statorRadius);
                        }
                    }
                    else
                    {
                        // Also covers display numbers with no overlay, so every index gets exactly
                        // one entry.
                        profileCountList.Add(0);
                    }
                }

                // Highlight Points
                // Red Overlay(if there is more then 1)
                for (int i = 0; i < redPointX.Count; i++)
                {
                    // One pair per visible sensor that holds the minimum; PrepareCurveSettings
                    // adds one danger-coloured scatter curve for each.
                    ArrayList x, y;
                    GetHighlightPointsDanger(i, out x, out y);
                    xyPoints.Add(x);
                    xyPoints.Add(y);
                }
                // Yellow Overlay(if there is more then 1)
                for (int i = 0; i < yellowPointX.Count; i++)
                {
                    ArrayList x, y;
                    GetHighlightPointsAlert(i, out x, out y);
                    xyPoints.Add(x);
                    xyPoints.Add(y);
                }

                // all poles of all sensors
                if (poleX.Count > 0 && poleY.Count > 0)
                {
                    // Pole dots go in as a single pair, matching the single pole curve.
                    xyPoints.Add(poleX);
                    xyPoints.Add(poleY);
                }

                var profilecounter = 0;
                if (profileX.Count > 0 && profileY.Count > 0)
                {
                    // Pairs profileX[i] with profileY[i]; both lists grow together in
                    // CreateAllProfiles.
                    foreach (var t in profileY)
                    {
                        _ = (ArrayList)t;
                        xyPoints.Add((ArrayList)profileX[profilecounter]);
                        xyPoints.Add((ArrayList)profileY[profilecounter]);
                        profilecounter++;
                    }
                }

                if (SnapShotEnabled)
                {
                    xyPoints.Add(snapshotX);
                    xyPoints.Add(snapshotY);
                }

                // Sensor Directions Markers
                sensorCount = 0; // To remove the markers
                // Markers use the angles of the first entry in sensorAnglesList. sensorCount must
                // equal the number of markers, because PrepareCurveSettings creates one curve per
                // sensor.
                if (tempXaxis.Size.Max > 0 && sensorAnglesList.Count > 0)
                {
                    var sensorAngles = sensorAnglesList[0].TryGetSensorAngles();
                    sensorCount = sensorAngles.Length;
                    int index = 0;
                    foreach (var angle in sensorAngles)
                    {
                        // After GetStatorProfile has run, the marker sits at that sensor's stator
                        // radius; otherwise every marker uses the common stator radius.
                        var markerRadius = sensorMarkerList.Count > 0 ? (double)(((ArrayList)sensorMarkerList[0])[index]) : statorRadius;
                        foreach (IList line in GetMarker(markerRadius, angle))
                        {
                            xyPoints.Add(line); // basic marker
                        }
                        index++;
                    }
                }

                
                // pole specific show, do not stand on seg index.
                xyPoints.Add(cursorX);
                // The cursor pair is always added, even as a zero-length line, because its curve
                // is always created.
                xyPoints.Add(cursorY);

                // first of individual scalar curves, e.g., dhArray, is to separate the divided parts.
                GetScalarAlarmLimits(statorRadius, out dh, out ah, out al, out dl, out reflim);
                // Each limit list contributes its elements directly; an empty list adds nothing,
                // and PrepareCurveSettings then skips its curve.
                foreach (IList limit in dh)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in ah)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in al)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in dl)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in reflim)
                {
                    xyPoints.Add(limit);
                }

                // first of profile limits, e.g., dhArray, is to separate the divided parts.
                GetProfileAlarmLimits(statorRadius, out dhArray, out ahArray, out alArray, out dlArray, out reflimArray);
                // Profile limits follow the scalar limits in the same level order (danger high,
                // alert high, alert low, danger low, reference), matching PrepareCurveSettings.
                foreach (IList limit in dhArray)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in ahArray)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in alArray)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in dlArray)
                {
                    xyPoints.Add(limit);
                }
                foreach (IList limit in reflimArray)
                {
                    xyPoints.Add(limit);
                }

                // Curve settings are built only now, after every point list exists, since their
                // counts decide which curves are created.
                PrepareCurveSettings();

                // Each curve consumes one X and one Y list; on a mismatch nothing is handed to the
                // driver by this call.
                if (MainSetup.Curves.Count * 2 != xyPoints.Count)
                {
                    log.WarnFormat(string.Format("Count of driver setup {0} is not compatible to plot data amount {1}.",
                        MainSetup.Curves.Count, xyPoints.Count));
                    return;
                }

                // Adds a symmetric horizontal axis so the polar plot is centred on the origin.
                SetupAxes(tempXaxis);

                ((Profile)driver).PoleCurveSerie = poleSerie;
                ((Profile)driver).PoleCount = poleX.Count;

                // Call Driver
                driver.Setup = MainSetup;
                driver.LoadSetup();
                driver.PlotdataArray = xyPoints;
                driver.ReformatXaxis();
            }
            catch (Exception e)
            {
                // An error anywhere in the rebuild surfaces as a message box with the exception
                // text instead of propagating.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>A scalar of poles must contain at least <see cref="selectedPoleNo">Selected</see> pole number (1 to number of poles).</summary>
        private bool Validate(ISegPlot segPlot)
        {
            // A null seg, null data or null value array means the overlay cannot be plotted.
            var singleSeg = segPlot.SingleSeg;
            if (singleSeg?.SegData?.Values == null) { return false; }
            // Every sensor needs more than selectedPoleNo-1 values; for pole 12 each sensor array
            // must hold at least 12.
            return singleSeg.SegData.Values.All(value => value.Length > (selectedPoleNo - 1));
        }

        /// <summary>
        /// Derives the radial axis from the displayable overlays. The automatic maximum is the
        /// largest displayable value across all overlays, while the axis object, manual flag and
        /// manual range come from the last displayable overlay. After the base class registers the
        /// axis, UpdateAxixSize may grow it, and the first common axis is returned.
        /// </summary>
        private IYaxis AxisScaling()
        {
            IYaxis tempXaxis = new YaxisProfile();
            var allValue = new List<float>();
            float maxValue = 0;

            tempXaxis.ManualOverride = true;
            double sizeMin = 0;
            double sizeMax = 10;

            for (int index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null && ((ISegPlot)enumerator.Value).Displayable)
                {
                    // DefaultIfEmpty keeps Max from throwing when no value passes
                    // IsDisplayConditionSatisfied; the current maximum comes back and changes
                    // nothing.
                    var value = ((ISegPlot)enumerator.Value).SingleSeg.SegData.Values
                        .SelectMany(x => x)
                        .Where(x => IsDisplayConditionSatisfied(x))
                        .DefaultIfEmpty(maxValue)
                        .Max();

                    if (value > maxValue)
                        maxValue = value;

                    // Unlike the maximum above, this collects every value, including negative and
                    // invalid ones, for UpdateAxixSize.
                    allValue.AddRange(((ISegPlot)enumerator.Value).SingleSeg.SegData.Values.SelectMany(x => x));
                    IsManualScaling = ((ISegPlot)enumerator.Value).ManualOverride;
                    tempXaxis = ((ISegPlot)enumerator.Value).Axis;
                    sizeMin = ((ISegPlot)enumerator.Value).ScaleMin;
                    sizeMax = ((ISegPlot)enumerator.Value).ScaleMax;
                }
            }
            // Manual scaling uses the overlay's configured range; automatic scaling runs from 0 to
            // the largest displayable value, e.g. 0 to 12 for gaps up to 12.
            tempXaxis.Size = IsManualScaling ?
                new ScaleSize(sizeMin, sizeMax) :
                new ScaleSize() { Min = 0, Max = maxValue };

            DefineOverlayChartYaxis(tempXaxis);

            UpdateAxixSize(allValue.ToArray());

            return (IYaxis)commonAxis[0];
        }

        /// <summary>
        /// Falls back to a new, unconfigured axis when none has been defined yet.
        /// </summary>
        public IYaxis CommonAxis
        {
            get
            {
                if (commonAxis.Count > 0)
                {
                    return (IYaxis)commonAxis[0];
                }
                return new YaxisProfile();
            }
        }

        /// <summary>
        /// Builds the cursor readout: one formatted line per channel of each visible overlay, keyed
        /// by a running 1-based index across overlays and coloured like its curve. noData is true
        /// when the last Refresh drew no pole points.
        /// </summary>
        public SortedList GetOverlayValues(out bool noData)
        {
            SortedList overlayValues = new SortedList();
            CursorString Cursorvaluestring;
            int valueIndex = 1;

            noData = poleX.Count == 0;

            for (int index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null)
                {
                    var segPlot = (ISegPlot)enumerator.Value;
                    var treeElement = enumerator.Key as NorsaVex.Compass.DataModel.ITreeElement;
                    if (IsPlotVisible(treeElement))
                    {
                        for (int k = 0; k < segPlot.SingleSeg.Channels.Count; k++)
                        {
                            var curveColor = GetCurveColor(k);
                            var channel = segPlot.SingleSeg.Channels.Count > k ?
                                segPlot.SingleSeg.Channels[k] :
                                string.Empty;

                            // Overlays without the selected pole still get a line, with value and
                            // unit shown as dashes, so readout keys stay in channel order.
                            if (Validate(segPlot))
                            {
                                var data = segPlot.SingleSeg.SegData.Values[k];

                                // A negative value at the selected pole is shown as a dash instead
                                // of a number.
                                Cursorvaluestring.text = data[selectedPoleNo - 1] >= 0 ?
                                    Formatter.FormatAirGap(channel, data[selectedPoleNo - 1], segPlot.Axis.UnitText, treeElement.PlotKey.ToString(), k) :
                                    Formatter.FormatAirGap(channel, "-", segPlot.Axis.UnitText, treeElement.PlotKey.ToString(), k);

                                Cursorvaluestring.col = curveColor;

                                overlayValues.Add(valueIndex, Cursorvaluestring);
                            }
                            else
                            {
                                Cursorvaluestring.text = Formatter.FormatAirGap(channel, "-", "-", treeElement.PlotKey.ToString(), k);

                                Cursorvaluestring.col = curveColor;
                                overlayValues.Add(valueIndex, Cursorvaluestring);
                            }

                            valueIndex++;
                        }
                    }
                }
            }

            return overlayValues;
        }

        /// <summary>
        /// Selects the pole whose angle is nearest the clicked point, then redraws. Distances wrap
        /// around, so a click at 350° is 20° from a pole at 10°. On a tie the lower pole number is
        /// kept; with no pole angles the selection stays.
        /// </summary>
        public void UpdateCursor(double[] xyPosition)
        {
            // Atan2(y, x) measures from the positive x axis in the same degrees as
            // GetAngularPosition; (0, 5) gives 90, and negative results are moved into 0–360.
            var phase = Math.Atan2(xyPosition[1], xyPosition[0]) * 180d / Math.PI;
            if (phase < 0)
                phase = 360 + phase;

            var angularDistance = 360d;
            for (var j = 0; j < poleAngles.Count; j++)
            {
                // Found pole has the lowest angular distance 
                var poleAngle = (double)poleAngles[j];
                // Taking the shorter way round keeps the distance within 0–180.
                var tempAngularDistance = Math.Abs(poleAngle - phase) < 180 ?
                    Math.Abs(poleAngle - phase) : 360 - Math.Abs(poleAngle - phase);
                if (angularDistance > tempAngularDistance)
                {
                    angularDistance = tempAngularDistance;
                    selectedPoleNo = j + 1;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Steps the selection one pole back or forward, wrapping: with 12 poles, previous from 1
        /// gives 12 and next from 12 gives 1. With no poles drawn, previous from 1 stays at 1.
        /// </summary>
        public void UpdateCursor(bool previous)
        {
            // Poles are counted from poleX, so the wrap follows the number of poles drawn in the
            // last Refresh.
            if (previous)
                selectedPoleNo = ((selectedPoleNo - 1) == 0) ? Math.Max(poleX.Count, 1) : (selectedPoleNo - 1);
            else
                selectedPoleNo = ((selectedPoleNo + 1) == (poleX.Count + 1)) ? 1 : (selectedPoleNo + 1);

            Refresh();
        }

        /// <summary>Create aux plot that plots values (pressure) for the pole<br/>
        /// referenced by the cursor index (loaded in Refresh)</summary>
        public override void UpdateAuxplot(double index)
        {
            // A fresh aux setup replaces the previous one on every call.
            AuxSetup = new XYChartSetup(DisplayDriverType.EGT);
            var trendTitle = TextRepository.Instance.GetText("Plot.Hydro.Trend.Text");
            var poleTitle = TextRepository.Instance.GetText("Plot.Hydro.PoleNo.Text");

            driver.AuxDriver.SetTitleSettings(1, new TitleSettings(
                new Font("Tahoma", 8f),
                Color.FromKnownColor(KnownColor.Black),
                DockArea.Top,
                StringAlignment.Near,
                StringAlignment.Near
            ));

            // The title names the selected pole; with no pole points the number is left blank.
            string poleString = poleX.Count == 0 ? string.Empty : selectedPoleNo.ToString();
            driver.AuxDriver.SetPlotTitle(1, $"{trendTitle} {poleTitle} {poleString}");
        }

        /// <summary>Axis size is set to be twice as big as its maximum value in the current point set.</summary>
        public virtual void UpdateAxixSize(float[] profile)
        {
            // Nothing is resized under manual scaling or before a common axis exists.
            if (IsManualScaling || commonAxis.Count < 1 || !(commonAxis[0] is IYaxis)) { return; }

            IYaxis axis = (IYaxis)commonAxis[0];
            if (profile.Any())
            {
                // The limit/snapshot maximum is folded in so those rings stay on the axis. For a
                // profile maximum of 12 and ScalingFactor 3 the target is 36, which NextScaleStep
                // rounds up to 40.
                float temp = Math.Max(profile.Max(), MaxLimitOrSnapshotValue);
                double nextMax = NextScaleStep(ScalingFactor * temp);
                // The axis only grows here; a smaller step never shrinks a size already set by
                // AxisScaling or GetStatorProfile.
                if (axis.Size.Max < nextMax)
                {
                    axis.Size = new ScaleSize()
                    {
                        Min = 0,
                        Max = nextMax
                    };
                }
                log.Debug($"Size.Max: {axis.Size.Max}; <- {nextMax}");
            }
        }

        /// <summary>
        /// Linear search for the overlay whose axis DisplayNumber equals index. The returned
        /// enumerator stands on that entry, so callers read Key and Value directly; null comes back
        /// when no overlay has that number. Each call restarts the scan, so looping over every
        /// display number costs time quadratic in the overlay count.
        /// </summary>
        public override IDictionaryEnumerator GetOverLayFromDisplayIndex(int index)
        {
            IDictionaryEnumerator enumerator = (overlays.GetEnumerator());
            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                if (((IScalarPlot)enumerator.Value).Axis.DisplayNumber == index)
                {
                    return enumerator;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns curve startpoints, not the points to draw.
        /// </summary>
        protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
        {
            // The index range is not used: data must be a SingleAirGap, and its per-pole values
            // are returned. Any other type is logged and yields an empty list, which
            // CreateSnapShotPoints treats as no snapshot.
            var curvePoints = new ArrayList();
            try
            {
                var singleAirgap = (SingleAirGap)data;
                curvePoints.AddRange(singleAirgap.Poles);
                return curvePoints;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Loading snapshot error: {0}", e.Message);
                return curvePoints;
            }
        }

        /// <summary>
        /// Folds the valid values of the first limit set (high-high, high, low, low-low, reference)
        /// and the largest snapshot value of every displayable overlay through operation, starting
        /// from 0. With Math.Max, limits 8, 10, 2 and 1 plus a snapshot peak of 11 give 11; with
        /// nothing to fold the result stays 0.
        /// </summary>
        private float GetLimitOrSnapshotExtrema(Func<float, float, float> operation)
        {
            var temp = 0f;

            for (int index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null && ((ISegPlot)enumerator.Value).Displayable && (IScalarPlot)enumerator.Value != null)
                {
                    if (((IScalarPlot)enumerator.Value).ShowLimits && ((IScalarPlot)enumerator.Value).Limits != null && ((IScalarPlot)enumerator.Value).Limits.Count > 0)
                    {
                        if (!((IScalarPlot)enumerator.Value).Limits[0].HighHigh.Invalid)
                        {
                            temp = operation(temp, ((IScalarPlot)enumerator.Value).Limits[0].HighHigh.Value);
                        }
                        if (!((IScalarPlot)enumerator.Value).Limits[0].High.Invalid)
                        {
                            temp = operation(temp, ((IScalarPlot)enumerator.Value).Limits[0].High.Value);
                        }
                        if (!((IScalarPlot)enumerator.Value).Limits[0].Low.Invalid)
                        {
                            temp = operation(temp, ((IScalarPlot)enumerator.Value).Limits[0].Low.Value);
                        }
                        if (!((IScalarPlot)enumerator.Value).Limits[0].LowLow.Invalid)
                        {
                            temp = operation(temp, ((IScalarPlot)enumerator.Value).Limits[0].LowLow.Value);
                        }
                        if (!((IScalarPlot)enumerator.Value).Limits[0].RefValue.Invalid)
                        {
                            temp = operation(temp, ((IScalarPlot)enumerator.Value).Limits[0].RefValue.Value);
                        }
                    }

                    if (((IScalarPlot)enumerator.Value).ShowSnapShot && ((IScalarPlot)enumerator.Value).RefPlot != null)
                    {
                        if (((IScalarPlot)enumerator.Value).RefPlot.ReferenceData is SingleAirGap snapshot)
                        {
                            temp = operation(temp, snapshot.Poles.Max());
                        }
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Builds one circle per valid scalar limit level from the first limit set. A limit is a
        /// gap, so its radius is the stator radius minus the limit, then rescaled: radius 40 and
        /// high-high 12 give a circle at MagnitudeAdjusted(28). When several overlays qualify, a
        /// later overlay replaces the circles of earlier ones; levels without a valid value stay
        /// empty.
        /// </summary>
        protected virtual void GetScalarAlarmLimits(double statorRadius, out IList dh, out IList ah, out IList al, out IList dl, out IList reflim)
        {
            dh = new ArrayList();
            ah = new ArrayList();
            al = new ArrayList();
            dl = new ArrayList();
            reflim = new ArrayList();

            for (int index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null && ((ISegPlot)enumerator.Value).Displayable && (IScalarPlot)enumerator.Value != null && ((IScalarPlot)enumerator.Value).ShowLimits && ((IScalarPlot)enumerator.Value).Limits != null && ((IScalarPlot)enumerator.Value).Limits.Count > 0)
                {
                    if (!((IScalarPlot)enumerator.Value).Limits[0].HighHigh.Invalid)
                    {
                        dh = GetLimitCircle(MagnitudeAdjusted(statorRadius - ((IScalarPlot)enumerator.Value).Limits[0].HighHigh.Value));
                    }
                    if (!((IScalarPlot)enumerator.Value).Limits[0].High.Invalid)
                    {
                        ah = GetLimitCircle(MagnitudeAdjusted(statorRadius - ((IScalarPlot)enumerator.Value).Limits[0].High.Value));
                    }
                    if (!((IScalarPlot)enumerator.Value).Limits[0].Low.Invalid)
                    {
                        al = GetLimitCircle(MagnitudeAdjusted(statorRadius - ((IScalarPlot)enumerator.Value).Limits[0].Low.Value));
                    }
                    if (!((IScalarPlot)enumerator.Value).Limits[0].LowLow.Invalid)
                    {
                        dl = GetLimitCircle(MagnitudeAdjusted(statorRadius - ((IScalarPlot)enumerator.Value).Limits[0].LowLow.Value));
                    }
                    if (!((IScalarPlot)enumerator.Value).Limits[0].RefValue.Invalid)
                    {
                        reflim = GetLimitCircle(MagnitudeAdjusted(statorRadius - ((IScalarPlot)enumerator.Value).Limits[0].RefValue.Value));
                    }
                }
            }

        }

        /// <summary>
        /// Builds per-pole limit paths when an overlay shows profile limits and has more than one
        /// limit entry. LimitComputer turns the limits into point series over the current axis
        /// range, and GetLimitPoints turns each series into a closed gear-style X/Y pair. As with
        /// scalar limits, a later qualifying overlay replaces earlier results.
        /// </summary>
        protected virtual void GetProfileAlarmLimits(double statorRadius, out IList dh, out IList ah, out IList al, out IList dl, out IList reflim)
        {
            dh = new ArrayList();
            ah = new ArrayList();
            al = new ArrayList();
            dl = new ArrayList();
            reflim = new ArrayList();

            for (int index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null && ((ISegPlot)enumerator.Value).Displayable && (IScalarPlot)enumerator.Value != null && ((ISegPlot)enumerator.Value).ShowProfileLimits && ((ISegPlot)enumerator.Value).ArrayLimits != null && ((ISegPlot)enumerator.Value).ArrayLimits.Count > 1)
                {
                    // The range is read after AxisScaling, so the limits map onto the current
                    // scale.
                    double maxSize = ((IYaxis)commonAxis[0]).Size.Max;
                    double minSize = ((IYaxis)commonAxis[0]).Size.Min;

                    LimitComputer lc = new LimitComputer(((ISegPlot)enumerator.Value).ArrayLimits, plotresolution, minSize, maxSize);

                    dh = GetLimitPoints(statorRadius, lc.DangerHighPoints());
                    ah = GetLimitPoints(statorRadius, lc.AlertHighPoints());
                    reflim = GetLimitPoints(statorRadius, lc.ReferencePoints());
                    al = GetLimitPoints(statorRadius, lc.AlertLowPoints());
                    dl = GetLimitPoints(statorRadius, lc.DangerLowPoints());

                }
            }
        }

        /// <summary>
        /// Decides whether a gap value is drawn. NaN, infinities and magnitudes beyond 1e36 count
        /// as missing data, and negatives are dropped while isSuppressNegativeValues is set, which
        /// the constructor does.
        /// </summary>
        protected bool IsDisplayConditionSatisfied(double measurement)
        {
            if (double.IsNaN(measurement) || double.IsInfinity(measurement))
            {
                return false;
            }
            if (measurement > 1e36 || measurement < -1e36)
            {
                return false;
            }
            if (measurement < 0 && isSuppressNegativeValues)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts one sensor's gaps into one point per pole. Each radius is statorRadius minus
        /// the gap, rescaled, and each angle comes from GetAngularPosition. Invalid gaps put the
        /// null marker in x and y, so point i stays pole i+1, but add nothing to amp and phase, so
        /// those two lists are not pole-aligned. poleAngles is rebuilt for every pole, valid or
        /// not.
        /// </summary>
        protected virtual void GetProfile(float[] gaps, double statorRadius, out ArrayList x, out ArrayList y, out ArrayList amp, out ArrayList phase)
        {
            x = new ArrayList();
            y = new ArrayList();
            amp = new ArrayList();
            phase = new ArrayList();
            int index = 0;
            poleAngles.Clear();
            foreach (var g in gaps)
            {
                double angularPosition = GetAngularPosition(index, gaps.Length);
                poleAngles.Add(angularPosition);
                if (!IsDisplayConditionSatisfied(g))
                {
                    x.Add(compass_null_value);
                    y.Add(compass_null_value);
                    index++;
                    continue;
                }
                double magAdjusted = MagnitudeAdjusted(statorRadius - g);
                amp.Add(magAdjusted);
                phase.Add(angularPosition);
                PolarPoint p = new PolarPoint(magAdjusted, angularPosition);

                x.Add(p.X);
                y.Add(p.Y);
                index++;
            }
        }


        /// <summary>
        /// Draws the measured stator outline from one gap per sensor at the selected pole, placed
        /// at the sensor angles. A sensor's radius is refRadius minus its distance below the
        /// largest gap: refRadius 40 and gaps 10, 12, 9 give 38, 40, 37. Without exactly one angle
        /// per gap, empty lists come back. The given axis and the common axis grow to at least
        /// refRadius.
        /// </summary>
        protected virtual void GetStatorProfile(float[] gaps, double refRadius, IYaxis axis, out ArrayList x, out ArrayList y)
        {
            ArrayList X = new ArrayList();
            ArrayList Y = new ArrayList();
            ArrayList magAdjusted = new ArrayList();
            int index = 0;
            ArrayList angleShifts = new ArrayList(sensorAnglesList[0].TryGetSensorAngles());
            if (angleShifts.Count != gaps.Length)
            {
                x = new ArrayList();
                y = new ArrayList();
                return;
            }

            foreach (float g in gaps)
            {

                double val = refRadius - (gaps.Max() - g);
                magAdjusted.Add(val);
                if (axis.Size.Max < refRadius)
                {
                    axis.Size = new ScaleSize()
                    {
                        Min = 0,
                        Max = refRadius,
                    };
                    if (commonAxis.Count > 0)
                    {
                        (commonAxis[0] as IYaxis).Size = axis.Size;
                    }
                }
                // Sensor angles below zero are moved into 0–360; -30 becomes 330.
                Func<double, double> closure = v => v < 0 ? v + 360 : v;
                double shift = closure((double)(angleShifts[index]));
                PolarPoint p = new PolarPoint(MagnitudeAdjusted(val), shift);
                X.Add(p.X);
                Y.Add(p.Y);
                index++;
            }

            // Unscaled radii are stored for the markers, while the plotted points use
            // MagnitudeAdjusted values.
            sensorMarkerList.Add(magAdjusted);
            CreateSmoothPoints(X, Y, angleShifts, out x, out y);
        }

        /// <summary>
        /// Builds a point whose three measurement values are all the first point's last Y value.
        /// </summary>
        protected override IScalarPoint GetYValue(IScalarData data, double xvalue)
        {
            return new DefaultScalarPoint((data.Count > 0) ? data[0].X : xvalue, new MeasurementValue((float)data[0].YLast), new MeasurementValue((float)data[0].YLast), new MeasurementValue((float)data[0].YLast));
        }
        /// <summary>
        /// Builds a new axis with CopyFrom and gives it a range from -Max to Max, so the origin is
        /// centred. This new axis becomes the horizontal axis and is added to the y axes.
        /// </summary>
        protected void SetupAxes(IYaxis axis)
        {
            if (axis != null)
            {
                IYaxis x = new YaxisProfile();
                x.CopyFrom(axis);
                ScaleSize s = new ScaleSize(-axis.Size.Max, axis.Size.Max);
                x.Size = s;
                ((XYChartSetup)MainSetup).HorisontalAxis = x;

                this.MainSetup.yaxes.Add(x);
            }
        }
        /// <summary>
        /// Rescales a radius from the common axis range onto 0..Max and clamps negatives to 0. With
        /// range 0..40, 28 stays 28; with range 10..40, 25 maps to 40·15/30 = 20 and 5 maps to 0.
        /// </summary>
        protected double MagnitudeAdjusted(double magnitude)
        {
            ScaleSize statorsize = new ScaleSize(((IYaxis)this.commonAxis[0]).Size.Min, ((IYaxis)this.commonAxis[0]).Size.Max);
            return Math.Max(statorsize.Max * (magnitude - statorsize.Min) / (statorsize.Max - statorsize.Min), 0);
        }
        /// <summary>
        /// Gives the angle of a 0-based pole index among count poles: the first pole sits at 90°,
        /// the top, and the rest step by 360/count. With 12 poles clockwise, index 3 gives 0,
        /// stored as 360, and index 4 gives 330. Counterclockwise, index 9 gives 360, stored as 0.
        /// </summary>
        protected double GetAngularPosition(int index, int count)
        {
            float n = 360f / count;
            double angularposition;
            if (poleNumberClockwise)
            {
                angularposition = 90 - n * index;
                if (angularposition <= 0)
                {
                    angularposition = 360 + angularposition;
                }
            }
            else
            {
                angularposition = 90 + n * index;
                if (angularposition >= 360)
                {
                    angularposition = angularposition - 360;
                }
            }
            return angularposition;
        }
        /// <summary>
        /// Adds one curve setting per X/Y pair that Refresh puts in xyPoints, under the same
        /// conditions and in the same order, numbered by a running curve index. These counts must
        /// track Refresh exactly, or Refresh stops with a warning.
        /// </summary>
        protected void PrepareCurveSettings()
        {
            int cIndex = 0;
            PlotSerieSettingEx pss;
            Curve newCurve;
            // In single-overlay mode the stator curve always exists; with showStator off it
            // carries the plain circle and is hidden.
            if (overlays.Count == 1 && statorX.Count > 0)
            {
                pss = new PlotSerieSettingEx(System.Drawing.Color.Aquamarine, 0);
                pss.curveindex = cIndex++;
                pss.gallery = Gallery.Lines;
                pss.markerShape = MarkerShape.None;
                pss.linestyle = this.showStator ? DashStyle.Solid : DashStyle.Dash;
                pss.lineWidth = 1;
                pss.visible = this.showStator;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            for (int i = 0; i < redPointX.Count; i++)
            {
                pss = new PlotSerieSettingEx(CompassColor.Danger, 0);
                pss.curveindex = cIndex++;
                pss.gallery = Gallery.Scatter;
                pss.markerShape = MarkerShape.Circle;
                pss.marker = 5;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            for (int i = 0; i < yellowPointX.Count; i++)
            {
                pss = new PlotSerieSettingEx(CompassColor.Alert, 0);
                pss.curveindex = cIndex++;
                pss.gallery = Gallery.Scatter;
                pss.markerShape = MarkerShape.Circle;
                pss.marker = 5;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.poleX.Count > 0 && this.poleY.Count > 0)
            {
                pss = new PlotSerieSettingEx(Color.Blue, 0);
                pss.curveindex = cIndex++;
                pss.gallery = Gallery.Scatter;
                pss.visible = true;
                pss.markerShape = MarkerShape.Circle;
                pss.marker = 2;
                newCurve = new Curve(pss);
                // Kept so Refresh can tell the Profile driver which curve holds the pole dots.
                this.poleSerie = pss.curveindex;
                this.MainSetup.Curves.Add(newCurve);
            }

            for (var index = 0; index < overlays.Count; index++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(index);
                if (enumerator != null)
                {
                    var segPlot = (ISegPlot)enumerator.Value;
                    if (Validate(segPlot))
                    {
                        // Guards against display indexes beyond profileCountList; a skipped
                        // overlay holds 0 and adds no curves.
                        if (profileCountList.Count <= index)
                        {
                            continue;
                        }
                        for (var i = 0; i < (int)profileCountList[index]; i++)
                        {
                            // Profile curves are coloured by sensor index and shown only when both
                            // the plot and that sensor are switched on. They are always created,
                            // though, so the count still matches.
                            pss = new PlotSerieSettingEx(GetCurveColor(i), 0, Gallery.Lines)
                            {
                                lineWidth = 2,
                                curveindex = cIndex++,
                                visible = IsPlotVisible(enumerator.Key as ITreeElement) && IsSensorVisible(enumerator.Key as ITreeElement, segPlot, i),
                                markerShape = MarkerShape.None,
                            };
                            this.MainSetup.Curves.Add(new Curve(pss));
                        }
                    }
                }
                
            }

            if (SnapShotEnabled)
            {
                pss = new PlotSerieSettingEx(CompassColor.Ok, 0);
                pss.lineWidth = 2;
                pss.curveindex = cIndex++;
                this.MainSetup.Curves.Add(new Curve(pss));
            }
            // One thick line per sensor marker, shown whenever stator points were produced.
            for (int i = 0; i < sensorCount; i++)
            {
                Color color = GetCurveColor(i);
                short lineWidth = 5;
                pss = new PlotSerieSettingEx(color, 0);
                pss.curveindex = cIndex++;
                pss.lineWidth = lineWidth;
                pss.visible = statorX.Count > 0;
                pss.gallery = Gallery.Lines;
                this.MainSetup.Curves.Add(new Curve(pss));
            }
            // The cursor curve is added unconditionally, matching the always-present cursor pair.
            pss = new PlotSerieSettingEx(System.Drawing.Color.CadetBlue, 0);
            pss.curveindex = cIndex++;
            pss.lineWidth = 2;
            pss.marker = 3;
            pss.markerShape = MarkerShape.Cross;
            newCurve = new Curve(pss);
            this.MainSetup.Curves.Add(newCurve);
            // Limit curves follow in the same order as their lists were appended in Refresh.
            if (this.dh.Count > 0)
            {  //DH
                pss = new PlotSerieSettingEx(CompassColor.Danger, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.ah.Count > 0)
            {  //AH
                pss = new PlotSerieSettingEx(CompassColor.Alert, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.al.Count > 0)
            {  //AL
                pss = new PlotSerieSettingEx(CompassColor.Alert, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.dl.Count > 0)
            {  //DL
                pss = new PlotSerieSettingEx(CompassColor.Danger, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.reflim.Count > 0)
            {
                pss = new PlotSerieSettingEx(CompassColor.Ok, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.dhArray.Count > 0)
            {  //Danger High Array
                pss = new PlotSerieSettingEx(CompassColor.Danger, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.ahArray.Count > 0)
            {  //Alert High Array
                pss = new PlotSerieSettingEx(CompassColor.Alert, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.alArray.Count > 0)
            {  //Alert Low Array
                pss = new PlotSerieSettingEx(CompassColor.Alert, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.dlArray.Count > 0)
            {  //Danger Low Array
                pss = new PlotSerieSettingEx(CompassColor.Danger, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }
            if (this.reflimArray.Count > 0)
            {  //Reference Array
                pss = new PlotSerieSettingEx(CompassColor.Ok, 0);
                pss.curveindex = cIndex++;
                newCurve = new Curve(pss);
                this.MainSetup.Curves.Add(newCurve);
            }

        }
        /// <summary>
        /// Returns the one-point danger lists stored at a position; Refresh walks every stored
        /// position in turn.
        /// </summary>
        protected void GetHighlightPointsDanger(int overlayIdx, out ArrayList x, out ArrayList y)
        {
            x = (ArrayList)redPointX[overlayIdx];
            y = (ArrayList)redPointY[overlayIdx];
        }

        /// <summary>
        /// Same lookup for the alert lists that mark the maximum.
        /// </summary>
        protected void GetHighlightPointsAlert(int overlayIdx, out ArrayList x, out ArrayList y)
        {
            x = (ArrayList)yellowPointX[overlayIdx];
            y = (ArrayList)yellowPointY[overlayIdx];
        }

        /// <summary>
        /// Returns step value that is slightly bigger than x but keeps only first two significant digits.
        /// </summary>
        public static double NextScaleStep(double x)
        {
            if (x < 0)
                return -NextScaleStepPositive(-x);

            return NextScaleStepPositive(x);
        }

        /// <summary>
        /// Rounds x up to the next value of 1, 1.5, 2, 3, 4, 5 or 7.5 times a power of ten,
        /// strictly above x. The power is the integer digit count minus one, or for x below 1 is
        /// taken from the leading "0." characters. So 36 gives power 1 and 40, 40 gives 50, and
        /// 0.036 reads "0.0" for power -2 and gives 0.04. Zero gives 1, and so do negative, NaN and
        /// infinite input.
        /// </summary>
        private static double NextScaleStepPositive(double x)
        {
            if (x < 0 || double.IsNaN(x) || double.IsInfinity(x)) { return 1; }
            var power = x.ToString(CultureInfo.InvariantCulture).TakeWhile(ch => ch != '.').ToList().Count - 1;
            if (x < 1)
            {
                power = 1 - (x.ToString(CultureInfo.InvariantCulture).TakeWhile(ch => ch == '0' || ch == '.')).ToList().Count;
            }

            foreach (double test in new[] { 1.0, 1.5, 2, 3, 4, 5, 7.5, 10 }.Select(d => d * Math.Pow(10, power)))
            {
                if (x < test)
                {
                    return test;
                }
            }

            return 1;
        }

        /// <summary>
        /// Create a gear like style
        /// </summary>        
        protected virtual void GetSpecialStyle(float[] gaps, double statorRadius, out ArrayList real, out ArrayList imag)
        {
            // Draws each pole as an arc at its radius, spanning half a pole pitch to each side, so
            // neighbouring poles meet in a gear-like outline. With 12 poles the half pitch is 15°,
            // so a pole at 90° covers 75° to 105° in 0.1° steps. An invalid gap adds one null
            // marker, breaking the line there. Arcs run in pole-numbering direction so each joins
            // the next.
            real = new ArrayList();
            imag = new ArrayList();
            int index = 0;
            foreach (float gap in gaps)
            {
                if (!IsDisplayConditionSatisfied(gap))
                {
                    real.Add(compass_null_value);
                    imag.Add(compass_null_value);
                    index++;
                    continue;
                }
                double angularPosition = GetAngularPosition(index, gaps.Length);
                double magAdjusted = MagnitudeAdjusted(statorRadius - gap);

                ArrayList tempReal, tempImag;
                var angle = 360d / gaps.Length / 2d;
                if (poleNumberClockwise)
                {
                    CreateGearStyleCW(angularPosition + angle, angularPosition - angle, magAdjusted, out tempReal, out tempImag);
                }
                else
                {
                    CreateGearStyleCCW(angularPosition - angle, angularPosition + angle, magAdjusted, out tempReal, out tempImag);
                }

                real.AddRange(tempReal);
                imag.AddRange(tempImag);
                index++;
            }
        }

        /// <summary>
        /// Walks the arc downward from startPhase to stopPhase in 0.1° steps at the constant radius
        /// maMin.
        /// </summary>
        protected void CreateGearStyleCW(double startPhase, double stopPhase, double maMin, out ArrayList real, out ArrayList imag)
        {
            double tmpStart = startPhase;
            double tmpStop = stopPhase;
            real = new ArrayList();
            imag = new ArrayList();
            PolarPoint polar;
            double coordinatedistance = 0.1;
            for (double phase = tmpStart; phase >= tmpStop; phase -= coordinatedistance)
            {
                polar = new PolarPoint(maMin, phase);
                real.Add(polar.X);
                imag.Add(polar.Y);
            }

        }

        /// <summary>
        /// Counterclockwise twin of CreateGearStyleCW, walking upward from startPhase to stopPhase.
        /// </summary>
        protected void CreateGearStyleCCW(double startPhase, double stopPhase, double maMin, out ArrayList real, out ArrayList imag)
        {
            double tmpStart = startPhase;
            double tmpStop = stopPhase;
            real = new ArrayList();
            imag = new ArrayList();
            PolarPoint polar;
            double coordinatedistance = 0.1;
            for (double phase = tmpStart; phase <= tmpStop; phase += coordinatedistance)
            {
                polar = new PolarPoint(maMin, phase);
                real.Add(polar.X);
                imag.Add(polar.Y);
            }

        }

        /// <summary>
        /// Plot marker but only if a sensor is visible.
        /// </summary>
        /// <param name="meas">To get <see cref="ITreeElement">Measurement</see>.</param>
        /// <param name="segPlot"></param>
        /// <param name="idx">Index of the measurement channel.</param>
        private bool IsSensorVisible(ITreeElement meas, ISegPlot segPlot, int idx)
        {
            // A sensor counts as visible only if an entry matches this measurement's key and this
            // index as text; a missing list hides every sensor.
            var visibleSensors = segPlot.VisibleSensors;
            if (visibleSensors == null) { return false; }

            foreach (var sensorInfo in visibleSensors)
            {
                if (meas.PlotKey.ToString() == sensorInfo.MeasurementKey && sensorInfo.SensorIndex == idx.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Create Recangular points of limit.
        /// </summary>
        private ArrayList GetLimitPoints(double statorRadius, IScalarData data)
        {
            // Each limit point's YMax becomes a gap. An invalid one becomes +Infinity, which
            // IsDisplayConditionSatisfied rejects, leaving a break in the path.
            float[] gaps = new float[data.Count];
            ArrayList res = new ArrayList(), real = new ArrayList(), imag = new ArrayList();
            for (int i = 0; i < data.Count; i++)
            {
                gaps[i] = float.PositiveInfinity;
                if (!data[i].YMax.Invalid)
                {
                    gaps[i] = data[i].YMax.Value;
                }
            }

            UpdateAxixSize(gaps); // make sure the last value displays at the limit line, 
            GetSpecialStyle(gaps, statorRadius, out real, out imag);
            // to make a closed path
            if (real.Count > 0 && imag.Count > 0)
            {
                real.Add(real[0]);
                imag.Add(imag[0]);
            }
            // The result always holds exactly two lists, even when both are empty, so each limit
            // level adds one X/Y pair.
            res.Add(real); // add x values
            res.Add(imag); // add y values
            return res;
        }

        /// <summary>
        /// With showStator the measured outline is drawn at refRadius; otherwise a plain circle at
        /// the axis maximum, which Refresh also passes as refRadius.
        /// </summary>
        private void DrawStator(float[] statorProfile, IYaxis axis, double refRadius, out ArrayList statorX, out ArrayList statorY)
        {
            float maxValue = (float)axis.Size.Max;
            if (showStator)
            {
                GetStatorProfile(statorProfile, refRadius, axis, out statorX, out statorY);
                return;
            }

            GetPseudoProfile(maxValue, out statorX, out statorY);
        }

        /// <summary>
        /// A circle of 37 points every 10°, from 0° to 360° inclusive, so the last point repeats
        /// the first and the ring is closed.
        /// </summary>
        private void GetPseudoProfile(double amp, out ArrayList x, out ArrayList y)
        {
            x = new ArrayList();
            y = new ArrayList();
            int step = (360) / 36;
            for (int i = 0; i <= 360; i += step)
            {
                PolarPoint p = new PolarPoint(amp, (i));
                x.Add(p.X);
                y.Add(p.Y);
            }
        }

        /// <summary>
        /// Resets the per-Refresh collections and the curve list. cursorX, cursorY and poleAngles
        /// are cleared instead by CreateCursorPoints and GetProfile when those run.
        /// </summary>
        private void Init()
        {
            xyPoints = new ArrayList();
            redPointX = new ArrayList();
            redPointY = new ArrayList();
            yellowPointX = new ArrayList();
            yellowPointY = new ArrayList();
            poleX = new ArrayList();
            poleY = new ArrayList();
            profileX = new ArrayList();
            profileY = new ArrayList();
            statorX = new ArrayList();
            statorY = new ArrayList();
            sensorMarkerList = new ArrayList();
            profileCountList = new ArrayList();

            snapshotX = new ArrayList();
            snapshotY = new ArrayList();

            MainSetup.Curves.Clear();
        }
        /// <summary>
        /// Builds the cursor as a line from the origin to the selected pole's point. If that point
        /// is the null marker, a zero-length line at the origin keeps the pair at two points.
        /// selectedPoleNo must lie within the pole count, which Validate ensures for the overlay
        /// that filled poleX.
        /// </summary>
        private void CreateCursorPoints()
        {
            cursorX.Clear(); cursorY.Clear();

            int poleIndex = selectedPoleNo - 1;
            // Invalid poles hold the null marker, so the cursor is drawn only for a plotted pole.
            if ((double)poleX[poleIndex] != (compass_null_value))
            {
                cursorX.Add(0d);
                cursorX.Add(poleX[poleIndex]);

                cursorY.Add(0d);
                cursorY.Add(poleY[poleIndex]);
            }
            if (cursorX.Count == 0)
            {
                cursorX.Add(0d);
                cursorX.Add(0d);
            }
            if (cursorY.Count == 0)
            {
                cursorY.Add(0d);
                cursorY.Add(0d);
            }

        }

        /// <summary>
        /// MinSensorIndex, MinPoleIndex, MaxSensIndex and MaxPoleIndex are 1-based. When this
        /// sensor holds the overall minimum, its point at that pole becomes a red highlight; the
        /// maximum becomes a yellow one. Indexing by pole works because GetProfile keeps one entry
        /// per pole.
        /// </summary>
        protected virtual void FindHighlightPoints(ISegPlot segPlot, ArrayList profileXPoints, ArrayList profileYPoints, int sensorIdx)
        {
            if (sensorIdx == segPlot.MinSensorIndex - 1)
            {
                ArrayList x = new ArrayList();
                ArrayList y = new ArrayList();
                x.Add(profileXPoints[segPlot.MinPoleIndex - 1]);
                y.Add(profileYPoints[segPlot.MinPoleIndex - 1]);
                redPointX.Add(x);
                redPointY.Add(y);
            }
            if (sensorIdx == segPlot.MaxSensIndex - 1)
            {
                ArrayList xc = new ArrayList();
                ArrayList yc = new ArrayList();
                xc.Add(profileXPoints[segPlot.MaxPoleIndex - 1]);
                yc.Add(profileYPoints[segPlot.MaxPoleIndex - 1]);
                yellowPointX.Add(xc);
                yellowPointY.Add(yc);
            }
        }

        /// <summary>
        /// Turns the reference snapshot's per-pole values into a closed gear-style ring at the same
        /// scale as the live profiles; each call appends to snapshotX and snapshotY.
        /// </summary>
        private void CreateSnapShotPoints(IScalarPlot plot, double statorRadius)
        {
            var referenceArrayList = GetCurvePoints(0, plotresolution, plot.RefPlot.ReferenceData);
            if (referenceArrayList.Count > 0)
            {
                // start and end points required to draw a closed polygon
                float[] gapsSnapShot = (float[])referenceArrayList.ToArray(typeof(float));
                ArrayList tempX, tempY;
                GetSpecialStyle(gapsSnapShot, statorRadius, out tempX, out tempY);
                snapshotX.AddRange(tempX);
                snapshotY.AddRange(tempY);
                snapshotX.Add(snapshotX[0]);
                snapshotY.Add(snapshotY[0]);
            }
        }

        /// <summary>Iterate over <see cref="SingleSegData.SegData"/> and create profile points, also look for potentially highlighted points.</summary>
        private void CreateAllProfiles(ITreeElement treeElement, ISegPlot segPlot, float[] statorProfile, double pseudoStatorRadius)
        {
            // each sensor count
            profileCountList.Add(segPlot.SingleSeg.SegData.Values.Length);
            // profilecounter is the sensor index used for visibility and highlight matching.
            var profilecounter = 0;
            foreach (var gaps in segPlot.SingleSeg.SegData.Values)
            {
                ArrayList x, y;

                var amp = new ArrayList();
                var phase = new ArrayList();
                // With a measured stator, each profile is pulled inward by how far its gap at the
                // selected pole lies below the largest, so every sensor lines up with the outline.
                // Stator profile 10, 12, 9 and radius 40 put sensor 0 at 38 and sensor 2 at 37.
                var statorDelta = statorProfile.Max() - gaps[selectedPoleNo - 1];
                var statorRadius = showStator ? pseudoStatorRadius - statorDelta : pseudoStatorRadius;

                // These pole-aligned points feed the cursor, pole dots and highlights; the drawn
                // outline comes from GetSpecialStyle below.
                GetProfile(gaps, statorRadius, out x, out y, out amp, out phase);

                if (IsPlotVisible(treeElement) && IsSensorVisible(treeElement, segPlot, profilecounter))
                {
                    FindHighlightPoints(segPlot, x, y, profilecounter);

                    // only add a draft points if they do not exist yet
                    if (this.poleX.Count == 0)
                    {
                        // Only the first visible sensor supplies the pole dots and the cursor.
                        this.poleX.AddRange(x);
                        this.poleY.AddRange(y);
                        CreateCursorPoints();
                    }
                }

                // x and y are replaced by the arc points that are actually drawn.
                GetSpecialStyle(gaps, statorRadius, out x, out y);

                ArrayList newprofileX = new ArrayList(), newprofileY = new ArrayList();

                // to make closed path, gear tooth style
                if (x.Count > 0 && y.Count > 0)
                {
                    // Only profiles with points get a pair in profileX and profileY.
                    newprofileX.AddRange(x);
                    newprofileY.AddRange(y);
                    newprofileX.Add(newprofileX[0]);
                    newprofileY.Add(newprofileY[0]);
                    profileX.Add(newprofileX);
                    profileY.Add(newprofileY);
                }
                profilecounter++;
            }
            
        }
    }
}
