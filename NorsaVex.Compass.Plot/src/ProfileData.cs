/*
 * Builds a chart display in which every loaded series from a plot table is drawn against one
 * shared horizontal axis. That axis is an RPM axis for profile selectors, or else the selector
 * measurement's own axis. Show picks the axis range, resamples non-profile series onto 400 points
 * over that range, and wraps each series in a new ScalarPlot carrying limits, a reference curve
 * and per-display-number scaling from the settings. It collects these plots in SumList and passes
 * them to ProfileUserDisplayInit, which creates the display for the plot mode and adds each plot
 * as an overlay. GetReferenceData reads the horizontal axis that Show stores, so Show must run
 * first.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Summary description for ProfileData.
    /// </summary>
    public class ProfileData
    {
        /// <summary>
        /// The caller's own table, held by reference, so Show's changes to its plots' Displayable
        /// flags are seen by the caller. Keys are tree elements and values are plots.
        /// </summary>
        private Hashtable plotArray;
        private PlotModel Settings;
        /// <summary>
        /// Set only by the three-argument constructor that takes a tree element; Show uses it to
        /// find the selected plot whose correlation reference range may set the horizontal axis.
        /// </summary>
        private ITreeElement Selected;
        /// <summary>
        /// Null unless Selected's entry exists and is a ScalarPlot, because the Hashtable indexer
        /// returns null for a missing key and the as cast returns null for other types.
        /// </summary>
        private ScalarPlot selectedPlot;
        /// <summary>
        /// Null until Show runs; Show, ProfileUserDisplayInit and GetReferenceData all read the
        /// range stored here.
        /// </summary>
        private IYaxis axisHorizontal;
        /// <summary>
        /// Replaced on each Show call, so it only holds curves resampled for the latest horizontal
        /// range.
        /// </summary>
        private ProfileSynthesizer profiler;

        /// <summary>
        /// Instantiates a new instance of the ProfileData class.
        /// </summary>
        public ProfileData(Hashtable plotArray, PlotModel settings)
        {
            this.plotArray = plotArray;
            Settings = settings;

        }

        /// <summary>
        /// Instantiates a new instance of the ProfileData class
        /// </summary>
        public ProfileData(Hashtable plotArray, PlotModel settings, ITreeElement selected)
        {
            this.plotArray = plotArray;
            Settings = settings;
            Selected = selected;
        }

        /// <summary>
        /// Only this constructor sets OrbitSensorAngles; with the other constructors it stays null
        /// and the orbit display is given null.
        /// </summary>
        public ProfileData(Hashtable plotArray, PlotModel settings, PlotPhysicals phys)
        {
            this.plotArray = plotArray;
            Settings = settings;

            OrbitSensorAngles = new SensorAngles(settings, phys);
        }

        public SensorAngles OrbitSensorAngles { get; private set; }

        /// <summary>
        /// Builds one plot per loaded series in the plot table and puts them in the display mode
        /// the settings select. SumList is rebuilt on each call.
        /// </summary>
        public Displays.Display Show(ChartDriver driver, IScalarData fraction)
        {
            // A fresh table on each call keeps entries from an earlier call out; keys come from
            // plotArray and are unique, so Add never sees a duplicate here.
            SumList = new Hashtable();
            // Stays null unless a SingleProfile series is found; if there are several, the last
            // one enumerated wins, and Hashtable order is not defined.
            IScalarData fraction1 = null;

            if (Selected != null)
            {
                selectedPlot = plotArray[Selected] as ScalarPlot;
            }

            // Profile selectors always get an RPM horizontal axis; other selectors get an axis
            // from the selector's category, marked as horizontal.
            if (Settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsProfile)
            {
                // Both unit texts below are set from the same RPM text entry.
                axisHorizontal = new YaxisRPM();
                axisHorizontal.UnitText = TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
                axisHorizontal.UnitTextExtended = TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text");
            }
            else
            {
                // The selector's category picks the axis kind, and the selector's measurement type
                // and units are copied onto it so it scales like that measurement.
                axisHorizontal = Axis.CreateYaxis(Settings.SelectorMeasurement.Measurement.Id.Measurement.Type.Category);
                axisHorizontal.UsedAsHorizontal = true;
                axisHorizontal.Meas = Settings.SelectorMeasurement.Measurement.Id.Measurement.Type;
                axisHorizontal.Units = Settings.SelectorMeasurement.Units;
            }
            // The range comes from the first source that applies: manual scaling, then the profile
            // RPM limits, then the selected correlation plot's reference range, then the data
            // min/max. Missing min/max falls back to 0..1.
            axisHorizontal.ManualOverride = Settings.XAxisManualScaling;
            if (Settings.XAxisManualScaling)
            {
                // For example, XAxisMin 0 and XAxisMax 100 give a 0..100 axis whatever the data
                // holds.
                axisHorizontal.Size = new ScaleSize(Settings.XAxisMin, Settings.XAxisMax);
            }
            else if (Settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsProfile)
            {
                axisHorizontal.Size = new ScaleSize(Settings.ProfileMinRPM, Settings.ProfileMaxRPM);
            }
            else if (selectedPlot != null && selectedPlot.Axis.Meas.IsCorrelation)
            {
                axisHorizontal.Size = new ScaleSize(selectedPlot.Axis.Units.ReferenceMin,
                    selectedPlot.Axis.Units.ReferenceMax);
            }
            else
            {
                // Min and max are taken from the caller's fraction data, not from the plotted
                // series.
                MinMaxComputer minmax = new MinMaxComputer(fraction);
                if (!minmax.MaxValue.Invalid && !minmax.MinValue.Invalid)
                {
                    axisHorizontal.Size = new ScaleSize(minmax.MinValue, minmax.MaxValue);
                }
                else
                {
                    // Used when either bound is invalid, for example when fraction has no valid
                    // points.
                    axisHorizontal.Size = new ScaleSize(0, 1);
                }
            }

            //Computes equal x-length arrays for the curves
            profiler = new ProfileSynthesizer(fraction, axisHorizontal.Size.Min, axisHorizontal.Size.Max, 400);
            // Axis.Size must be set before this point, because the synthesizer resamples every
            // curve onto 400 points over that range.
            IDictionaryEnumerator et = plotArray.GetEnumerator();
            // Entries whose key has no plot extension, or whose value is not a loaded IScalarPlot,
            // are skipped and get no entry in SumList.
            while (et.MoveNext())
            {
                // Keys must be ITreeElement, and the "plot" extension, when present, must be a
                // PlotExtension, or this direct cast throws.
                PlotExtension ext = (PlotExtension) (et.Key as ITreeElement).GetExtension("plot");
                if (ext != null)
                {
                    IScalarPlot plot = et.Value as IScalarPlot;
                    if (plot != null && plot.Data.IsLoaded)
                    {
                        // The new plot handed to the display; the source plot from plotArray is
                        // not drawn itself.
                        IScalarPlot i = null;
                        // Assigned in both branches and read after them to decide whether the new
                        // plot is displayable.
                        MinMaxComputer minmax;
                        if (ext.MeasType.IsProfile)
                        {
                            // Taken over the original data; it sets the y-axis auto range and
                            // later decides visibility.
                            minmax = new MinMaxComputer(plot.Data);
                            // The axis auto-scales only when ScaleMode is AUTO, and it keeps the
                            // source plot's units and display number so the settings lookup below
                            // hits the same slot.
                            IYaxis y = Axis.CreateYaxis(ext.MeasType,
                                                        plot.Axis.Units,
                                                        Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                                        new ScaleSize(minmax.MinValue, minmax.MaxValue),
                                                        plot.Axis.DisplayNumber,
                                                        Common.Extensions.IsPlotVisible(Settings, et.Key as ITreeElement));
                            // Copies the slow-roll vector compensation setting onto the new axis.
                            y.Compensated = Settings.SlowRollVectorCompensation;
                            // Only a single profile is plotted as-is and becomes the display's
                            // first data; other profile collections are shown as empty plots.
                            if (plot.Data.GetType() == typeof (SingleProfile))
                            {
                                fraction1 = plot.Data;
                                i = new ScalarPlot(plot.Data, y);
                                // Only a single profile gets the selector node in this branch;
                                // empty plots leave it null.
                                i.SelectorNode =
                                    Settings.SelectorMeasurement.Measurement.GetExtension("plot") as PlotExtension;
                            }
                            else
                            {
                                // The empty plot keeps its y-axis and settings, so the entry still
                                // appears in SumList and the display.
                                i = new ScalarPlot(new EmptyCollection(), y);
                            }
                            i.ShowLimits = plot.ShowLimits;
                            i.Limits = plot.Limits;
                            i.ShowSnapShot = plot.ShowSnapShot;
                            // The reference object is shared with the source plot, so setting
                            // ReferenceSettings below also changes what the source plot sees.
                            i.RefPlot = plot.RefPlot;
                            if (i.RefPlot != null)
                            {
                                // The reference axis is scaled to the reference data's own min and
                                // max, not to the plot's data.
                                MinMaxComputer refMinmax = new MinMaxComputer(i.RefPlot.ReferenceData);
                                IYaxis refAxis = Axis.CreateYaxis(ext.MeasType,
                                                             plot.Axis.Units,
                                                             Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                                             new ScaleSize(refMinmax.MinValue, refMinmax.MaxValue),
                                                             plot.Axis.DisplayNumber,
                                                             Common.Extensions.IsPlotVisible(Settings, et.Key as ITreeElement));
                                i.RefPlot.ReferenceSettings = refAxis;
                            }

                            // Manual override and scale limits are read from the log or linear
                            // slot that matches the axis, indexed by display number.
                            i.ManualOverride = y.Log
                                                   ? Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLog
                                                   : Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLin;
                            // ShowMeasurements must have an entry at y.DisplayNumber. For example,
                            // a log axis with display number 2 takes ScaleMaxLog from entry 2.
                            i.ScaleMax = y.Log
                                             ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLog
                                             : Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLin;
                            i.ScaleMin = y.Log
                                             ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLog
                                             : Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLin;

                            // Keyed by the tree element, the key the display uses for the overlay.
                            SumList.Add(et.Key, i);
                        }
                        else
                        {
                            // Non-profile data is resampled by the synthesizer and the plot uses
                            // the resampled curve looked up by the original data.
                            profiler.AddMeasurement(plot.Data, plot.Data);
                            // Taken over the raw data, not the resampled curve, so the axis range
                            // and visibility follow the original values.
                            minmax = new MinMaxComputer(plot.Data);
                            IYaxis y = Axis.CreateYaxis(ext.MeasType,
                                                        plot.Axis.Units,
                                                        Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                                        new ScaleSize(minmax.MinValue, minmax.MaxValue),
                                                        plot.Axis.DisplayNumber,
                                                        Common.Extensions.IsPlotVisible(Settings, et.Key as ITreeElement));
                            y.Compensated = Settings.SlowRollVectorCompensation;
                            // ProfileList is looked up by plot.Data, the key passed to
                            // AddMeasurement above, and its value must be IScalarData for this
                            // cast.
                            i = new ScalarPlot((IScalarData) profiler.ProfileList[plot.Data], y);
                            // Machine-state collections are never displayable, so their source
                            // plot is switched off here.
                            if (plot.Data is MachineStateCollection)
                            {
                                // A false source flag here also makes the new plot non-displayable
                                // below.
                                plot.Displayable = false;
                            }
                            else
                            {
                                // Clears any false flag left on the source plot by an earlier
                                // call.
                                plot.Displayable = true;
                            }
                            i.ShowLimits = plot.ShowLimits;
                            i.Limits = plot.Limits;
                            i.ShowSnapShot = plot.ShowSnapShot;
                            i.RefPlot = plot.RefPlot;
                            if (i.RefPlot != null)
                            {
                                MinMaxComputer refMinmax = new MinMaxComputer(i.RefPlot.ReferenceData);
                                IYaxis refAxis = Axis.CreateYaxis(ext.MeasType,
                                                             plot.Axis.Units,
                                                             Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                                             new ScaleSize(refMinmax.MinValue, refMinmax.MaxValue),
                                                             plot.Axis.DisplayNumber,
                                                             Common.Extensions.IsPlotVisible(Settings, et.Key as ITreeElement));
                                i.RefPlot.ReferenceSettings = refAxis;
                            }
                            // Unlike the profile branch, every plot here gets the selector node.
                            i.SelectorNode =
                                Settings.SelectorMeasurement.Measurement.GetExtension("plot") as PlotExtension;
                            // Same per-display-number lookup as the profile branch;
                            // ShowMeasurements must cover y.DisplayNumber.
                            i.ManualOverride = y.Log
                                                   ? Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLog
                                                   : Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLin;
                            i.ScaleMax = y.Log
                                             ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLog
                                             : Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLin;
                            i.ScaleMin = y.Log
                                             ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLog
                                             : Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLin;
                            SumList.Add(et.Key, i);
                        }
                        // A plot is hidden if its source isn't displayable or its own data has no
                        // valid min or max. The profile branch never changes the source's flag.
                        if (!plot.Displayable || (minmax.MinValue.Invalid || minmax.MaxValue.Invalid))
                        {
                            // For example, a series whose values are all invalid gives invalid min
                            // and max, so its plot is hidden while its entry stays in SumList.
                            i.Displayable = false;
                        }
                        else
                        {
                            i.Displayable = true;
                        }
                    }
                }
            }
            // A null fraction1 means no single profile was found, and the display falls back to
            // the first resampled curve.
            return ProfileUserDisplayInit(driver, fraction1, profiler, SumList);
        }
        /// <summary>
        /// Gets the reference data from the M2 plot (if available)
        /// </summary>
        public IScalarData GetReferenceData(IScalarData data, IScalarPlot plot)
        {
            // The first synthesizer is replaced at once; the horizontal axis range from Show is
            // used, so Show must run first.
            ProfileSynthesizer p = new ProfileSynthesizer(data, plot.Axis.Units.ReferenceMin, plot.Axis.Units.ReferenceMax, 400);
            // For example, a horizontal range of 0..3000 from Show resamples the reference data
            // onto 400 points over 0..3000, not over the reference range.
            p = new ProfileSynthesizer(data, axisHorizontal.Size.Min, axisHorizontal.Size.Max, 400);
            // Hashtable order is not defined, so the first entry is whichever one the table yields
            // first.
            IDictionaryEnumerator et = plotArray.GetEnumerator();
            // Only the first entry of the plot table is used. An unloaded entry is replaced by an
            // empty 400-point series over the reference range.
            if (et.MoveNext())
            {
                // The entry's value must be an IScalarPlot; the as cast would give null otherwise.
                if ((et.Value as IScalarPlot).Data.IsLoaded)
                {
                    // The same data serves as both curve and lookup key, as in Show.
                    p.AddMeasurement((et.Value as IScalarPlot).Data, (et.Value as IScalarPlot).Data);
                }
                else
                {
                    // The empty series spans the reference range and is then resampled onto the
                    // horizontal range like loaded data.
                    p.AddMeasurement(
                        new EmptyCollection(plot.Axis.Units.ReferenceMin, plot.Axis.Units.ReferenceMax, 400),
                        new EmptyCollection(plot.Axis.Units.ReferenceMin, plot.Axis.Units.ReferenceMax, 400));
                }
                // Index 0 is the only curve added to this synthesizer.
                return p[0];
            }

            // Reached only when the plot table is empty; no resampling is done.
            return new EmptyCollection(plot.Axis.Units.ReferenceMin, plot.Axis.Units.ReferenceMax, 400);
        }


        #region Private methods and properties

        /// <summary>
        /// Book keeping return array
        /// </summary>
        public Hashtable SumList { get; private set; }

        /// <summary>
        /// Creates the display for Settings.PlotMode with the chosen base data, attaches the shared
        /// horizontal axis and zoom, adds every entry of sumList as an overlay, then refreshes.
        /// </summary>
        private Display ProfileUserDisplayInit(ChartDriver driver, IScalarData profPlotData, ProfileSynthesizer pf, Hashtable sumList)
        {
            Display disp = null;

            // Matches Show, which uses an RPM horizontal axis for profile selectors.
            Xtype xType = Settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsProfile
                              ? Xtype.RPM
                              : Xtype.Scalar;
            // The display's base data is the single profile if one was found, then the first
            // resampled curve, then an empty collection.
            IScalarData firstData = profPlotData ?? (pf.Count > 0 ? pf[0] : new EmptyCollection());

            // Most modes take PlotResolution; the 3D mode takes S3DResolution instead.
            switch (Settings.PlotMode)
            {
                // The overlay, multi, vector and online modes pass the Smooth setting.
                case PlotModel.PlotModes.OVERLAY:
                    disp = new OverLayDisplay(driver,
                                              firstData,
                                              Axis.CreateXaxis(xType, Settings.PlotResolution),
                                              Settings.Smooth);
                    break;
                case PlotModel.PlotModes.MULTI:
                    disp = new MultiDisplay(driver,
                                            firstData,
                                            Axis.CreateXaxis(xType, Settings.PlotResolution),
                                            Settings.Smooth);
                    break;
                case PlotModel.PlotModes.VECTORPLOT:
                    disp = new VectorDisplay(driver,
                                             firstData,
                                             Axis.CreateXaxis(xType, Settings.PlotResolution),
                                             Settings.Smooth);
                    break;
                // The orbit display gets OrbitSensorAngles, which is null unless the constructor
                // taking PlotPhysicals was used.
                case PlotModel.PlotModes.ORBITPLOT:
                    disp = new ShaftCenterlineDisplay(driver,
                                                      firstData,
                                                      Axis.CreateXaxis(xType, Settings.PlotResolution),
                                                      OrbitSensorAngles);
                    break;
                // The EGT display takes no Smooth setting; its XY plot mode is set right after
                // construction.
                case PlotModel.PlotModes.EGTPLOT:
                    disp = new EGTDisplay(driver,
                                          firstData,
                                          Axis.CreateXaxis(xType, Settings.PlotResolution));
                    (disp as EGTDisplay).PlotMode = Settings.XYPlotMode;
                    break;
                case PlotModel.PlotModes.THREED:
                    disp = new S3DDisplay(driver,
                                          firstData,
                                          Axis.CreateXaxis(xType, Settings.S3DResolution));
                    break;
                case PlotModel.PlotModes.ONLINE:
                    disp = new OnlineVectorDisplay(driver,
                                                   firstData,
                                                   Axis.CreateXaxis(xType, Settings.PlotResolution),
                                                   Settings.Smooth);
                    break;
                default:
                    // Any mode not listed above gets the multi display built by TimeData from the
                    // whole settings object.
                    disp = TimeData.CreateMultiDisplay(driver, firstData, Axis.CreateXaxis(xType, Settings.PlotResolution), Settings);
                    break;
            }
            // The horizontal axis and zoom must be set before overlays are added and the display
            // is refreshed.
            disp.XAxis.YAxisHorizontal = axisHorizontal;
            disp.Zoom(axisHorizontal.Size.Min, axisHorizontal.Size.Max);
            // Overlays are added in the table's enumeration order, each under its tree-element
            // key.
            IDictionaryEnumerator et = sumList.GetEnumerator(); //Key is ITreeElement
            while (et.MoveNext())
            {
                disp.OverlayAdd(et.Key, et.Value as IScalarPlot);
            }
            // EGT angular positions are set after the overlays are added and before the refresh.
            if (disp is EGTDisplay)
            {
                (disp as EGTDisplay).AngularPositions = Settings.EGTAngles;
            }
            // Runs only after the axis, zoom, overlays and any EGT angles are set.
            disp.Refresh();

            return disp;
        }

        #endregion
    }

    /// <summary>
    /// Refers to a scalar plot, holding its data, axis and display settings
    /// </summary>
    public class ScalarPlot : IScalarPlot
    {
        /// <summary>
        /// Returned and replaced through Data; protected so subclasses can reach it.
        /// </summary>
        protected IScalarData source; //measurement(s)/profile(s)
        /// <summary>
        /// Exposed through PlotPoints; ProfileData never sets it.
        /// </summary>
        private IScalarData plotPoints; //Mean/RMS/Max etc.
        protected IYaxis yaxis;
        private ILimits limits; //Limits
        private bool showlimits; //Limits
        private IScalarReference refplot;
        private bool showsnapshot;
        /// <summary>
        /// Starts true, so a new plot is displayable until set otherwise.
        /// </summary>
        private bool displayable = true;
        private PlotExtension node;
        private bool manualOverride;
        private double scaleMax;
        private double scaleMin;
        private bool isOperatingCondition;
        private bool isConstraint;
        private bool isUsedForInterpolation;
        private double rangeMax;
        private double rangeMin;


        /// <summary>
        /// Only data and axis are set; flags start false, numbers start at zero and references
        /// start null, except displayable.
        /// </summary>
        public ScalarPlot(IScalarData data, IYaxis axis)
        {
            source = data;
            yaxis = axis;
        }

        public IScalarData Data
        {
            get { return source; }
            set { source = value; }
        }

        public IScalarData PlotPoints
        {
            get { return plotPoints; }
            set { plotPoints = value; }
        }

        /// <summary>
        /// Virtual so subclasses can supply another axis; the field is protected for the same
        /// reason.
        /// </summary>
        public virtual IYaxis Axis
        {
            get { return yaxis; }
            set { yaxis = value; }
        }

        public bool ShowLimits
        {
            get { return showlimits; }
            set { showlimits = value; }
        }

        public ILimits Limits
        {
            get { return limits; }
            set { limits = value; }
        }

        public bool ShowSnapShot
        {
            get { return showsnapshot; }
            set { showsnapshot = value; }
        }

        public IScalarReference RefPlot
        {
            get { return refplot; }
            set { refplot = value; }
        }

        public bool Displayable
        {
            get { return displayable; }
            set { displayable = value; }
        }

        public PlotExtension SelectorNode
        {
            get { return node; }
            set { node = value; }
        }

        public bool ManualOverride
        {
            get { return manualOverride; }
            set { manualOverride = value; }
        }

        public double ScaleMax
        {
            get { return scaleMax; }
            set { scaleMax = value; }
        }

        public double ScaleMin
        {
            get { return scaleMin; }
            set { scaleMin = value; }
        }

        public bool IsOperatingCondition
        {
            get { return isOperatingCondition; }
            set { isOperatingCondition = value; }
        }

        public bool IsConstraint
        {
            get { return isConstraint; }
            set { isConstraint = value; }
        }

        public bool IsUsedForInterpolation
        {
            get { return isUsedForInterpolation; }
            set { isUsedForInterpolation = value; }
        }

        public double RangeMax
        {
            get { return rangeMax; }
            set { rangeMax = value; }
        }

        public double RangeMin
        {
            get { return rangeMin; }
            set { rangeMin = value; }
        }
    }

    /// <summary>
    /// Holds a reference curve, its tree element and its axis; Show replaces the axis with one
    /// scaled to the reference data's own min and max.
    /// </summary>
    public class ScalarRefence : IScalarReference
    {
        private IYaxis yaxis;
        private IScalarData source;
        private ITreeElement refMeas;

        /// <summary>
        /// The arguments are stored as given, with no checks.
        /// </summary>
        public ScalarRefence(ITreeElement meas, IScalarData data, IYaxis axis)
        {
            source = data;
            yaxis = axis;
            refMeas = meas;
        }

        public ITreeElement ReferenceMeas
        {
            get { return refMeas; }
            set { refMeas = value; }
        }

        public IScalarData ReferenceData
        {
            get { return source; }
            set { source = value; }
        }

        public IYaxis ReferenceSettings
        {
            get { return yaxis; }
            set { yaxis = value; }
        }
    }
}
