/*
 * Rebuilds scalar plots whose values are restricted by operating-condition ranges, places them in
 * a Campbell or polar display, and writes scalar, machine-state and spectrum-history data to a CSV
 * file chosen in a save dialog. ConstrainedTimeData.Show makes two passes over one plot table. The
 * first pass feeds a ConstraintComputer with operating conditions and plain measurements. The
 * second builds new plots, some over the computer's constrained output, and hands them to
 * UserDisplayInit. DataExport reads the plot table and a built display, lays out header rows and
 * data rows with the current culture's list separator, and passes the text to SaveCSVFile, which
 * writes it through FileWR.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.Displays;
using CommonDataModelModel = NorsaVex.Compass.CommonDataModel.Model;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Turns a table of loaded plots into a display whose measurements are filtered by the
	/// operating conditions marked in that table; Show is the only entry point.
	/// </summary>
	public class ConstrainedTimeData
	{
		#region Global field variables
		/// <summary>
		/// Keys are read as ITreeElement and values as IScalarPlot; the table passed in is kept by
		/// reference and is walked twice by Show.
		/// </summary>
		private Hashtable plotArray;
		private PlotModel settings;
		/// <summary>
		/// Written by Show and read by UserDisplayInit, so UserDisplayInit relies on Show having
		/// set it first.
		/// </summary>
		private DateTime reqTime;
		#endregion

		public ConstrainedTimeData(PlotModel settings, Hashtable plotArray)
		{
			this.plotArray = plotArray;
			this.settings = settings;
		}

		/// <summary>
		/// Returns the display from UserDisplayInit, which is null for plot modes other than
		/// Campbell and polar; timeDiff is only handed to the ConstraintComputer.
		/// </summary>
		public Plot.Displays.Display Show(ChartDriver driver, IScalarData plotData, DateTime requesttime, double timeDiff)
		{
			Hashtable sumList = new Hashtable();
			reqTime = requesttime;

			// Must be fully fed in the first loop before GetConstrainedMeasurement is called in
			// the second.
			ConstraintComputer mainComputer = new ConstraintComputer(timeDiff);
			IDictionaryEnumerator enu = plotArray.GetEnumerator();

			while(enu.MoveNext())
			{
				ITreeElement measNode = enu.Key as ITreeElement;
				PlotExtension plotExt = measNode.GetExtension(ExtendableExtensions.Plot) as PlotExtension;

                //Do not add measurements without plot extension or if no data is loaded
                if (plotExt != null && ((IScalarPlot)enu.Value).Data.IsLoaded && !plotExt.MeasType.IsMachineState) // Don't need machine states.
                {
                    // An operating condition is registered with a band: its own RangeMax/RangeMin
                    // when it is also a constraint, otherwise the full double range.
                    if (((IScalarPlot)enu.Value).IsOperatingCondition)
                    {
                        if (((IScalarPlot)enu.Value).IsConstraint)
                        {
                            mainComputer.AddOperatingCondition(plotExt, new ConstrainedData(((IScalarPlot)enu.Value).Data, ((IScalarPlot)enu.Value).RangeMax, ((IScalarPlot)enu.Value).RangeMin));
                        }
                        else
                        {
                            // double.MinValue is the most negative double, so this pair spans
                            // every finite value rather than the plot's own limits.
                            mainComputer.AddOperatingCondition(plotExt, new ConstrainedData(((IScalarPlot)enu.Value).Data, double.MaxValue, double.MinValue));
                        }
                        continue;
                    }
                    else
                    {
                        // Plain loaded measurements go in as-is so the computer can later return
                        // them in constrained form.
                        mainComputer.AddMeasurement(plotExt, ((IScalarPlot)enu.Value).Data);
                    }
                }
            }
            // Rewinds the same enumerator; the table is not changed between passes, so both loops
            // see the same entries.
            enu.Reset();

            while(enu.MoveNext())
			{
				ITreeElement meas = enu.Key as ITreeElement;
				PlotExtension plotExt = meas.GetExtension(ExtendableExtensions.Plot) as PlotExtension;

                if (plotExt != null)
                {
                    IScalarPlot newplot = enu.Value as IScalarPlot;

                    // Entries with a plot extension but no loaded data are left out of sumList
                    // entirely, unlike entries without an extension, which get a placeholder
                    // below.
                    if (newplot != null && newplot.Data.IsLoaded)
					{
                        // The data's min and max give both the initial axis scale and the
                        // Displayable check at the end of this block.
                        MinMaxComputer minmaxValues = new MinMaxComputer(newplot.Data);

                        IYaxis axis = Axis.CreateYaxis(plotExt.MeasType, newplot.Axis.Units, settings.ScaleMode == PlotModel.ScaleModes.PerClass, new ScaleSize((float)minmaxValues.MinValue, (float)minmaxValues.MaxValue), newplot.Axis.DisplayNumber, settings.IsPlotVisible(meas));

                        IScalarPlot newScalarPlot;
                        // Hidden axes and machine-state axes keep the unconstrained data, and
                        // since the initializer is only on the other branch, their new plot does
                        // not take over limits, flags or ranges from the old one.
                        if (!newplot.Axis.Visible || newplot.Axis.GetType() == typeof(YaxisMS))
                        {
                            newScalarPlot = new ScalarPlot(newplot.Data, axis);
                        }
                        else
                        {
                            // The constrained series is looked up by the same PlotExtension that
                            // was used when feeding the computer.
                            newScalarPlot = new ScalarPlot(mainComputer.GetConstrainedMeasurement(plotExt), axis)
                            {
                                ShowLimits = newplot.ShowLimits,
                                Limits = newplot.Limits,
                                ShowSnapShot = newplot.ShowSnapShot,
                                IsOperatingCondition = newplot.IsOperatingCondition,
                                IsConstraint = newplot.IsConstraint,
                                IsUsedForInterpolation = newplot.IsUsedForInterpolation,
                                RangeMax = newplot.RangeMax,
                                RangeMin = newplot.RangeMin,
                                RefPlot = newplot.RefPlot
                            };
                        }

                        // The reference plot gets its own axis, scaled to the reference data
                        // range; the Displayable check below uses the measurement's range.
                        if (newScalarPlot.RefPlot != null)
                        {
                            // Uses the reference data's own min and max, so a reference curve can
                            // be scaled differently from the measurement it accompanies.
                            MinMaxComputer refMinmaxValues = new MinMaxComputer(newScalarPlot.RefPlot.ReferenceData);
                            IYaxis refAxis = Axis.CreateYaxis(plotExt.MeasType, newplot.Axis.Units, settings.ScaleMode == PlotModel.ScaleModes.PerClass,
                                new ScaleSize((float)refMinmaxValues.MinValue, (float)refMinmaxValues.MaxValue), newplot.Axis.DisplayNumber, settings.IsPlotVisible(meas));
                            newScalarPlot.RefPlot.ReferenceSettings = refAxis;
                        }
                        

						// Every new plot gets the same selector extension, taken from the
						// settings' selector measurement.
						newScalarPlot.SelectorNode = settings.SelectorMeasurement.Measurement.GetExtension(ExtendableExtensions.Plot) as PlotExtension;
						// ManualOverride, ScaleMax and ScaleMin are read from the ShowMeasurements
						// entry at the axis display number, choosing the log or linear variant by
						// axis.Log; an axis showing display 2 on a log scale takes entry 2's log
						// values.
						newScalarPlot.ManualOverride = axis.Log ? settings.ShowMeasurements[axis.DisplayNumber].ManualOverrideLog : settings.ShowMeasurements[axis.DisplayNumber].ManualOverrideLin;
						newScalarPlot.ScaleMax = axis.Log ? settings.ShowMeasurements[axis.DisplayNumber].ScaleMaxLog : settings.ShowMeasurements[axis.DisplayNumber].ScaleMaxLin;
						newScalarPlot.ScaleMin = axis.Log ? settings.ShowMeasurements[axis.DisplayNumber].ScaleMinLog : settings.ShowMeasurements[axis.DisplayNumber].ScaleMinLin;
						sumList.Add(enu.Key, newScalarPlot);

						// Set after the Add, which is fine because sumList holds the plot by
						// reference; a profile type or an invalid min or max keeps the plot out of
						// view.
						newScalarPlot.Displayable = !(plotExt.MeasType.IsProfile || minmaxValues.MinValue.Invalid || minmaxValues.MaxValue.Invalid);
					}
                }
                else
                {
                    // Entries without a plot extension still get an empty, hidden plot with no
                    // limits, so they keep a slot under the same key.
                    IScalarPlot newplot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                    newplot.ShowLimits = false;
                    sumList.Add(enu.Key, newplot);
                    newplot.Displayable = false;
                }
			}
			return UserDisplayInit(driver, sumList);
        }

		#region Private Methods To Streamline Processing

		/// <summary>
		/// Only the Campbell and polar modes build a display; every other mode leaves userDisplay
		/// null, skips all steps below and returns null.
		/// </summary>
		private Plot.Displays.Display UserDisplayInit(ChartDriver driver, Hashtable sumList)
		{
			Display userDisplay = null;
			switch(settings.PlotMode)
			{
				case PlotModel.PlotModes.CampbellDiagram: case PlotModel.PlotModes.PolarDiagram:
					// Unix times, labelled as date and time; the Time id, under which the cursors read them.
					userDisplay = new XYDisplay(driver, new EmptyCollection(), new XaxisDateTime(settings.PlotResolution) { Id = Xtype.Time });
					break;
			}

            // The zoom window is set from the settings before any overlay is added, and Refresh
            // runs only after all overlays and properties are in place.
            if (userDisplay != null) userDisplay.Zoom(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime);
            
            IDictionaryEnumerator enu = sumList.GetEnumerator();
            while ( enu.MoveNext() ) 
			{
                // Overlays are added in Hashtable enumeration order, not in the order of the
                // settings' measurement list.
                if (userDisplay != null) userDisplay.OverlayAdd(enu.Key, (IScalarPlot) enu.Value);
            }
            
            if (userDisplay != null)
			{
				userDisplay.RequestTime = reqTime;
				if (userDisplay is XYDisplay) (userDisplay as XYDisplay).PerformanceMaps = settings.PerformanceMaps;
				userDisplay.Refresh();
			}
			return userDisplay;
		}

		#endregion
	}

	/// <summary>
	/// Builds CSV text from the plots in a display and saves it: DataExportScalar writes one column
	/// block per shown measurement, DataExportSpectrum writes the spectrum history of one plot.
	/// </summary>
	internal class DataExport
	{
		#region Export format Constants

		/// <summary>
		/// Short date of the current culture, then hours, minutes, seconds and hundredths; samples
		/// closer than a hundredth of a second format to the same text.
		/// </summary>
		private const string TimeFormat = "{0:d} {0:HH:mm:ss.ff}";
        /// <summary>
        /// General format with five significant digits, so 1234.567 is written as 1234.6, with the
        /// culture's decimal separator.
        /// </summary>
        private const string ValueFormat = "G5";

		/// <summary>
		/// Splits a node id string into the names used in the export header rows.
		/// </summary>
		private class MeasHeader
		{
			public bool IsMachineState;
			public string PlantName = string.Empty;
			public string MachineName = string.Empty;
			public string ChannelName = string.Empty;
			public string MachineState = string.Empty;
			public string MeasurementName = string.Empty;

			private MeasHeader(){}
			/// <summary>
			/// Position 0 is never read; an adapted node or a longer list shifts every field after
			/// the plant name by one.
			/// </summary>
			public MeasHeader(string idString, bool isAdapted)
			{
				// Splits on the newline character only; Trim then removes a trailing carriage
				// return and spaces from each part.
				string [] idlist = idString.Split(Convert.ToChar("\n"));
				List<string> idStrings = new List<string>();
				foreach(string s in idlist)
				{
					idStrings.Add(s.Trim());
				}

				// A non-adapted id with 7 parts gives offset 1: machine at 3, channel at 4,
				// machine state at 5, measurement at 6; with 5 parts, offset 0 puts the
				// measurement at 4 and leaves the machine state empty.
				int offset = ((isAdapted && idStrings.Count>6) || (!isAdapted && idStrings.Count>5)) ? 1 : 0;

				if (idStrings.Count > 1) PlantName = idStrings[1];
				if (idStrings.Count > 2 + offset) MachineName = idStrings[2 + offset];
				if (idStrings.Count > 3 + offset) ChannelName = idStrings[3 + offset];
				// Both machine state and measurement name need two parts past the channel; with
				// only one extra part, that part is taken as the measurement name.
				if (idStrings.Count > 5 + offset)
				{
					MachineState = idStrings[4 + offset];
					MeasurementName = idStrings[5 + offset];
				}
				else if (idStrings.Count > 4 + offset)
				{ 	// Defensive coding
					MeasurementName = idStrings[4 + offset];
				}
				else
				{	// Defensive coding; We are dealing with a machineState.
					// Too few parts for any measurement name marks the header as a machine state,
					// with only plant, machine and channel filled where present.
					IsMachineState = true;
				}
			}
		}

		/// <summary>
		/// Holds either a writer or a reader, never both; with neither open, Write does nothing,
		/// Read returns an empty string and Close does nothing.
		/// </summary>
		private class FileWR
		{
			private TextWriter tw;
			private TextReader tr;

			public void Write(string fileText)
			{
				if (tw != null)
					tw.WriteLine(fileText);
			}
			
			public string Read()
			{
				string read = "";
				if (tr != null)
					read = tr.ReadToEnd();
				return read;
			}

			public void Close()
			{
				if (tw != null)
					tw.Close();
				if (tr != null)
					tr.Close();
			}

			/// <summary>
			/// Any mode string other than "W", "WD" or "R" opens nothing.
			/// </summary>
			public FileWR(string Filename, string WR)
			{
				switch (WR)
				{
					case "W":		// Write-Only
						// Appends to an existing file; UTF8Encoding(true) writes a byte-order mark
						// when the file is started.
						tw = new StreamWriter(Filename, true, new UTF8Encoding(true));
						break;
					case "WD":		// Write-Delete
						// Replaces any existing file content; SaveCSVFile uses only this mode.
						tw = new StreamWriter(Filename, false, new UTF8Encoding(true));
						break;
					case "R":		// Read-Only
						tr = new StreamReader(Filename);
						break;
				}
			}
		}
        #endregion

        /// <summary>
        /// Only shown measurements that have a valid id, an entry in plotArray, an exact ScalarPlot
        /// or OrbitPlot value and loaded data are exported; each adds one column block to all six
        /// header rows and to the data lines.
        /// </summary>
        public static void DataExportScalar(Hashtable plotArray, Plot.Displays.Display userDisplay, PlotDataRequest dataRequest, PlotModel settings)
        {

            StringBuilder strMachine = new StringBuilder();
            StringBuilder strTag = new StringBuilder();
            StringBuilder strMachineState = new StringBuilder();
            StringBuilder strMeasurement = new StringBuilder();
            StringBuilder strTime = new StringBuilder();
            StringBuilder strData = new StringBuilder();
            StringBuilder strParam = new StringBuilder();

            // Line n of the output gathers line n of every block in turn, so blocks are joined by
            // row position, not by matching time or X value.
            List<string> combinedString = new List<string>();
            // The culture's list separator, such as a comma or a semicolon, separates every column
            // so the file opens in spreadsheets set to that culture.
            string listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            foreach (ShowMeasurement node in settings.ShowMeasurements)
            {
                if (node.Measurement.IdValid && plotArray.Contains(node.Measurement))
                {
                    if (IsDataType(plotArray[node.Measurement]))
                    {
                        if (((IScalarPlot)plotArray[node.Measurement]).Data.IsLoaded)
                        {
                            int displayNumber = ((IScalarPlot)plotArray[node.Measurement]).Axis.DisplayNumber;
                            IYaxis axis = ((IScalarPlot)plotArray[node.Measurement]).Axis;
                            // Header names come from the ShowMeasurements entry at the plot's axis
                            // display number, which need not be the node being looped over.
                            ITreeElement measurement = settings.ShowMeasurements[displayNumber].Measurement;
                            if (measurement.Type == CommonDataModel.NodeType.MachineState)
                            {
                                Dictionary<string, double> machineStates = new Dictionary<string, double>();
                                List<Dictionary<string, double>> listMachineStates = new List<Dictionary<string, double>>();

                                // A machine-state block is two columns wide, time and state, so
                                // each other header row gets two empty cells.
                                strMachine.AppendFormat("\"Machine\"{0}{1}{0}", listSeparator, measurement.HeaderString);
                                strTag.AppendFormat("{0}{0}", listSeparator);
                                strMachineState.AppendFormat("{0}{0}", listSeparator);
                                strMeasurement.AppendFormat("{0}{0}", listSeparator);
                                strTime.AppendFormat("{0}{0}", listSeparator);
                                strParam.AppendFormat("\"Time\"{0}\"Machine State\"{0}", listSeparator);
                                
                                
                                // Each array holds one sample per row, time in column 0 and state
                                // value in column 1, so Length / 2 is the row count.
                                List<double[,]> msToExport = userDisplay.GetMsToExport(((IScalarPlot)plotArray[node.Measurement]));
                                // With no data points, the value column of the sixth array is
                                // overwritten with 6 before merging; this assumes GetMsToExport
                                // returns at least six arrays.
                                if (((IScalarPlot)plotArray[node.Measurement]).Data.Count == 0)
                                {
                                    for (int i = 0; i < msToExport[5].Length / 2; i++)
                                    {
                                        msToExport[5][i, 1] = 6;
                                    }
                                }

                                
                                // Samples from all arrays are merged into one state per formatted
                                // time string, keeping the first value seen for a time.
                                for (int i = 0; i < msToExport.Count; i++)
                                {
                                    double[,] msData = msToExport[i];
                                    for (int j = 0; j < msData.Length / 2; j++)
                                    {
                                        string time = TimeToString(msData[j, 0]);
                                        double val = msData[j, 1];
                                        if (!machineStates.ContainsKey(time))
                                        {
                                            machineStates.Add(time, val);
                                        }
                                        else
                                        {
                                            // A later value from 1 to 6 replaces an earlier one
                                            // outside that range unless the earlier one is -1, so
                                            // a stored 0 followed by 3 becomes 3.
                                            if (machineStates[time] != -1 && val >= 1 && val <= 6)
                                            {
                                                if (!(machineStates[time] >= 1 && machineStates[time] <= 6))
                                                {
                                                    machineStates[time] = val;
                                                    continue;
                                                }
                                            }
                                            // Two different values from 1 to 6 at the same time
                                            // become -1, printed as "***": stored 2 then 4 gives
                                            // -1, stored 2 then 2 stays 2, and -1 is never
                                            // replaced.
                                            if (val != machineStates[time] && val >= 1 && val <= 6 && machineStates[time] >= 1 && machineStates[time] <= 6)
                                            {
                                                machineStates[time] = -1;
                                            }
                                        }

                                    }
                                }

                                // The list only ever holds this one dictionary, so each line
                                // carries just the time and the state text.
                                listMachineStates.Add(machineStates);
                                int count = 0;
                                //Print the lines to export
                                // Get combinedString
                                foreach (KeyValuePair< string, double> pair in listMachineStates[0])
                                {

                                    StringBuilder exportString = new StringBuilder();
                                    string machineState = MachineStateToString(pair.Value, measurement.PlotKey.Server);

                                    exportString.Append(string.Format("{1}{0}{2}{0}", listSeparator, pair.Key, machineState));
                                    for (int i = 1; i < listMachineStates.Count; i++)
                                    {
                                        double val = MeasurementValue.InvalidValue;
                                        listMachineStates[i].TryGetValue(pair.Key, out val);
                                        exportString.Append(string.Format("{1}{0}", listSeparator, val));
                                    }

                                    // The first block to reach a row position creates that line;
                                    // later blocks append their cells to it.
                                    if (combinedString.Count <= count)
                                    {
                                        combinedString.Add(exportString.ToString());
                                    }
                                    else
                                    {
                                        combinedString[count] = string.Format("{0}{1}", combinedString[count], exportString.ToString());
                                    }

                                    count++;
                                }
                            }
                            else
                            {
                                // refSpeed stays -1 unless a tacho trigger is found, and -1 leaves
                                // the TriggerDelay cell empty.
                                int count = 0;
                                float refSpeed = -1;
                                string triggerDelayString = "";
                                string unitDesc = "";

                                List<IScalarData> spectrumsToExport = new List<IScalarData>();

                                // In dual-time and order-in-time modes the display must be a
                                // DualTimeDisplay, or this cast throws, and one block is exported
                                // per returned spectrum.
                                if (settings.PlotMode == PlotModel.PlotModes.DualTime || settings.PlotMode == PlotModel.PlotModes.OrderInTime)
                                {
                                    
                                    spectrumsToExport = ((DualTimeDisplay)userDisplay).GetDualTimeToExport(((IScalarPlot)plotArray[node.Measurement]).Data);
                                    PlotInternals.DutCollection dut = (dataRequest.GetDitListData(((IScalarPlot)plotArray[node.Measurement]).Data) as PlotInternals.DutCollection);
                                    // An empty collection or a non-tacho trigger is reported as
                                    // free run.
                                    if (dut.Count > 0 && dut.IsTachoTrigger)
                                    {
                                        triggerDelayString = "TachoTrigger";
                                        refSpeed = dut.TriggerDelay;
                                    }
                                    else
                                    {
                                        triggerDelayString = "FreeRun";
                                    }
                                }
                                else
                                {
                                    spectrumsToExport.Add(userDisplay.GetScalarToExport(((IScalarPlot)plotArray[node.Measurement]).Data));
                                }
                                    
                                foreach (IScalarData spectrum in spectrumsToExport)
                                {
                                    List<Dictionary<double, double[,]>> listExportGroups = new List<Dictionary<double, double[,]>>();

                                    string axisUnit = axis.Units.UnitExtended;

                                    bool isAdapted = measurement.PlotKey.IsMeasurementNode && !measurement.PlotKey.IsPrimaryMeasurement;
                                    MeasHeader measheader = new MeasHeader(measurement.NodeIdString, isAdapted);

                                    // In dual-time mode the first spectrum of a measurement is
                                    // labelled as the X channel and each later one as the Y
                                    // channel; count restarts for every measurement.
                                    unitDesc = settings.PlotMode != PlotModel.PlotModes.DualTime ? "" : (count == 0 ? "(X Channel) " : "(Y Channel)");


                                    // Each scalar block spans five columns: an empty spacer, X,
                                    // Min, Last and Max; these header rows pad to the same width.
                                    strMachine.AppendFormat("\"Machine\"{0}{1}{0}{0}{0}{0}", listSeparator, measheader.MachineName);
                                    strTag.AppendFormat("\"Tag\"{0}{1}{0}{0}{0}{0}", listSeparator, measheader.ChannelName);
                                    strMachineState.AppendFormat("\"Machine State\"{0}{1}{0}{0}{2}{0}{0}", listSeparator, measheader.MachineState, triggerDelayString);
                                    strMeasurement.AppendFormat("\"Measurement\"{0}{1}{2}{0}{0}{3}{0}{0}", listSeparator, unitDesc, measheader.MeasurementName, refSpeed == -1 ? "" : string.Format("TriggerDelay: {0} {1}", refSpeed, userDisplay.XAxis.UnitText));

                                    if (settings.PlotMode == PlotModel.PlotModes.DualTime || settings.PlotMode == PlotModel.PlotModes.OrderInTime)
                                    {

                                        strTime.AppendFormat("\"Time\"{0}{1}{0}{0}{0}{0}", listSeparator, TimeToString(spectrum.TimeStamp));
                                    }
                                    else
                                    {
                                        strTime.AppendFormat("{0}{0}{0}{0}{0}", listSeparator);
                                    }

                                    // Writes the column titles of the block, with the X quantity
                                    // and its unit from the display's X axis and the value unit
                                    // from the plot's Y axis.
                                    strParam.AppendFormat("{0}\"{1}({2})\"{0}\"Min({3})\"{0}\"Last({3})\"{0}\"Max({3})\"{0}", listSeparator, userDisplay.XAxis.PhysicalParameter, userDisplay.XAxis.UnitText, axisUnit);
                                    Dictionary<double, double[,]> exportGroup = new Dictionary<double, double[,]>();

                                    for (int j = 0; j < spectrum.Count; j++)
                                    {
                                        IScalarPoint point = spectrum[j];
                                        double[,] data;
                                        // On a compensated axis that forbids negative values, a
                                        // valid negative min, last or max is replaced by the
                                        // invalid marker, which ValueToString prints as "-".
                                        if (axis.Compensated && !axis.AllowNegativeValues)
                                        {
                                            float min = (!point.YMin.Invalid && point.YMin.Value < 0) ? (float)MeasurementValue.InvalidValue : point.YMin.Value;
                                            float max = (!point.YMax.Invalid && point.YMax.Value < 0) ? (float)MeasurementValue.InvalidValue : point.YMax.Value;
                                            float last = (!point.YLast.Invalid && point.YLast.Value < 0) ? (float)MeasurementValue.InvalidValue : point.YLast.Value;

                                            // Stored in the order min, last, max, which every
                                            // formatter below reads as rows 0, 1 and 2.
                                            data = new double[3, 1] { { (double)min }, { (double)last }, { (double)max } };
                                        }
                                        else
                                        {
                                            data = new double[3, 1] { { (double)point.YMin }, { (double)point.YLast }, { (double)point.YMax } };
                                        }
                                        // Dictionary.Add throws if a spectrum repeats an X value.
                                        exportGroup.Add(point.X, data);
                                    }

                                    // A new list is made for each spectrum, so it holds only this
                                    // group and the loop over later groups writes nothing.
                                    listExportGroups.Add(exportGroup);

                                    int grpCount = 0;
                                    foreach (KeyValuePair<double, double[,]> pair in listExportGroups[0])
                                    {
                                        StringBuilder exportString = new StringBuilder();

                                        string exportData;
                                        // X values are written as date and time only when the X
                                        // axis is time and the mode is not dual-time; otherwise
                                        // they go through ValueToString.
                                        if (userDisplay.XAxis.PhysicalParameter == "Time" && settings.PlotMode != PlotModel.PlotModes.DualTime)
                                        {
                                            exportData = string.Format("{0}{1}{0}{2}{0}{3}{0}{4}{0}", listSeparator, TimeToString(pair.Key), ValueToString(pair.Value[0, 0]), ValueToString(pair.Value[1, 0]), ValueToString(pair.Value[2, 0]));
                                        }
                                        else
                                        {
                                            exportData = string.Format("{0}{1}{0}{2}{0}{3}{0}{4}{0}", listSeparator, ValueToString(pair.Key), ValueToString(pair.Value[0, 0]), ValueToString(pair.Value[1, 0]), ValueToString(pair.Value[2, 0]));
                                        }
                                        exportString.Append(exportData);
                                        for (int i = 1; i < listExportGroups.Count; i++)
                                        {
                                            double[,] data = new double[3, 1] { { (double)MeasurementValue.InvalidValue }, { (double)MeasurementValue.InvalidValue }, { (double)MeasurementValue.InvalidValue } };
                                            // The invalid triple stays when the key is not found.
                                            double[,] found;
                                            // A group lacking this X keeps the all-invalid triple,
                                            // so its three cells print "-".
                                            if (listExportGroups[i].TryGetValue(pair.Key, out found))
                                            {
                                                data = found;
                                            }


                                            exportString.Append(string.Format("{1}{0}{2}{0}{3}{0}", listSeparator, ValueToString(data[0, 0]), ValueToString(data[1, 0]), ValueToString(data[2, 0])));
                                        }

                                        if (combinedString.Count <= grpCount)
                                        {
                                            combinedString.Add(exportString.ToString());
                                        }
                                        else
                                        {
                                            combinedString[grpCount] = string.Format("{0}{1}", combinedString[grpCount], exportString.ToString());
                                        }
                                        grpCount++;
                                    }
                                    count++;
                                }

                            }
                        }
                    }

                };
            };

            // Every data line ends with a space before the line break.
            foreach (string str in combinedString)
            {
                strData.Append(string.Format("{0} \r\n", str.ToString()));
            };
            StringBuilder exportText = new StringBuilder();
            // Row order in the file: machine, tag, machine state, measurement, time, column
            // titles, then the data lines.
            exportText.AppendFormat("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n{6}", strMachine, strTag, strMachineState.ToString(), strMeasurement.ToString(), strTime.ToString(), strParam.ToString(), strData.ToString());
            SaveCSVFile(exportText.ToString());

        }

        /// <summary>
        /// Exports the spectrum history of one plot, with one block per spectrum; blocks whose
        /// points all have equal min, last and max shrink to a single Last column.
        /// </summary>
        public static void DataExportSpectrum(Hashtable plotArray, Plot.Displays.Display userDisplay, PlotDataRequest dataRequest, PlotModel settings)
        {
            List<Dictionary<double, double[,]>> listExportGroups = new List<Dictionary<double, double[,]>>();

            StringBuilder strMachine = new StringBuilder();
            StringBuilder strDate = new StringBuilder();
            StringBuilder strData = new StringBuilder();
            StringBuilder strParam = new StringBuilder();
            string listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            // Header names come from the first shown measurement, while the data comes from the
            // first entry the Hashtable enumerates, which need not be the same node.
            ITreeElement measurement = settings.ShowMeasurements[0].Measurement;
            bool isAdapted = measurement.PlotKey.IsMeasurementNode && !measurement.PlotKey.IsPrimaryMeasurement;
            MeasHeader measdata = new MeasHeader(measurement.NodeIdString, isAdapted);

            string exportHeader = string.Format("\"Machine\"{0}{1}{0} \r\n\"Tag\"{0}{2}{0}", listSeparator, measdata.MachineName, measdata.ChannelName);
            // This row is labelled Measurement but later takes each spectrum's time or RPM; the
            // row built in strDate is labelled Machine State and later takes dates.
            strMachine.Append(string.Format("\"Measurement\"{1}{0}", measdata.MeasurementName, listSeparator));
            strDate.Append(string.Format("\"Machine State\"{1}{0}", measdata.MachineState, listSeparator));
            strParam.Append(string.Format("{0}\"{1}({2})\"{0}", listSeparator, userDisplay.XAxis.PhysicalParameter, userDisplay.XAxis.UnitText));

                    
            // Lists the indexes of spectra whose points show a spread between min, last and max;
            // unused slots stay -1.
            int[] avgSpec = null;
            string exportUnit = String.Empty;
            int j = 0;

            IDictionaryEnumerator enu = plotArray.GetEnumerator();

            // Only the first enumerated entry is exported, and only if its value is exactly a
            // ScalarPlot or OrbitPlot; otherwise only header rows are written.
            if (enu.MoveNext() && IsDataType(enu.Value))
            {

                List < IScalarData> spectrumData = userDisplay.GetHistorySpectrumToExport(dataRequest.GetSpectrumHistoryData(((ScalarPlot)enu.Value).Data), enu, settings);
                avgSpec = new int[spectrumData.Count];
                for (int j1 = 0; j1 < spectrumData.Count; j1++)
                {
                    avgSpec[j1] = -1;
                }
                for (int i = 0; i < spectrumData.Count; i++)
                {
                    IScalarData spectrum = spectrumData[i];
                    exportUnit = ((IScalarPlot)enu.Value).Axis.Units.UnitExtended;

                    Dictionary<double, double[,]> exportGroup = new Dictionary<double, double[,]>();
                    // An RPM Z axis labels each block with the spectrum's speed; otherwise blocks
                    // are labelled with time of day and date.
                    if (userDisplay.ZAxis != null && userDisplay.ZAxis.GetType() == typeof(ZaxisRPM))
                    {
                        // Each block label takes three columns here, matching the three-value
                        // layout, until the trimming loop below narrows single-value blocks.
                        strMachine.Append(string.Format("{0}{1}{0}{0}", listSeparator, spectrum.Rpm));
                        strDate.Append(string.Format("{0}{1}{0}{0}", listSeparator, TextRepository.Instance.GetText("Plot.DataExportManual.RPM.Text")));

                    }
                    else
                    {
                        strMachine.Append(string.Format("{0}{1}{0}{0}", listSeparator, string.Format("{0:HH:mm:ss}", spectrum.TimeStamp)));
                        strDate.Append(string.Format("{0}{1}{0}{0}", listSeparator, string.Format("{0:yyyy-MM-dd}", spectrum.TimeStamp.Date)));
                    }


                    for (int i1 = 0; i1 < spectrum.Count; i1++)
                    {
                        IScalarPoint point = spectrum[i1];
                        double[,] data = new double[3, 1] { { (double)point.YMin }, { (double)point.YLast }, { (double)point.YMax } };
                        exportGroup.Add(point.X, data);
                        // One point with unequal min, last and max marks the whole spectrum as
                        // spread; a spectrum of identical triples is written with Last only.
                        if (!(point.YMin == point.YLast && point.YLast == point.YMax && point.YMin == point.YMax))
                        {
                            // Each spectrum index is recorded once, packed from the start of the
                            // array by j; with three spectra where only spectrum 1 has spread,
                            // avgSpec is [1, -1, -1].
                            if (!avgSpec.Contains(i))
                            {
                                avgSpec[j] = i;
                                j++;
                            }
                        }
                    }
                    listExportGroups.Add(exportGroup);
                }
            }

            List<string> exportStrings = new List<string>();
            int grpCount = 0;
            if (listExportGroups.Count > 0)
            {
                foreach (KeyValuePair<double, double[,]> pair in listExportGroups[0])
                {
                    StringBuilder exportString = new StringBuilder();

                    string exportData;

                    // Only the first group's layout is chosen here, by whether spectrum 0 was
                    // recorded as spread.
                    if (avgSpec != null && !avgSpec.Contains(0))
                    {
                        exportData = string.Format("{0}{1}{0}{2}{0}", listSeparator, userDisplay.XAxis.GetXLabel(pair.Key), ValueToString(pair.Value[1, 0]));
                    }
                    else
                    {
                        exportData = string.Format("{0}{1}{0}{2}{0}{3}{0}{4}{0}", listSeparator, userDisplay.XAxis.GetXLabel(pair.Key), ValueToString(pair.Value[0, 0]), ValueToString(pair.Value[1, 0]), ValueToString(pair.Value[2, 0]));
                    }

                    exportString.Append(exportData);
                    for (int i = 1; i < listExportGroups.Count; i++)
                    {
                        double[,] data = new double[3, 1] { { (double)MeasurementValue.InvalidValue }, { (double)MeasurementValue.InvalidValue }, { (double)MeasurementValue.InvalidValue } };
                        // The invalid triple stays when the key is not found.
                        double[,] found;
                        // A missing X leaves the invalid triple, printed as "-".
                        if (listExportGroups[i].TryGetValue(pair.Key, out found))
                        {
                            data = found;
                        }

                        // Spectra without spread contribute only their Last value, so their block
                        // is one column wide.
                        if (avgSpec != null && !avgSpec.Contains(i))
                        {
                            exportString.Append(string.Format("{1}{0}", listSeparator, ValueToString(data[1, 0])));
                        }
                        else
                        {
                            exportString.Append(string.Format("{1}{0}{2}{0}{3}{0}", listSeparator, ValueToString(data[0, 0]), ValueToString(data[1, 0]), ValueToString(data[2, 0])));
                        }
                    }

                    if (exportStrings.Count <= grpCount)
                    {
                        exportStrings.Add(exportString.ToString());
                    }
                    else
                    {
                        exportStrings[grpCount] = string.Format("{0}{1}", exportStrings[grpCount], exportString.ToString());
                    }
                    grpCount++;
                }
            }
            // The counters and search positions carry over across all spectra, so each search
            // resumes where the last one stopped.
            int count = -1;
            int count2 = -1;
            int index = 0;
            int index1 = 0;
            for (int i = 0; i < listExportGroups.Count; i++)
            {
                
                if (avgSpec != null && !avgSpec.Contains(i))
                {
                    strParam.Append(string.Format("\"Last({1})\"{0}", listSeparator, exportUnit));

                    // Finds the run of three separators ending block i's label, formed by its two
                    // padding separators and the next block's leading one, and deletes two so the
                    // block spans one column like its data; the last block has no such run after
                    // it.
                    while ((index = strMachine.ToString().IndexOf(string.Format("{0}{0}{0}", listSeparator), index)) != -1)
                    {
                        count++;
                        if (count == i)
                        {
                            strMachine.Replace(string.Format("{0}{0}", listSeparator), "", index, 2);
                            break;
                        }
                        index++;
                    }

                    while ((index1 = strDate.ToString().IndexOf(string.Format("{0}{0}{0}", listSeparator), index1)) != -1)
                    {
                        count2++;
                        if (count2 == i)
                        {
                            strDate.Replace(string.Format("{0}{0}", listSeparator), "", index1, 2);
                            break;

                        }
                        index1++;
                    }

                }
                else
                {
                    strParam.Append(string.Format("\"Min({1})\"{0}\"Last({1})\"{0}\"Max({1})\"{0}", listSeparator, exportUnit));
                }
            }

            foreach (string str in exportStrings)
            {
                strData.Append(string.Format("{0} \r\n", str.ToString()));
            };
            // File rows: machine and tag, then the date or RPM-text row, the time or RPM row,
            // column titles and the data lines.
            SaveCSVFile(string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}", exportHeader, strDate.ToString(), strMachine.ToString(), strParam.ToString(), strData.ToString()));
        }

        #region Overhead Private methods
        /// <summary>
        /// Compares exact runtime types, so subclasses of ScalarPlot or OrbitPlot are not treated
        /// as data plots.
        /// </summary>
        private static bool IsDataType(object obj) { return obj.GetType() == typeof(ScalarPlot) || obj.GetType() == typeof(OrbitPlot); }

		/// <summary>
		/// Keeps offering the save dialog until a write succeeds or the user cancels; the dialog
		/// starts in the personal documents folder and asks before overwriting.
		/// </summary>
		private static void SaveCSVFile(string csvtext)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "*.csv|*.csv";
            sfd.Title = "Save export As...";
            sfd.AddExtension = true;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.OverwritePrompt = true;
            sfd.RestoreDirectory = true;

            System.Windows.Forms.DialogResult result;
            do {
                result = sfd.ShowDialog();
            
                if (result == System.Windows.Forms.DialogResult.OK) 
                {
                    try 
                    {
                        // Overwrites the chosen file with the whole text as UTF-8 with a
                        // byte-order mark.
                        FileWR fw = new FileWR(sfd.FileName, "WD");
                        fw.Write(csvtext);
                        fw.Close();
                    }
                    catch (IOException e) 
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message, "IOException", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        // The dialog reopens in the folder of the failed file; continue jumps to
                        // the loop test, and since the result is OK rather than Cancel, the dialog
                        // is shown again.
                        sfd.InitialDirectory = Path.GetDirectoryName(sfd.FileName);
                        continue;
                    }
                    catch (UnauthorizedAccessException e) 
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message, "UnauthorizedAccessException", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        sfd.InitialDirectory = Path.GetDirectoryName(sfd.FileName);
                        continue;
                    }
                    break;
                }
            } while (result != System.Windows.Forms.DialogResult.Cancel);
        }

       /// <summary>
       /// Converts a Unix time through UnixTime.ToDateTime before applying the export time format.
       /// </summary>
       private static string TimeToString(double time)
        {
            DateTime dt = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.ToDateTime(time);
            return string.Format(TimeFormat, dt);
        }

        private static string TimeToString(DateTime dateTime)
        {
            return string.Format(TimeFormat, dateTime);
        }
        /// <summary>
        /// Compares against the invalid marker as a float, matching values that were cast through
        /// float when the export triples were built.
        /// </summary>
        private static string ValueToString(double val)
        {
            if (val != (float)MeasurementValue.InvalidValue)
            {
                return val.ToString(ValueFormat);
            }

            return "-";
        }

        /// <summary>
        /// Values 1 to 6 become machine-state names from the given server, -1 (a conflict found
        /// while merging) becomes "***", and anything else becomes "-".
        /// </summary>
        private static string MachineStateToString(double val, string server)
        {

            string invalid = "-";
            string minus = "***";
            string machineState = invalid;
            if (val >= 1 && val <= 6)
            {
                int index = 5;
                // Convert.ToInt16 rounds to the nearest integer, with halves going to the even
                // one, so 2.5 maps to case 2 and 3.5 to case 4; every value from 1 to 6 hits a
                // case, so the default index is always replaced.
                switch (Convert.ToInt16(val)) {
                    case 1: { index = (int)CommonDataModel.Model.MachineState.states.RUNNING; break; }
                    case 2: { index = (int)CommonDataModel.Model.MachineState.states.STOPPED; break; }
                    case 3: { index = (int)CommonDataModel.Model.MachineState.states.STARTING_UP; break; }
                    case 4: { index = (int)CommonDataModel.Model.MachineState.states.COASTING_DOWN; break; }
                    case 5: { index = (int)CommonDataModel.Model.MachineState.states.UNKNOWN; break; }
                    case 6: { index = (int)CommonDataModel.Model.MachineState.states.SHUTTING_DOWN; break; }
                }
                machineState = NorsaVex.Compass.DataModel.MachineState.Instance.AsString(index, server);
            }
            else if (val == -1)
            {
                machineState = minus;
            }

            return machineState;
        }
		#endregion
    }

}
