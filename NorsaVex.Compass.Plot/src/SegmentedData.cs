/*
 * Turns a table of segment plots, keyed by tree elements, into a chart display and a set of
 * air-gap readouts, and can also build a time trend per sensor. Show first runs CalculateAirGap,
 * which scans each plot's sensor-by-pole value grid for minimum, maximum, average and roundness
 * figures and writes the extreme pole and sensor positions back onto those plots. Show then copies
 * each plot into a new SegDataPlot that carries those positions, and hands the set to a display
 * chosen by the plot mode. The readout getters return the lists from the latest Show. UpdateTrend
 * separately pulls history for each plot and draws one overlay per visible sensor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using NorsaVex.Compass.Extensions;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.LogView;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;


namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Data os a range of values collected from a request or segment
    /// </summary>
    public class SegmentedData
    {
        // This is our handle to the propeties that drive the settings of what we are using
        PlotModel Settings;

        /// <summary>
        /// Keys are tree elements and values are segment plots. Show, CalculateAirGap and
        /// UpdateTrend all read it, and CalculateAirGap writes pole and sensor indices onto its
        /// plots.
        /// </summary>
        Hashtable plotArray;
        /// <summary>
        /// Readout lists are rebuilt by each CalculateAirGap call and are null until then; each
        /// entry's MeasurementIndex is the display number of its plot.
        /// </summary>
        List<ReadOutValue> minReadouts;
        List<ReadOutValue> maxReadouts;
        List<ReadOutValue> avgValues;
        List<ReadOutValue> rrValues;
        List<ReadOutValue> srValues;
        /// <summary>
        /// Left null by the two-argument constructor.
        /// </summary>
        List<PlotPhysicals> plotPhysicalList;
        
        /// <summary>
        /// Holds one entry per physicals item, or a single settings-only entry; UpdateTrend finds
        /// an entry by node key and takes its sensor count from it.
        /// </summary>
        public List<SensorAngles> SensorAnglesList { get; private set; } = new List<SensorAngles>();

        public SegmentedData(PlotModel settings, Hashtable plotArray, List<PlotPhysicals> physList)
        {
            this.Settings = settings;
            this.plotArray = plotArray;
            SensorAnglesList = new List<SensorAngles>();
            this.plotPhysicalList = physList;
            // Builds one SensorAngles per physicals item, in list order.
            foreach (PlotPhysicals pp in physList)
            {
                SensorAnglesList.Add(new SensorAngles(settings, pp));
            }
        }

        public SegmentedData(PlotModel settings, Hashtable plotArray)
        {
            Settings = settings;
            this.plotArray = plotArray;
            SensorAnglesList = new List<SensorAngles>();
            // Without physicals, a single SensorAngles is built from the settings alone.
            SensorAnglesList.Add(new SensorAngles(settings));
        }

        internal Display Show(ChartDriver chartDriver)
        {
            Hashtable sumList = new Hashtable();
            IDictionaryEnumerator myEnum = plotArray.GetEnumerator();
            int cnt = 0;
            bool isPoleNumberClockwise = false;

            // Must run before the loop below, which copies the min/max pole and sensor indices
            // that this call stores on each plot in plotArray.
            CalculateAirGap();

            while (myEnum.MoveNext())
            {
                IScalarPlot newValue = null;
                PlotExtension pe = (PlotExtension)((ITreeElement)myEnum.Key).GetExtension("plot");
                ITreeElement node = (ITreeElement)myEnum.Key;
                List<string> channels = new List<string>();
                // Only the first plotPhysicalList.Count entries reached by the enumerator are
                // turned into plots; later entries are left out of sumList.
                if (plotPhysicalList.Count > cnt)
                {
                    PlotPhysicalsMulti pp = GetProvider(node);
                    if (pp != null)
                    {
                        // The flag is declared outside the loop and is not reset per entry, so an
                        // entry without a matching provider keeps the last value found.
                        isPoleNumberClockwise = pp.PhysicalsX.Physicals.PoleNumberDirection.Equals(LogViewService.RotationDirection.RotationDirectionClockwise);
                        foreach (PhysicalsProvider physProv in pp.PhysicalsProviders)
                        {
                            // Channel names are gathered in provider order, and collection stops
                            // at the first provider without physicals.
                            if (physProv.Physicals == null)
                            {
                                break;
                            }
                            // Providers whose node is not in the element cache add no name, so
                            // channels can be shorter than the provider list.
                            ITreeElement el = TreeElementProvider.GetElementFromCache(physProv.Physicals.NodeKey);
                            if (el != null)
                            {
                                channels.Add(el.NameInTree);
                            }
                        }
                    }

                    if (pe != null)
                    {
                        SegData data = ((ISegPlot)myEnum.Value).SingleSeg.SegData;
                        if (data != null)
                        {
                            // Each entry with data overwrites the shared rotation direction, so
                            // after the loop it reflects the last such entry in enumeration order.
                            // Any direction other than the two named ones maps to NONE.
                            Settings.PlotRotationDirection = data.Direction
                                .Equals(NorsaVex.Compass.WebServiceDef.PlotServer.RotationDirection.Clockwise) ? PlotModel.RotationDirection.clockwise : data.Direction
                                .Equals(NorsaVex.Compass.WebServiceDef.PlotServer.RotationDirection.Counterclockwise) ? PlotModel.RotationDirection.counterclockwise : PlotModel.RotationDirection.NONE;
                                // Both channel axes start from a fixed 0 to 5 scale with the
                                // source plot's units, display number and visibility; ax then
                                // takes the settings of ay through CopyFrom.
                                int min = 0;
                                int max = 5;
                                IYaxis ay = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)myEnum.Value).Axis.Units,
                                    Settings.ScaleMode == PlotModel.ScaleModes.LOG, new ScaleSize(min, max),
                                    ((IScalarPlot)myEnum.Value).Axis.DisplayNumber, Settings.IsPlotVisible(myEnum.Key as ITreeElement));
                                IYaxis ax = Axis.CreateYaxis(pe.MeasType, ((IScalarPlot)myEnum.Value).Axis.Units,
                                    Settings.ScaleMode == PlotModel.ScaleModes.LOG, new ScaleSize(min, max),
                                    ((IScalarPlot)myEnum.Value).Axis.DisplayNumber, Settings.IsPlotVisible(myEnum.Key as ITreeElement));
                                ax.CopyFrom(ay);
                                // The new plot wraps the segment data and inherits limits,
                                // snapshot, reference plot and the pole/sensor extreme indices
                                // that CalculateAirGap just set on the source plot.
                                newValue = new SegDataPlot(new SingleSegData(data), ay, ax);
                                ((SegDataPlot)newValue).SingleSeg.Channels = channels;
                                ((SegDataPlot)newValue).VisibleSensors = Settings.VisibleSensors;
                                newValue.ShowLimits = ((IScalarPlot)myEnum.Value).ShowLimits;
                                newValue.Limits = ((IScalarPlot)myEnum.Value).Limits;
                                ((SegDataPlot)newValue).ShowProfileLimits = ((ISegPlot)myEnum.Value).ShowProfileLimits;
                                ((SegDataPlot)newValue).ArrayLimits = ((ISegPlot)myEnum.Value).ArrayLimits;
                                ((SegDataPlot)newValue).MinPoleIndex = ((ISegPlot)myEnum.Value).MinPoleIndex;
                                ((SegDataPlot)newValue).MaxPoleIndex = ((ISegPlot)myEnum.Value).MaxPoleIndex;
                                ((SegDataPlot)newValue).MinSensorIndex = ((ISegPlot)myEnum.Value).MinSensorIndex;
                                ((SegDataPlot)newValue).MaxSensIndex = ((ISegPlot)myEnum.Value).MaxSensIndex;
                                ((SegDataPlot)newValue).IsPoleNumberClockwise = isPoleNumberClockwise;
                                newValue.ShowSnapShot = ((IScalarPlot)myEnum.Value).ShowSnapShot;
                                newValue.RefPlot = ((IScalarPlot)myEnum.Value).RefPlot;
                                ShowMeasurement sm = GetShowMeasurement(node);
                                if (sm != null)
                                {
                                    // Stored per-measurement scale settings are applied here,
                                    // using the log or linear set according to the new Y axis.
                                    // Without a matching ShowMeasurement, these three values are
                                    // not set here.
                                    newValue.ManualOverride = ay.Log ? sm.ManualOverrideLog : sm.ManualOverrideLin;
                                    newValue.ScaleMax = ay.Log ? sm.ScaleMaxLog : sm.ScaleMaxLin;
                                    newValue.ScaleMin = ay.Log ? sm.ScaleMinLog : sm.ScaleMinLin;
                                }
                                ((ISegPlot)newValue).XChManualOverride = Settings.ScaleXChManually;
                                ((ISegPlot)newValue).XChScaleMax = Settings.ScaleMaxOrbitXCh;
                                ((ISegPlot)newValue).XChScaleMin = Settings.ScaleMinOrbitXCh;

                                // Keys come from enumerating another Hashtable, so they are
                                // distinct and Add does not meet a duplicate.
                                sumList.Add(myEnum.Key, newValue);
                                newValue.Displayable = ((IScalarPlot)myEnum.Value).Displayable;
                            
                        }
                        else
                        {
                            // We did not get any data ... stick a dummy one in to keep things working
                            int disp = ((IScalarPlot)myEnum.Value).Axis.DisplayNumber;
                            // The placeholder keeps the source display number so that it still
                            // fills its slot, but it is hidden and shows no limits.
                            IYaxis axis = new Yaxis() { DisplayNumber = disp };
                            IYaxis axis2 = new Yaxis() { DisplayNumber = disp };
                            newValue = new SegDataPlot(new SingleSegData(new SegData()), axis, axis2);
                            ((SegDataPlot)newValue).SingleSeg.Channels = channels;
                            newValue.ShowLimits = false;
                            newValue.Displayable = false;

                                sumList.Add(myEnum.Key, newValue);
                        }
                    }
                    else
                    {
                        // We did not get any data ... stick a dummy one in to keep things working
                        newValue = new SegDataPlot(new SingleSegData(new SegData()), new Yaxis(), new Yaxis());
                        // Without a plot extension, even the display number is dropped and the
                        // placeholder uses default axes.
                        newValue.ShowLimits = false;

                        sumList.Add(myEnum.Key, newValue);
                        newValue.Displayable = false;
                    }
                    // Counts only entries handled inside the guard, which is what limits
                    // processing to the physicals count.
                    cnt++;
                }
        }

            // No scalar data is passed; the display is fed entirely through the overlays in
            // sumList.
            return UserDisplayInit(sumList, chartDriver, null);
        }

        /// <summary>
        /// Matches the string forms of the X physicals' node key and the element's plot key,
        /// skipping providers that lack them; the first match wins.
        /// </summary>
        private PlotPhysicalsMulti GetProvider(ITreeElement treeNode)
        {
            foreach (PlotPhysicalsMulti pp in this.plotPhysicalList)
            {
                if (pp.PhysicalsX.Physicals != null && pp.PhysicalsX.Physicals.NodeKey != null &&
                        pp.PhysicalsX.Physicals.NodeKey.ToString() == treeNode.PlotKey.ToString())
                {
                    return pp;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the table of plots this data was created from
        /// </summary>
        /// <returns>the table of plots</returns>
        public Hashtable GetPlotArray()
        {
            // Returns the table itself, not a copy.
            return plotArray;
        }

        /// <summary>
        /// Each readout getter returns null until Show has run CalculateAirGap. After that, a list
        /// holds one entry per visible plot with values.
        /// </summary>
        public List<ReadOutValue> GetMax()
        {
            return maxReadouts;
        }

        public List<ReadOutValue> GetMin()
        {
            return minReadouts;
        }

        public List<ReadOutValue> GetAvg()
        {
            return avgValues;
        }

        public List<ReadOutValue> GetRotorRoundness()
        {
            return rrValues;
        }

        public List<ReadOutValue> GetStatorRoundness()
        {
            return srValues;
        }

        /// <summary>
        /// Looks at display indices 0 to Count-1 and finds the plot with each display number. If
        /// that plot's node is visible and it has values, the method treats Values as rows per
        /// sensor and columns per pole, ignoring negative entries. Worked case: rows [3,5,-1] and
        /// [2,7,4] give sensor 1 a min of 3 and a max of 5, so rotor roundness is 2. The overall
        /// min is 2 at sensor 2 pole 1 and the max is 7 at sensor 2 pole 2. Pole-1 values 3 and 2
        /// give stator roundness 1, and the average is (4 + 13/3)/2 ≈ 4.17.
        /// </summary>
        private void CalculateAirGap()
        {
            // New lists on each call, so earlier readouts are discarded.
            minReadouts = new List<ReadOutValue>();
            maxReadouts = new List<ReadOutValue>();
            avgValues = new List<ReadOutValue>();
            rrValues = new List<ReadOutValue>();
            srValues = new List<ReadOutValue>();

            for (int i = 0; i < plotArray.Count; i++)
            {
                // A plot whose display number falls outside 0..Count-1 is never examined, and a
                // display number shared by two plots yields only one of them.
                IDictionaryEnumerator oIdict = GetOverLayFromDisplayIndex(i);
                if (oIdict != null)
                {
                    ISegPlot plot = (ISegPlot)oIdict.Value;
                    if (plot.SingleSeg != null)
                    {
                        SegData segData = plot.SingleSeg.SegData;
                        ITreeElement node = (ITreeElement)oIdict.Key;
                        if (Settings.IsPlotVisible(node))
                        {
                            // Supplies the unit stored on every readout of this plot.
                            PhysicalsProvider pp = new PhysicalsProvider(node);
                            if (segData != null && segData.Values != null)
                            {
                                int poleNoOfMax = 1;
                                int poleNoOfMin = 1;
                                int sensorNoOfMax = 1;
                                int sensorNoOfMin = 1;
                                // With these starting values, a plot with no non-negative value
                                // reports a min of int.MaxValue and a max of 0, at pole 1 and
                                // sensor 1.
                                float min = int.MaxValue;
                                float max = 0.0f;
                                float rotMaxForThisSensor = 0;
                                float rr;
                                for (int sensorNo = 0; sensorNo < segData.Values.Length; sensorNo++)
                                {
                                    float mn;
                                    int poleNoMin;
                                    float mx;
                                    int poleNoMax;
                                    // Sensor and pole numbers are 1-based, while sensorNo is the
                                    // 0-based row.
                                    int sensorIdx = sensorNo + 1;

                                    this.GetAGMin_S(sensorIdx, segData, out mn, out poleNoMin);
                                    this.GetAGMax_S(sensorIdx, segData, out mx, out poleNoMax);

                                    // Rotor roundness uses only the first sensor's spread across
                                    // poles, giving one value per plot.
                                    if (sensorIdx == 1)
                                    {
                                        // Save rotor round for sensor 1
                                        rotMaxForThisSensor = mx - mn;
                                        rrValues.Add(new ReadOutValue { Value = rotMaxForThisSensor, Unit = pp.Physicals.Unit, MeasurementIndex = i });
                                    }

                                    // Strict comparisons keep the earlier sensor when two sensors
                                    // tie.
                                    if (mn < min)
                                    {
                                        min = mn;
                                        poleNoOfMin = poleNoMin;
                                        sensorNoOfMin = sensorIdx;
                                    }

                                    if (mx > max)
                                    {
                                        max = mx;
                                        poleNoOfMax = poleNoMax;
                                        sensorNoOfMax = sensorIdx;
                                    }
                                }

                                // Written back onto the source plot so that Show can copy them to
                                // the displayed plot.
                                plot.MinPoleIndex = poleNoOfMin;
                                plot.MaxPoleIndex = poleNoOfMax;
                                plot.MinSensorIndex = sensorNoOfMin;
                                plot.MaxSensIndex = sensorNoOfMax;

                                float avg;
                                this.GetAGAvg(segData, out avg);

                                minReadouts.Add(new ReadOutValue { PoleNo = poleNoOfMin, SensorNo = sensorNoOfMin, Value = min, Unit = pp.Physicals.Unit, MeasurementIndex = i });
                                maxReadouts.Add(new ReadOutValue { PoleNo = poleNoOfMax, SensorNo = sensorNoOfMax, Value = max, Unit = pp.Physicals.Unit, MeasurementIndex = i });
                                avgValues.Add(new ReadOutValue { Value = avg, Unit = pp.Physicals.Unit, MeasurementIndex = i });

                                float mnSr;
                                int poleMn;
                                // Stator roundness is the spread of pole 1 across all sensors.
                                this.GetAGMin_P(1, segData, out mnSr, out poleMn);
                                float mxSr;
                                int poleMx;
                                this.GetAGMax_P(1, segData, out mxSr, out poleMx);
                                rr = mxSr - mnSr;
                                srValues.Add(new ReadOutValue { Value = rr, Unit = pp.Physicals.Unit, MeasurementIndex = i });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the enumerator itself, positioned on the match, so the caller reads Key and
        /// Value from it. Hashtable order is not defined, so with duplicate display numbers any
        /// matching entry may be the one returned.
        /// </summary>
        private IDictionaryEnumerator GetOverLayFromDisplayIndex(int index)
        {
            IDictionaryEnumerator myEnum = plotArray.GetEnumerator();
            myEnum.Reset();
            while (myEnum.MoveNext())
            {
                if (((IScalarPlot)myEnum.Value).Axis.DisplayNumber == index)
                {
                    return myEnum;
                }
            }
            return null;
        }

        /// <summary>
        /// Averages each sensor's non-negative values, then averages those per-sensor means, so
        /// every sensor counts equally whatever number of values it kept.
        /// </summary>
        private void GetAGAvg(SegData segData, out float avg)
        {
            avg = 0;
            foreach (var st in segData.Values)
            {
                float sum = 0;
                int allowedValues = 0;
                foreach (float flVal in st)
                {
                    if (!(flVal < 0))
                    {
                        sum += flVal;
                        allowedValues++;
                    }
                }
                sum /= allowedValues;
                avg += sum;
            }
            avg = avg / segData.Values.Length;
        }

        /// <summary>
        /// Get maximum value and corresponding sensor number for Pole
        /// </summary>
        private void GetAGMax_P(int poleMax, SegData segData, out float max, out int sensorMax)
        {
            // Scans one pole column across the sensor rows; because max starts at 0, only positive
            // values move it. The counter i advances only on non-negative entries, so sensorMax is
            // a position among the rows whose entry is non-negative.
            max = 0;
            sensorMax = 1;
            int i = 0;
            if (segData.Values == null)
            {
                return;
            }

            foreach (float[] vals in segData.Values)
            {
                if (!(vals[poleMax - 1] < 0))
                {
                    if (vals[poleMax - 1] > max)
                    {
                        max = vals[poleMax - 1];
                        sensorMax = i + 1;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Get minimum value and corresponding sensor number for Pole
        /// </summary>
        private void GetAGMin_P(int poleNo, SegData segData, out float min, out int sensorMin)
        {
            // min starts at int.MaxValue so that any non-negative entry replaces it; the sensor
            // number is counted the same way as in GetAGMax_P.
            min = int.MaxValue;
            sensorMin = 1;
            int i = 0;
            if (segData.Values == null)
            {
                return;
            }
            foreach (float[] vals in segData.Values)
            {
                if (!(vals[poleNo - 1] < 0))
                {
                    if (vals[poleNo - 1] < min)
                    {
                        min = vals[poleNo - 1];
                        sensorMin = i + 1;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Get minimum value and corresponding pole number for the selected sensor
        /// </summary>
        private void GetAGMin_S(int sensorNo, SegData segData, out float min, out int poleMin)
        {
            min = int.MaxValue;
            poleMin = 1;
            // A sensor number beyond the row count leaves the defaults of int.MaxValue and pole 1.
            if (segData.Values != null && sensorNo - 1 < segData.Values.Length)
            {
                float[] vals = segData.Values[sensorNo - 1];
                for (int i = 0; i < vals.Length; i++)
                {
                    // The strict comparison keeps the lowest pole number on ties.
                    if (vals[i] >= 0 && vals[i] < min)
                    {
                        min = vals[i];
                        poleMin = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Get maximum value and corresponding pole number for the selected sensor
        /// </summary>
        private void GetAGMax_S(int sensorIdx, SegData segData, out float max, out int poleMax)
        {
            max = 0;
            poleMax = 1;
            // An out-of-range sensor leaves max at 0 and pole 1; because max starts at 0, a row of
            // zeros also reports pole 1.
            if (segData.Values != null && sensorIdx - 1 < segData.Values.Length)
            {
                float[] vals = segData.Values[sensorIdx - 1];
                for (int i = 0; i < vals.Length; i++)
                {
                    if (vals[i] >= 0 && vals[i] > max)
                    {
                        max = vals[i];
                        poleMax = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Matches on PlotKey with ==, whereas FindShowMeasurement compares string forms.
        /// </summary>
        private ShowMeasurement GetShowMeasurement(ITreeElement treeNode)
        {
            foreach (ShowMeasurement sm in Settings.ShowMeasurements)
            {
                if (sm.Measurement.PlotKey == treeNode.PlotKey)
                {
                    return sm;
                }
            }
            return null;
        }

        private Display UserDisplayInit(Hashtable sumList, ChartDriver driver, IScalarData data)
        {
            Display display = null;
            // The cursor position becomes an integer index through Convert.ToInt32, which rounds
            // halves to even, so 2.5 becomes 2.
            int n = Convert.ToInt32(Settings.CursorXValue);
            // All four display types take an index X axis of PlotResolution points, the sensor
            // angles and the cursor index; the profile and blade displays also take the
            // stator-profile flag.
            switch (Settings.PlotMode)
            {
                case PlotModel.PlotModes.PROFILE:
                    display = new ProfileDisplay(driver, data, Axis.CreateXaxis(Xtype.INDEX, Settings.PlotResolution), this.SensorAnglesList, n)
                    {
                        ShowStator = Settings.ShowStatorProfile
                    };
                    break;
                case PlotModel.PlotModes.BLADE:
                    display = new BladeTipDisplay(driver, data, Axis.CreateXaxis(Xtype.INDEX, Settings.PlotResolution), this.SensorAnglesList, n)
                    {
                        ShowStator = Settings.ShowStatorProfile
                    };
                    break;
                case PlotModel.PlotModes.MFDATA:
                    display = new MfDisplay(driver, data, Axis.CreateXaxis(Xtype.INDEX, Settings.PlotResolution), this.SensorAnglesList, n);
                    break;
                case PlotModel.PlotModes.TEMPERATURE:
                    display = new TemperatureDisplay(driver, data, Axis.CreateXaxis(Xtype.INDEX, Settings.PlotResolution), this.SensorAnglesList, n);
                    break;
            }

            IDictionaryEnumerator myEnum = sumList.GetEnumerator();

            while (myEnum.MoveNext())
            {
                // Each overlay is added under its tree-element key.
                display?.OverlayAdd(myEnum.Key, (ISegPlot)myEnum.Value);
            }

            ((ProfileDisplay)display).PlotMode = Settings.XYPlotMode;
            // Drawing is requested only after every overlay and the XY mode are in place.
            display.Refresh();

            return display;
        }

        #region trend
        /// <summary>
        /// Builds a time trend of one pole, with selectedPole 1-based, for each sensor of each
        /// visible measurement. Each plot's history is fetched from the request and filtered to the
        /// time window set by the delta start and end times. Each sensor that has points becomes
        /// one overlay. Exceptions are shown in a message box and logged, and they do not
        /// propagate.
        /// </summary>
        public void UpdateTrend(ChartDriver trendDriver, int selectedPole, PlotDataRequest plotRequest)
        {
            try
            {
                ArrayList overlayList = new ArrayList();  // list of ScalarPlots
                // Point count for a calendar-time axis, which also sets the bucket width below.
                int points = PlotDisplay.Resolution(Xtype.CALENDER_TIME_DELTA);
                ScalarDataWrapper overLayData =
                new ScalarDataWrapper(new EmptyCollection());
                overLayData.List = new ArrayList();

                // This empty wrapper remains the display's base data only if no overlay replaces
                // it.
                overLayData.MaxX = Settings.DeltaUnixEndTime;
                overLayData.MinX = Settings.DeltaUnixStartTime;

                IDictionaryEnumerator myEnum = plotArray.GetEnumerator();

            

                int index = 0;
                while (myEnum.MoveNext())
                {

                    ISegPlot seg = (ISegPlot)myEnum.Value;
                    // Plots without history are skipped and do not advance index.
                    ISegDataList segDataList = plotRequest.GetSegHistoryData(seg.SingleSeg);
                    if (segDataList == null)
                    {
                        continue;
                    }
                   
                    MeasurementPhysicalsEx phys = seg.Axis.Units;
                  
                    ITreeElement node = (ITreeElement)myEnum.Key;


                    ShowMeasurement sm = FindShowMeasurement(node);
                    PlotExtension pe = (PlotExtension)node.GetExtension("plot");
                    SensorAngles sa = FindSensorAngle(node);
                    if (sa == null)
                    {
                        continue;
                    }
                    // The number of angles sets how many sensor rows are read from each segment.
                    double[] angles = sa.TryGetSensorAngles();
                    if (sm.Visible == false || angles == null)
                    {
                        continue;
                    }
                    for (int sens = 0; sens < angles.Length; sens++)
                    {
                        ArrayList data = new ArrayList();
                        for (int i = 0; i < segDataList.Count; i++)
                        {

                            SegData segData = segDataList[i].SegData;
                            if (segData != null)
                            {
                                // Both bounds are exclusive, so a sample stamped exactly at the
                                // start or end time is dropped.
                                if (Settings.DeltaUnixStartTime < segData.TimeStamp
                                    && segData.TimeStamp < Settings.DeltaUnixEndTime)
                                {
                                    // For each sample, a row shorter than selectedPole is skipped;
                                    // otherwise the value is taken from index selectedPole - 1.
                                    if (segData.Values[sens].Length >= selectedPole)
                                    {

                                        MeasurementValue v1 = new MeasurementValue(segData.Values[sens][selectedPole - 1]);
                                        double timeValue = double.NaN;
                                        if (segData.TimeStamp != null)
                                        {
                                            timeValue = (double)segData.TimeStamp;
                                        }
                                        // The single value is passed for all three value
                                        // arguments.
                                        DefaultScalarPoint point = new DefaultScalarPoint(timeValue, v1, v1, v1);
                                        data.Add(point);
                                    }
                                }
                            }
                        }

                        if (data.Count != 0)
                        {
                            ScalarDataWrapper overlayData =
                        new ScalarDataWrapper(new EmptyCollection());
                            overlayData = new ScalarDataWrapper(new EmptyCollection());

                            overlayData.MaxX = Settings.DeltaUnixEndTime;
                            overlayData.MinX = Settings.DeltaUnixStartTime;

                            // Bucket width in time units per point; for example, a span of 3600
                            // with 360 points gives 10.
                            overlayData.XResolution = (overlayData.MaxX - overlayData.MinX) / points;
                            overlayData.List = data;
                            // Supplies the automatic Y range used when no manual linear scale is
                            // set.
                            MinMaxComputer minMax = new MinMaxComputer(overlayData);

                            // While index is 0, that is, for the first measurement that gets past
                            // the skips, each sensor with points replaces the base data. The last
                            // such sensor's data therefore sets the display's X range.
                            if (index == 0)
                            {
                                overLayData = overlayData;
                            }

                            // Only sensors listed in VisibleSensors for this measurement get an
                            // overlay.
                            SensorInfo si = GetSensorInfo(node, sens);
                            if (si != null)
                            {
                                IYaxis ay;
                                // The manual choice reads the linear flag and limits; otherwise
                                // the range is the data's min and max.
                                if (sm.ManualOverrideLin)
                                {
                                    ay = Axis.CreateYaxis(pe?.MeasType, phys, Settings.ScaleMode == PlotModel.ScaleModes.LOG,
                                        new ScaleSize(sm.ScaleMinLin, sm.ScaleMaxLin), sens, true);
                                }
                                else
                                {
                                    ay = Axis.CreateYaxis(pe?.MeasType, phys, Settings.ScaleMode == PlotModel.ScaleModes.LOG,
                                        new ScaleSize((float)minMax.MinValue, (float)minMax.MaxValue), sens, true);
                                }
                                // Display numbers run 0, 1, 2 in the order that overlays are
                                // added.
                                ay.DisplayNumber = overlayList.Count;
                                ScalarPlot overlayPlot = new ScalarPlot(overlayData, ay)
                                {
                                    Displayable = true
                                };
                                overlayPlot.Axis.CurveColor = si.ItemColor;

                                overlayList.Add(overlayPlot);
                            }
                        }
                    }
                    index++;

                }

                Display display =
                    new OverLayDisplay(trendDriver, overLayData, Axis.CreateXaxis(Xtype.CALENDER_TIME_DELTA, points), PlotModel.SmoothType.STEP);

                // The request time is the end of the delta window.
                display.RequestTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.ToDateTime(Settings.DeltaUnixEndTime);

                // Zooms to the base data's X range, which is the delta window.
                display.Zoom(overLayData.MinX, overLayData.MaxX);

                foreach (ScalarPlot overlayPlot in overlayList)
                {
                    // Each plot serves as its own overlay key.
                    display.OverlayAdd(overlayPlot, overlayPlot);
                }

                                display.Refresh();
            }

            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                log.Error(string.Format("Updating trend plot exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Matches on the measurement key string and on the sensor index as a string, so sensor 0
        /// matches SensorIndex "0". Returns null when there are no visible sensors or no
        /// ShowMeasurement exists for the element.
        /// </summary>
        private SensorInfo GetSensorInfo(ITreeElement measElement, int i)
        {
            if (Settings.VisibleSensors == null)
            {
                return null;
            }
            if (this.FindShowMeasurement(measElement) == null)
            {
                return null;
            }
            foreach (SensorInfo si in Settings.VisibleSensors)
            {
                if (si.MeasurementKey == measElement.PlotKey.ToString() && si.SensorIndex == i.ToString())
                {
                    return si;
                }
            }
            return null;
        }

        private ShowMeasurement FindShowMeasurement(ITreeElement measElement)
        {
            foreach (ShowMeasurement sm in Settings.ShowMeasurements)
            {
                if (sm.Measurement.PlotKey.ToString() == measElement.PlotKey.ToString())
                {
                    return sm;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the basic provider's node key with the element's plot key, passing over entries
        /// that have no provider or physicals.
        /// </summary>
        private SensorAngles FindSensorAngle(ITreeElement element)
        {
            foreach (SensorAngles angle in this.SensorAnglesList)
            {
                PhysicalsProvider prov = angle.GetBasicProvider();
                if (prov != null && prov.Physicals != null && prov.Physicals.NodeKey.Equals(element.PlotKey))
                {
                    return angle;
                }
            }
            return null;
        }


        #endregion trend

        /// <summary>
        /// Logger used by the trend error handler.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SegmentedData));

    }

    /// <summary>
    /// Object to hold data values
    /// </summary>
    public class ReadOutValue
    {
        // used to service get min max avg
        public int PoleNo { get; set; }
        // used to service get min max avg
        public int SensorNo { get; set; }

        /// <summary>
        /// Holds a min, max, average or roundness figure, depending on which list contains the
        /// entry.
        /// </summary>
        public float Value { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Display number of the plot the value came from.
        /// </summary>
        public int MeasurementIndex { get; set; }
    }
}
