/*
 * Exports the data of online plots to a CSV file the user picks. The two export methods build
 * header rows and value rows in StringBuilders, separate cells with the current culture's list
 * separator, and pass the finished text to SaveCSVFile. SaveCSVFile loops on a save dialog and
 * writes the text through FileWR. CreateDataExportList chooses the plot entries the scalar export
 * covers, IsDataType filters them by plot type, CheckInvalidVal prints invalid samples as '-', and
 * GetDisplayInfos splits a node id into trimmed lines.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.Plot.Displays;
    using NorsaVex.Compass.Plot;
    using NorsaVex.Compass.PlotInternals;
    using NorsaVex.Compass.DataModel.Plot;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

    internal class OnlineDataExport
    {
        /// <summary>
        /// Writes one column per stored spectrum of a single plot entry, with that spectrum's date,
        /// time and unit in the header rows, and one row per X bin. The bins and their order come
        /// from the first spectrum; later spectra are looked up by the same X key.
        /// </summary>
        public static void OnlineDataExportSpectrum(Hashtable plotArray, SpectrumDisplay userDisplay, PlotDataRequest dataRequest, PlotModel settings)
        {
            // One dictionary per spectrum, mapping X to a 1x1 array that holds YMin rounded
            // through float.
            List<Dictionary<double, double[,]>> plotData = new List<Dictionary<double, double[,]>>();
            String SXLabel = "";
            StringBuilder line1_Time = new StringBuilder();
            StringBuilder line2_Date = new StringBuilder();
            StringBuilder line3_Freq = new StringBuilder();
            StringBuilder datatext = new StringBuilder();
            // The list separator and the number formatting both follow the current culture, so a
            // ';' separator usually comes with decimal commas.
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            ITreeElement measurement = settings.ShowMeasurements[0].Measurement;
            GetDisplayInfos(measurement.NodeIdString);
            String DataName = measurement.Id.NodeName;
            SXLabel = String.Format("\"Channel\"{0}{1}{0}", separator, DataName);
            // Each header row starts with a label cell and an empty cell, so the per-spectrum
            // cells sit above the value columns, which begin in the third cell.
            line1_Time.Append(String.Format("\"Time\"{0}{0}", separator));
            line2_Date.Append(String.Format("\"Date\"{0}{0}", separator));
            line3_Freq.Append(String.Format("{0}\"{1}({2})\"{0}", separator, userDisplay.XAxis.PhysicalParameter, userDisplay.XAxis.UnitText));
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            // Only the first entry the Hashtable enumerates is exported, and only if IsDataType
            // accepts it; Hashtable order does not follow insertion order.
            if (enumerator.MoveNext() && IsDataType(enumerator.Value))
            {
                List<IScalarData> datalist = userDisplay.GetOnlineSpectrumToExport(dataRequest.GetSpectrumHistoryData(((ScalarPlot)enumerator.Value).Data), enumerator, settings);
                for (int i = 0; i < datalist.Count; i++)
                {
                    IScalarData data = datalist[i];
                    string UnitExt = ((IScalarPlot)enumerator.Value).Axis.Units.UnitExtended;
                    Dictionary<double, double[,]> spectrumData = new Dictionary<double, double[,]>();
                    // With ',' and spectra taken at 10:00:00 and 10:05:00, the row becomes
                    // "Time",,10:00:00,10:05:00, ; ':' and '/' in these formats are replaced by
                    // the culture's time and date separators.
                    line1_Time.Append(String.Format("{1}{0}", separator, String.Format("{0:HH:mm:ss}", data.TimeStamp)));
                    line2_Date.Append(String.Format("{1}{0}", separator, String.Format("{0:MM/dd/yyyy}", data.TimeStamp.Date)));
                    line3_Freq.Append(String.Format("\"Value({1})\"{0}", separator, UnitExt));
                    // X must be distinct within one spectrum, because Dictionary.Add throws
                    // ArgumentException on a repeated key.
                    for (int j = 0; j < data.Count; j++)
                    {
                        IScalarPoint pp = data[j];
                        double[,] vp = new double[,] { { (float)pp.YMin } };
                        spectrumData.Add(pp.X, vp);
                    }
                    plotData.Add(spectrumData);
                }
            }

            //Get plot data from bottom up
            List<string> line = new List<string>();
            int len = 0;
            if (plotData.Count > 0)
            {
                // Rows follow the first spectrum's dictionary enumeration, so a bin found only in
                // later spectra gets no row.
                foreach (KeyValuePair<double, double[,]> entry in plotData[0])
                {
                    StringBuilder line4_Values = new StringBuilder();
                    String frqStr = String.Format("{0}{1}{0}{2}{0}", separator, userDisplay.XAxis.GetXLabel(entry.Key), CheckInvalidVal(entry.Value[0, 0]));
                    line4_Values.Append(frqStr);
                    for (int i = 1; i < plotData.Count; i++)
                    {
                        Double[,] vp;
                        // When a spectrum lacks this bin, the filler is InvalidValue cast through
                        // float, as CheckInvalidVal expects, so the cell prints as '-'; only
                        // element [0,0] is read.
                        if (!plotData[i].TryGetValue(entry.Key, out vp))
                        {
                            vp = new Double[,] { { (float)MeasurementValue.InvalidValue }, { (float)MeasurementValue.InvalidValue }, { (float)MeasurementValue.InvalidValue } };
                        }
                        line4_Values.Append(String.Format("{1}{0}", separator, CheckInvalidVal(vp[0, 0])));
                    }
                    if (line.Count <= len)
                    {
                        line.Add(line4_Values.ToString());
                    }
                    else
                    {
                        line[len] = String.Format("{0}{1}", line[len], line4_Values.ToString());
                    }
                    len++;
                }
            }

            foreach (var data in line)
            {
                datatext.Append(String.Format("{0} \r\n", data.ToString()));
            }
            // The file holds the channel row, then the date, time and unit rows, then the value
            // rows; each value row ends with a space before CRLF.
            SaveCSVFile(string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}", SXLabel, line2_Date.ToString(), line1_Time.ToString(), line3_Freq.ToString(), datatext.ToString()));
        }

        /// <summary>
        /// Writes each series as a block of four columns: channel and measurement headers, export
        /// date and time, X and value headers, then one row per point. Point n of every series goes
        /// on text row n. Plots come from CreateDataExportList and are skipped unless IsDataType
        /// accepts their type and their Data is loaded.
        /// </summary>
        public static void OnlineDataExportScalar(Hashtable plotArray, Display userDisplay, PlotDataRequest dataRequest, PlotModel settings)
        {
            StringBuilder line1_Time = new StringBuilder();
            StringBuilder line2_Date = new StringBuilder();
            StringBuilder line3_Measurement = new StringBuilder();
            StringBuilder line2_Channel = new StringBuilder();
            StringBuilder line4_Values = new StringBuilder();
            StringBuilder datatext = new StringBuilder();
            IEnumerator<Pair> iterator = CreateDataExportList(plotArray, settings).GetEnumerator();
            List<string> line = new List<string>();
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            while (iterator.MoveNext())
            {
                if (IsDataType(iterator.Current.Value) && iterator.Current.Value.Data.IsLoaded)
                {
                    // The axis DisplayNumber selects this plot's entry in ShowMeasurements, so it
                    // must be a valid index there.
                    int Xaxis_number = iterator.Current.Value.Axis.DisplayNumber;
                    IYaxis Measuraxis = iterator.Current.Value.Axis;
                    int i = 0;
                    string Chstring = "";
                    ITreeElement measurement = settings.ShowMeasurements[Xaxis_number].Measurement;
                    List<IScalarData> datalist = new List<IScalarData>();
                    // DualTime export on a DualTimeDisplay can yield several series per plot.
                    // Every other case exports a single series from the display, which must then
                    // be a VectorDisplay.
                    if (settings.PlotMode == PlotModel.PlotModes.DualTime && userDisplay is DualTimeDisplay)
                    {
                        datalist = ((DualTimeDisplay)userDisplay).GetDualTimeToExport(iterator.Current.Value.Data);
                        DutCollection ditcoll = (DutCollection)dataRequest.GetDitListData(iterator.Current.Value.Data);
                    }
                    else
                    {
                        datalist.Add((userDisplay as VectorDisplay).GetOnLineScalarToExport(iterator.Current.Key));
                    }
                    foreach (IScalarData data in datalist)
                    {
                        Dictionary<double, double> timeData = new Dictionary<double, double>();
                        string UnitExt = Measuraxis.Units.UnitExtended;
                        string PhysicalParameter = Measuraxis.Units.PhysicalParameter;
                        // In DualTime mode, series i takes ShowMeasurements[i] when that entry
                        // exists, so the series are labelled by position, the first as the X
                        // channel and the next as the Y channel.
                        if (settings.ShowMeasurements.Length > i)
                        {
                            if (settings.PlotMode == PlotModel.PlotModes.DualTime)
                            {
                                measurement = settings.ShowMeasurements[i].Measurement;
                            }
                        }
                        // The id's last line names the measurement and the line before it names
                        // the channel: "A\nB\nC" gives measurement "C" and channel "B", while a
                        // one-line id gives an empty channel.
                        string[] dispInfos = GetDisplayInfos(measurement.NodeIdString);
                        string measurementName = dispInfos.Length >= 1 ? dispInfos[dispInfos.Length - 1] : String.Empty;
                        string channelName = dispInfos.Length > 1 ? dispInfos[dispInfos.Length - 2] : String.Empty;
                        // Every fragment appended per series holds exactly four cells that end in
                        // a separator, which keeps the blocks aligned. Modes other than Vector and
                        // DualTime add no channel or measurement header.
                        switch (settings.PlotMode)
                        {
                            case PlotModel.PlotModes.Vector:
                                line2_Channel.Append(String.Format("\"{1}\"{0}{2}{0}{0}{0}", separator, "Channel", channelName));
                                line3_Measurement.Append(String.Format("\"Measurement\"{0}{4}{1}{0}{2}({3}){0}{0}", separator, measurementName, PhysicalParameter, UnitExt, Chstring));
                                break;
                            case PlotModel.PlotModes.DualTime:
                                Chstring = (i == 0 ? "(X Channel) " : "(Y Channel) ");
                                line2_Channel.Append(String.Format("\"Channel\"{0}{4}{1}{0}{2}({3}){0}{0}", separator, channelName, PhysicalParameter, UnitExt, Chstring));
                                line3_Measurement.Append(String.Format("\"Measurement\"{0}{0}{0}{0}", separator));
                                break;
                            default:
                                break;
                        }
                        //Headers
                        line1_Time.Append(String.Format("\"Time\"{0}{1}{0}{0}{0}", separator, String.Format("{0:HH:mm:ss}", DateTime.Now)));
                        // The date and time cells hold the moment of export from DateTime.Now, not
                        // the sample times.
                        line2_Date.Append(String.Format("\"Date\"{0}{1}{0}{0}{0}", separator, String.Format("{0:MM/dd/yyyy}", DateTime.Now.Date)));
                        line4_Values.Append(String.Format("{0}\"{1}({2})\"{0}\"Value({3})\"{0}{0}", separator, userDisplay.XAxis.PhysicalParameter, userDisplay.XAxis.UnitText, UnitExt));
                        // Values are YMax rounded through float. X must be distinct within a
                        // series, or Dictionary.Add throws.
                        for (int j = 0; j < data.Count; j++)
                        {
                            IScalarPoint pp = data[j];
                            double valpp = (float)pp.YMax;
                            timeData.Add(pp.X, valpp);
                        }
                        // len restarts for each series. Point n is appended to row n built by the
                        // earlier series, or it starts a new row when the earlier series had fewer
                        // points.
                        int len = 0;
                        foreach (KeyValuePair<double, double> entry in timeData)
                        {
                            StringBuilder linedata = new StringBuilder();
                            String frqStr;
                            // On a time X axis outside DualTime, X is shown through
                            // UnixTime.Format2String down to hundredths of a second; otherwise the
                            // raw number is written.
                            if (userDisplay.XAxis.PhysicalParameter == "Time" && settings.PlotMode != PlotModel.PlotModes.DualTime)
                            {
                                frqStr = String.Format("{0}{1}{0}{2}{0}{0}", separator, UnixTime.Format2String(entry.Key, "yyyy-MM-dd HH:mm:ss.ff"), CheckInvalidVal(entry.Value));
                            }
                            else
                            {
                                frqStr = String.Format("{0}{1}{0}{2}{0}{0}", separator, entry.Key, CheckInvalidVal(entry.Value));
                            }
                            linedata.Append(frqStr);
                            if (line.Count <= len)
                            {
                                line.Add(linedata.ToString());
                            }
                            else
                            {
                                line[len] = String.Format("{0}{1}", line[len], linedata.ToString());
                            }
                            len++;
                        }
                        i++;
                    }
                }
            }
            foreach (var data in line)
            {
                datatext.Append(String.Format("{0} \r\n", data.ToString()));
            }
            // The file holds the channel, measurement, date, time, and X and value header rows,
            // followed by the data rows.
            SaveCSVFile(string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}", line2_Channel.ToString(), line3_Measurement.ToString(), line2_Date.ToString(), line1_Time.ToString(), line4_Values.ToString(), datatext.ToString()));
        }

        private class Pair
        {
            public Pair(ITreeElement key, IScalarPlot value)
            {
                this.Key = key;
                this.Value = value;
            }

            public ITreeElement Key { get; set; }

            public IScalarPlot Value { get; set; }
        }

        /// <summary>
        /// Vector mode keeps at most two entries, the first MidSeries one found and then the first
        /// MidSeriesRipple one, so the mid series fills the left columns. DualTime keeps every
        /// entry. Any other mode gives an empty list, and the export then holds no data.
        /// </summary>
        private static List<Pair> CreateDataExportList(Hashtable plotArray, PlotModel settings)
        {
            List<Pair> tempDataExportArray = new List<Pair>();
            switch (settings.PlotMode)
            {
                case PlotModel.PlotModes.Vector:
                    tempDataExportArray.Capacity = plotArray.Count;
                    foreach (DictionaryEntry item in plotArray)
                    {
                        Pair pair = new Pair(item.Key as ITreeElement, item.Value as IScalarPlot);
                        if (pair.Key.Id.Measurement.Type.Category == MeasurementType.CategoryEnum.MidSeries)
                        {
                            tempDataExportArray.Add(pair);
                            break;
                        }
                    }
                    foreach (DictionaryEntry item in plotArray)
                    {
                        Pair pair = new Pair(item.Key as ITreeElement, item.Value as IScalarPlot);
                        if (pair.Key.Id.Measurement.Type.Category == MeasurementType.CategoryEnum.MidSeriesRipple)
                        {
                            tempDataExportArray.Add(pair);
                            break;
                        }
                    }
                    break;
                case PlotModel.PlotModes.DualTime:
                    foreach (DictionaryEntry item in plotArray)
                    {
                        Pair pair = new Pair(item.Key as ITreeElement, item.Value as IScalarPlot);
                        tempDataExportArray.Add(pair);
                    }
                    break;
            }
            return tempDataExportArray;
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of ScalarPlot or OrbitPlot is rejected;
        /// obj must not be null.
        /// </summary>
        private static bool IsDataType(object obj)
        {
            if (obj.GetType() == typeof(ScalarPlot) || obj.GetType() == typeof(OrbitPlot))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a writer or a reader according to a mode string. For any other mode string neither
        /// is opened, so Write does nothing and Read returns an empty string.
        /// </summary>
        private class FileWR
        {
            private System.IO.TextWriter tw;
            private System.IO.TextReader tr;

            public void Write(string fileText)
            {
                if (tw != null)
                {
                    tw.WriteLine(fileText);
                }
            }

            public string Read()
            {
                string line = "";
                if (tr != null)
                {
                    line = tr.ReadToEnd();
                }
                return line;
            }

            public void Close()
            {
                if (tw != null)
                {
                    tw.Close();
                }
                if (tr != null)
                {
                    tr.Close();
                }
            }

            public FileWR(string Filename, string WR)
            {
                switch (WR)
                {
                    case "W":
                        // "W" appends and "WD" overwrites. The UTF-8 byte order mark is written
                        // only when writing starts at the beginning of the file.
                        tw = new System.IO.StreamWriter(Filename, true, new System.Text.UTF8Encoding(true));
                        break;
                    case "WD":
                        tw = new System.IO.StreamWriter(Filename, false, new System.Text.UTF8Encoding(true));
                        break;
                    case "R":
                        tr = new System.IO.StreamReader(Filename);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the dialog until the user cancels or the text has been written. The dialog starts
        /// in the Personal folder and asks before overwriting a file.
        /// </summary>
        private static void SaveCSVFile(String csvtext)
        {
            SaveFileDialog fileOut = new SaveFileDialog();
            fileOut.Filter = "*.csv|*.csv";
            fileOut.Title = "Save export As...";
            fileOut.AddExtension = true;
            fileOut.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            fileOut.OverwritePrompt = true;
            fileOut.RestoreDirectory = true;
            DialogResult result;
            do
            {
                result = fileOut.ShowDialog();
                if (result == DialogResult.OK)
                {
                    try
                    {
                        FileWR fwr = new FileWR(fileOut.FileName, "WD");
                        fwr.Write(csvtext);
                        fwr.Close();
                    }
                    catch (System.IO.IOException err)
                    {
                        MessageBox.Show(err.Message, "IOException", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        fileOut.InitialDirectory = System.IO.Path.GetDirectoryName(fileOut.FileName);
                        // In a do-while loop, continue goes to the loop test; the result is still
                        // OK, so the dialog reopens in the folder of the file that failed.
                        continue;
                    }
                    catch (System.UnauthorizedAccessException err)
                    {
                        MessageBox.Show(err.Message, "UnauthorizedAccessException", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        fileOut.InitialDirectory = System.IO.Path.GetDirectoryName(fileOut.FileName);
                        continue;
                    }
                    // A successful write ends the loop; exceptions other than the two caught here
                    // reach the caller.
                    break;
                }
            } while (result != DialogResult.Cancel);
        }

        private static String CheckInvalidVal(double val)
        {
            // Exported values were rounded through float, so InvalidValue gets the same cast for
            // this equality to hold.
            if (val == (float)MeasurementValue.InvalidValue)
            {
                return "-";
            }
            else
            {
                return val.ToString();
            }
        }

        private static string[] GetDisplayInfos(string idString)
        {
            // Splits on '\n'; Trim also removes a trailing '\r', so ids with CRLF line breaks
            // still give clean parts. An empty id gives one empty part.
            string[] nodeIdList = idString.Split(System.Convert.ToChar("\n"));
            string[] result = new string[nodeIdList.Length];

            int i = 0;
            foreach (string nodeId in nodeIdList)
            {
                result[i] = nodeId.Trim();
                i++;
            }
            return result;
        }
    }
}
