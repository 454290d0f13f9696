/*
 * Builds an orbit display from a Hashtable that maps tree elements to scalar plots. Both Show
 * overloads walk the table and turn each entry into a new OrbitPlot. A loaded entry gets y axes
 * scaled from its data's min and max, per-measurement manual scaling and the model's X-channel
 * scaling; an unloaded one becomes an empty, non-displayable placeholder. UserDisplayInit then
 * picks a single or multiple dual-time display and adds every plot as an overlay. The tracking
 * overload first clones the table into filteredArray and, when a harmonic is selected, replaces
 * the X and Y samples of dual-time data with filtered ones, which GetPlotArray then returns.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;


namespace NorsaVex.Compass.Plot
{

    /// <summary>
    /// This class is responsible for creating an orbit with given data.
    /// </summary>
    public class OrbitData
    {

        /// <summary>
        /// Shared plot model: read for scale mode, visibility, X-channel scaling and harmonic, and
        /// written by UserDisplayInit, which may change VsMode and PlotMode.
        /// </summary>
        PlotModel Settings;
        /// <summary>
        /// Source table: keys are ITreeElement nodes, values are the caller's plots; it is set only
        /// by the constructors.
        /// </summary>
        Hashtable plotArray;
        /// <summary>
        /// Clones of plotArray, rebuilt by each call of the tracking Show and filtered there when a
        /// harmonic is on; null until that Show has run.
        /// </summary>
        Hashtable filteredArray;
        /// <summary>
        /// Handed to whichever display UserDisplayInit creates.
        /// </summary>
        public SensorAngles OrbitSensorAngles { get; private set; }
        /// <summary>
        /// Sensor angles here are built from both the settings and the physical data.
        /// </summary>
        public OrbitData(PlotModel settings, Hashtable plotArray, PlotPhysicals phys)
        {
            this.Settings = settings; 
            this.plotArray = plotArray;

            this.OrbitSensorAngles = new SensorAngles(settings, phys);
        }

        /// <summary>
        /// Same as the other constructor, but the sensor angles come from the settings alone.
        /// </summary>
        public OrbitData(PlotModel settings, Hashtable plotArray)
        {
            this.Settings = settings; 
            this.plotArray = plotArray;

            this.OrbitSensorAngles = new SensorAngles(settings);
        }

        /// <summary>
        /// Builds the display from plotArray as it stands, with no harmonic filtering; data goes to
        /// the display unchanged.
        /// </summary>
        public Display Show(ChartDriver driver, IScalarData data, IScalarDataList dutdata)
        {
            Hashtable sumList = new Hashtable();
            MinMaxComputer minMax;
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IScalarPlot sum = null;
                // Only elements with a "plot" extension get a real orbit; the rest fall to the
                // last branch.
                PlotExtension pe = (PlotExtension)((ITreeElement)enumerator.Key).GetExtension("plot");
                ITreeElement treeNode = (ITreeElement)enumerator.Key;
                if (pe != null)
                {
                    // Plots whose data is null or not loaded get an empty placeholder below, as
                    // in the second Show, so the display still finds an overlay for each display
                    // number.
                    IScalarData plotData = ((IScalarPlot)enumerator.Value).Data;
                    if (plotData != null && plotData.IsLoaded)
                    {
                        // This min and max scale both y axes and feed the Displayable check below.
                        minMax = new MinMaxComputer(((IScalarPlot)enumerator.Value).Data);

                        // Both axes come from identical arguments and CopyFrom then aligns yAxis
                        // with yAxisTemp; yAxisTemp's Log flag later picks log or linear manual
                        // scaling.
                        IYaxis yAxisTemp = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(minMax.MinValue, minMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                        IYaxis yAxis = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(minMax.MinValue, minMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                        yAxis.CopyFrom(yAxisTemp);

                        sum = new OrbitPlot(((IScalarPlot)enumerator.Value).Data, yAxisTemp, yAxis);
                        sum.ShowLimits = ((IScalarPlot)enumerator.Value).ShowLimits;
                        // Reference data gets its own MinMaxComputer and axis, so the reference
                        // trace is scaled from its own range, independent of the measurement axis.
                        sum.Limits = ((IScalarPlot)enumerator.Value).Limits;
                        sum.ShowSnapShot = ((IScalarPlot)enumerator.Value).ShowSnapShot;
                        sum.RefPlot = ((IScalarPlot)enumerator.Value).RefPlot;
                        
                        if (sum.RefPlot != null)
                        {
                            MinMaxComputer refMinMax = new MinMaxComputer(sum.RefPlot.ReferenceData);
                            IYaxis refYaxis = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(refMinMax.MinValue, refMinMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                            sum.RefPlot.ReferenceSettings = refYaxis;
                        }

                        // Example: when yAxisTemp.Log is true the log trio (ManualOverrideLog,
                        // ScaleMaxLog, ScaleMinLog) is used, otherwise the Lin trio; with no
                        // matching ShowMeasurement these three stay at whatever OrbitPlot holds by
                        // default.
                        ShowMeasurement showMeas = GetShowMeasurement(treeNode);
                        if (showMeas != null)
                        {
                            sum.ManualOverride = (yAxisTemp.Log) ? showMeas.ManualOverrideLog : showMeas.ManualOverrideLin;
                            sum.ScaleMax = (yAxisTemp.Log) ? showMeas.ScaleMaxLog : showMeas.ScaleMaxLin;
                            sum.ScaleMin = (yAxisTemp.Log) ? showMeas.ScaleMinLog : showMeas.ScaleMinLin;
                        }

                        ((IOrbitPlot)sum).XChManualOverride = Settings.ScaleXChManually;
                        ((IOrbitPlot)sum).XChScaleMax = Settings.ScaleMaxOrbitXCh;
                        ((IOrbitPlot)sum).XChScaleMin = Settings.ScaleMinOrbitXCh;

                        // Keys come straight from plotArray's keys, which are unique, so Add
                        // cannot meet a duplicate here.
                        sumList.Add(enumerator.Key, sum);

                        // The Invalid checks test the measurement range, also when a reference
                        // plot exists.
                        if (!((IScalarPlot)enumerator.Value).Displayable || minMax.MinValue.Invalid || minMax.MaxValue.Invalid)
                        {
                            sum.Displayable = false;
                        }
                        else
                        {
                            sum.Displayable = true;
                        }
                    }
                    else
                    {
                        // Add empty plot
                        int axisDispNumber = ((IScalarPlot)enumerator.Value).Axis.DisplayNumber;
                        // Keeps the source axis display number; the data is an EmptyCollection,
                        // with limits and display both off.
                        sum = new OrbitPlot(new EmptyCollection(), new Yaxis() { DisplayNumber = axisDispNumber }, new Yaxis() { DisplayNumber = axisDispNumber });
                        sum.ShowLimits = false;
                        sum.Displayable = false;
                        sumList.Add(enumerator.Key, sum);
                    }
                }
                else
                {
                    // Elements without a plot extension get default Yaxis objects, with no display
                    // number copied, unlike the placeholder above.
                    sum = new OrbitPlot(new EmptyCollection(), new Yaxis(), new Yaxis());
                    sum.ShowLimits = false;
                    sumList.Add(enumerator.Key, sum);
                    sum.Displayable = false;
                }
            }

            // The x axis is tach-based only when dutdata exists and reports tracking; a null
            // dutdata gives a time axis.
            return UserDisplayInit(sumList, driver, data, dutdata != null && dutdata.IsTracking);
        }
        /// <summary>
        /// Tracking overload: rebuilds filteredArray on every call and passes null as the display's
        /// data.
        /// </summary>
        public Display Show(ChartDriver driver, bool isTracking)
        {
            Hashtable sumList = new Hashtable();
            filteredArray = new Hashtable();
            MinMaxComputer minMax;

            foreach(ITreeElement key in plotArray.Keys)
            {
                // Values must be OrbitPlot here, since this cast throws InvalidCastException
                // otherwise, while the first Show only needs IScalarPlot.
                OrbitPlot plot = (OrbitPlot)plotArray[key];
                filteredArray.Add(key, plot.Clone());
            }

            // Calculate harmonic filtered orbit
            if(Settings.AnalyzerLightPlotModel.Harmonic > AnalyzerLightPlotModel.Harmonics.Off)
            {
                // Runs only for a harmonic above Off; the loop below then builds plots from the
                // filtered samples.
                CalculateFilteredOrbit(filteredArray);
            }

            // From here the steps match the first Show, but read filteredArray instead of
            // plotArray.
            IDictionaryEnumerator enumerator = filteredArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IScalarPlot sum = null;
                PlotExtension pe = (PlotExtension)((ITreeElement)enumerator.Key).GetExtension("plot");
                ITreeElement treeNode = (ITreeElement)enumerator.Key;
                if (pe != null)
                {
                    IScalarData data = ((IScalarPlot)enumerator.Value).Data;
                    if (data != null && data.IsLoaded)
                    {
                        minMax = new MinMaxComputer(((IScalarPlot)enumerator.Value).Data);

                        IYaxis yAxisTemp = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(minMax.MinValue, minMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                        IYaxis yAxis = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(minMax.MinValue, minMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                        yAxis.CopyFrom(yAxisTemp);

                        sum = new OrbitPlot(((IScalarPlot)enumerator.Value).Data, yAxisTemp, yAxis);
                        sum.ShowLimits = ((IScalarPlot)enumerator.Value).ShowLimits;
                        sum.Limits = ((IScalarPlot)enumerator.Value).Limits;
                        sum.ShowSnapShot = ((IScalarPlot)enumerator.Value).ShowSnapShot;
                        sum.RefPlot = ((IScalarPlot)enumerator.Value).RefPlot;

                        if (sum.RefPlot != null)
                        {
                            MinMaxComputer refMinMax = new MinMaxComputer(sum.RefPlot.ReferenceData);
                            IYaxis refYaxis = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)enumerator.Value).Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogLog, new ScaleSize(refMinMax.MinValue, refMinMax.MaxValue), ((IScalarPlot)enumerator.Value).Axis.DisplayNumber, Common.Extensions.IsPlotVisible(Settings, enumerator.Key as ITreeElement));
                            sum.RefPlot.ReferenceSettings = refYaxis;
                        }

                        ShowMeasurement showMeas = GetShowMeasurement(treeNode);
                        if (showMeas != null)
                        {
                            sum.ManualOverride = (yAxisTemp.Log) ? showMeas.ManualOverrideLog : showMeas.ManualOverrideLin;
                            sum.ScaleMax = (yAxisTemp.Log) ? showMeas.ScaleMaxLog : showMeas.ScaleMaxLin;
                            sum.ScaleMin = (yAxisTemp.Log) ? showMeas.ScaleMinLog : showMeas.ScaleMinLin;
                        }

                        ((IOrbitPlot)sum).XChManualOverride = Settings.ScaleXChManually;
                        ((IOrbitPlot)sum).XChScaleMax = Settings.ScaleMaxOrbitXCh;
                        ((IOrbitPlot)sum).XChScaleMin = Settings.ScaleMinOrbitXCh;

                        sumList.Add(enumerator.Key, sum);

                        if (!((IScalarPlot)enumerator.Value).Displayable
                            || minMax.MinValue.Invalid || minMax.MaxValue.Invalid)
                        {
                            sum.Displayable = false;
                        }
                        else
                        {
                            sum.Displayable = true;
                        }
                    }
                    else
                    {
                        // Add empty plot
                        int axisDispNumber = ((IScalarPlot)enumerator.Value).Axis.DisplayNumber; 
                        sum = new OrbitPlot(new EmptyCollection(), new Yaxis() { DisplayNumber = axisDispNumber }, new Yaxis() { DisplayNumber = axisDispNumber });
                        sum.ShowLimits = false;
                        sum.Displayable = false;
                        sumList.Add(enumerator.Key, sum);
                    }
                }
                else
                {
                    sum = new OrbitPlot(new EmptyCollection(), new Yaxis(), new Yaxis());
                    sum.ShowLimits = false;
                    sumList.Add(enumerator.Key, sum);
                    sum.Displayable = false;
                }
            } 
            // Tracking is passed straight through from the caller.
            return UserDisplayInit(sumList, driver, null, isTracking);
        }

        /// <summary>
        /// Returns filteredArray whenever the harmonic is not Off, and that is null if the tracking
        /// Show has not run yet.
        /// </summary>
        public Hashtable GetPlotArray()
        {
            if(Settings.AnalyzerLightPlotModel.Harmonic != AnalyzerLightPlotModel.Harmonics.Off)
            {
                return filteredArray;
            }
            return plotArray;
        }

        /// <summary>
        /// Rewrites the samples of each loaded DualTime entry in calcArray; other data types and
        /// elements without a plot extension are skipped.
        /// </summary>
        private void CalculateFilteredOrbit(Hashtable calcArray)
        {
            OrbitCalculator orbitCalculator;

            IDictionaryEnumerator enumerator = calcArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                PlotExtension pe = (PlotExtension)((ITreeElement)enumerator.Key).GetExtension("plot");
                if (pe != null)
                {
                    IScalarData data = ((IScalarPlot)enumerator.Value).Data;
                    if (data != null && data.IsLoaded && data is DualTime)
                    {
                        // Create temporary dut objects for array
                        IList dutListX = new ArrayList();
                        IList dutListY = new ArrayList();

                        NorsaVex.Compass.WebServiceDef.PlotServer.Dut temp = ((DualTime)data).GetDut();
                        // Copies X and Y pairwise up to X's length, so Y must hold at least as
                        // many samples as X.
                        for (int i = 0; i < temp.X.Length; i++)
                        {
                            dutListX.Add(temp.X[i]);
                            dutListY.Add(temp.Y[i]);
                        }
                        // Do the filtered time orbit call
                        orbitCalculator = new OrbitCalculator();
                        // The harmonic enum value is passed as an int, with the time span taken
                        // from the same Dut; a new calculator is made for each entry.
                        NorsaVex.Compass.WebServiceDef.PlotServer.Dut filtered = orbitCalculator.GetFilteredDut(dutListX, dutListY, temp.timeSpan, (int)Settings.AnalyzerLightPlotModel.Harmonic);
                        // The filtered arrays replace X and Y on the Dut object that GetDut
                        // returned; the DualTime itself is not reassigned.
                        temp.X = filtered.X;
                        temp.Y = filtered.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first ShowMeasurement whose PlotKey matches the node, or
        /// null when none does.
        /// </summary>
        private ShowMeasurement GetShowMeasurement(ITreeElement treeNode)
        {
            foreach (ShowMeasurement showMeas in Settings.ShowMeasurements)
            {
                if (showMeas.Measurement.PlotKey == treeNode.PlotKey)
                    return showMeas;
            }

            return null;
        }


        /// <summary>
        /// Reads ShowMeasurements[0], so at least one entry is required; that first entry decides
        /// the mode changes below.
        /// </summary>
        private Display UserDisplayInit(Hashtable sumList, ChartDriver driver, IScalarData data, bool tracking)
        {
            IDictionaryEnumerator enumerator;
            Display d = null;

            // Tracking puts tach on the x axis, otherwise time.
            Xtype XTYPE = tracking ? Xtype.TachH : Xtype.TimeH;

            // The "No bearing.." node corresponds to Node type Module
            if (Settings.ShowMeasurements[0].Measurement.Id.Measurement == null && Settings.ShowMeasurements[0].Measurement.Type == NodeType.Module)
            {
                // A module node with no measurement forces both vsTime and SortOrbit.
                Settings.VsMode = PlotModel.VsModes.vsTime;
                Settings.PlotMode = PlotModel.PlotModes.SortOrbit;
            }
            else if (Settings.ShowMeasurements[0].Measurement.Id.Measurement != null && Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.MeasNameEnum == MeasName.SortOrbitML)
            {
                // A SortOrbitML first measurement forces vsTime but leaves PlotMode as it was.
                Settings.VsMode = PlotModel.VsModes.vsTime;
            }


            // Checked after the mode changes above, so a SortOrbit set there always gives a
            // DualTimeDisplay; only OrbitMultiple gets the multi display.
            d = (Settings.PlotMode.Equals(PlotModel.PlotModes.OrbitMultiple))
                ? new DualTimeMultiDisplay(driver, data, Axis.CreateXaxis(XTYPE, Settings.PlotResolution), OrbitSensorAngles)
                : (Display)new DualTimeDisplay(driver, data, Axis.CreateXaxis(XTYPE, Settings.PlotResolution), OrbitSensorAngles);

            enumerator = sumList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Overlays are added in Hashtable enumeration order, which is unspecified and need
                // not match the order entries went into the table.
                d.OverlayAdd(enumerator.Key as ITreeElement, (IScalarPlot)enumerator.Value);
            }

            // Refresh runs once, after every overlay is in.
            d.Refresh();
            return d;
        }
    }

}
