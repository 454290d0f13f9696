/*
 * Computes and displays the peak (SMax) for each cursor's data series in an orbit readout panel.
 * The constructor builds one PlotController per DualTime, pairing it with its own
 * SMaxPeakCalculator. PrepareData then splits each series into two lists for that calculator.
 * CalculateSMaxMulti must be called afterwards: it stores each peak on its controller and then
 * writes two readout rows per controller. The first row holds the peak's x value, its sample index
 * and the formatted y value. The second row holds the overlay cursor texts at that x position.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass;
using log4net;
using NorsaVex.Compass.Util;

namespace NorsaVex.Compass.Plot
{
    class SMaxReadOutController
    {
        #region  declarations

        private OrbitReadOut readOut = null;
        private Displays.Display userDisplay = null;
        private PlotModel setting = null;
        private DualTime dutData;

        private List<PlotController> plotControllers = null;

        ArrayList dataList = new ArrayList();

        #endregion

        /// <summary>
        /// The order of plotArray sets the order of the controllers, and so the order of the
        /// readout rows.
        /// </summary>
        public SMaxReadOutController(ArrayList/*of DualTime*/ plotArray, OrbitReadOut readOutSMax, Displays.Display display, NorsaVex.Compass.DataModel.Plot.PlotModel model)
        {
            this.readOut = readOutSMax;
            this.userDisplay = display;
            this.setting = model;
            plotControllers = new List<PlotController>();
            foreach (DualTime data in plotArray) //setup a SMax calculator for all the Cursors on the screen.
            {
                PlotController controller = new PlotController();
                controller.Calculator = new SMaxPeakCalculator();
                controller.DutData = data;
                plotControllers.Add(controller);
            }

            PrepareData();
        }

        
        /// <summary>
        /// Every controller ends up with exactly two entries in DataList, in this order: the first
        /// XAxis.PlotPoints samples, then the remaining samples. For example, with PlotPoints 500
        /// and Count 1200, the first list holds samples 0 to 499 and the second holds 500 to 1199.
        /// </summary>
        private void PrepareData()
        {
            foreach (PlotController controller in plotControllers)
            {
                IList tmpList = new ArrayList();
                IList origList = new ArrayList();
                // When there is no DUT or no samples, both lists stay empty but are still added,
                // so the calculator always receives two entries.
                if (controller.DutData.GetDut() != null && controller.DutData.Count > 0)
                {
                    
                    for (int i = 0; i < userDisplay.XAxis.PlotPoints; i++)
                    {

                        tmpList.Add(controller.DutData[i]);

                    }

                    for (int i = userDisplay.XAxis.PlotPoints; i < controller.DutData.Count; i++)
                    {
                        origList.Add(controller.DutData[i]);
                    }
                }
                controller.DataList.Add(tmpList);
                controller.DataList.Add(origList);
            }
        }


        public void CalculateSMaxMulti()
        {
            try
            {
                foreach (PlotController controller in plotControllers) //Calculate the SMax for each cursor
                {
                    // The calculator receives the two-list DataList built by PrepareData and also
                    // keeps SMaxIndex, which DisplaySMaxvalues reads afterwards.
                    controller.Smax = controller.Calculator.CalculateSMax(controller.DataList);
                }
                DisplaySMaxvalues();
            }
            catch (Exception err)
            {
                // Any failure, whether in calculation or display, is rethrown with this message,
                // and the original exception is kept as the inner exception.
                throw new Exception("Error in calculation SMax", err);
            }
        }


        private void DisplaySMaxvalues()
        {
            // The readout is cleared first, so repeated calls replace the rows rather than adding
            // to them.
            PrepareReadOut();

            // readOutIndex advances by two per controller (peak row, then cursor row), while
            // countIndex advances by one and selects that controller's pair of cursor strings.
            int readOutIndex = 0;
            int countIndex = 0;

            //Display the collected data.
            Action<int, string, SortedList> displayDataHandler = (index, value, cursorStrings) =>
            {
                // Coloured rows, which carry the cursor strings, are used only when more than one
                // measurement is shown.
                if(this.setting.ShowMeasurements.Length >1)
                    DisplayInReadOutColored(index, value, cursorStrings);
                else
                    DisplayInReadOut(index, value);
            };

            foreach (PlotController controller in plotControllers) //loop all avaible SMax calculators, attached to a cursor.
            {
                double xSmax = 0;
                SortedList cursorStrings = null;
                

                // The peak's sample index is mapped to an x value; in orbit mode the display is
                // cast to OrbitDisplay, which has its own lookup methods.
                xSmax = this.setting.PlotMode == PlotModel.PlotModes.OrbitPlot ? ((OrbitDisplay)userDisplay).GetXval(controller.Calculator.SMaxIndex) : userDisplay.GetXvalue(controller.Calculator.SMaxIndex);
                cursorStrings = this.setting.PlotMode == PlotModel.PlotModes.OrbitPlot ? ((OrbitDisplay)userDisplay).GetOverlayValue(xSmax, true) : userDisplay.GetOverlayValues(xSmax); 
               
                IYaxis axis;
                string yvalues = string.Empty;

                // Each loaded measurement whose y axis exists overwrites yvalues, so the last such
                // measurement in ShowMeasurements decides the text.
                foreach (ShowMeasurement measurement in setting.ShowMeasurements)
                {
                    if (((IModel)measurement.Measurement).IsLoaded)
                    {
                        axis = userDisplay.GetYAxis(measurement.Measurement);
                        if (axis != null)
                            yvalues = axis.FormattedDiff(controller.Smax, axis.UnitText);
                    }
                }


                yvalues = yvalues.Replace("\t", " ");
                // Rounding comes after the overlay lookup, so cursorStrings use the unrounded x
                // value. For example, 12.34567 becomes 12.346, and any x smaller than 0.0005
                // becomes 0, which matters for the no-data checks below.
                xSmax = Math.Round(xSmax, 3);
                string xvalues = xSmax.ToString() + " " + userDisplay.XAxis.UnitText;
                string value = xvalues + " [# " + controller.Calculator.SMaxIndex + "] " + yvalues;
                // A result that is zero in peak, index and x is shown as the no-data text instead
                // of numbers.
                if (controller.Smax == 0 && controller.Calculator.SMaxIndex == 0  && xSmax == 0)
                    value = TextRepository.Instance.GetText("Plot.NoData.Text");

                displayDataHandler(readOutIndex, value, cursorStrings);


                string StringA = null;
                string StringB = null;
                if (cursorStrings != null)
                {
                    if (cursorStrings.Count > 0)
                    {
                        // Controller n reads cursor strings at positions 2n and 2n+1. For example,
                        // the second controller (countIndex 1) reads entries 2 and 3; the even
                        // entry is labelled as the Y channel and the odd entry as the X channel.
                        if (((CursorString)cursorStrings.GetByIndex(countIndex * 2)).text != "")
                            StringB = ((CursorString)cursorStrings.GetByIndex(countIndex * 2)).text.Replace("\t", " ");
                    }
                    if (cursorStrings.Count > 1)
                    {
                        if (((CursorString)cursorStrings.GetByIndex(countIndex * 2 + 1)).text != "")
                            StringA = ((CursorString)cursorStrings.GetByIndex(countIndex * 2 + 1)).text.Replace("\t", " ");
                    }
                }
                
                readOutIndex++;
                value = TextRepository.Instance.GetText("Plot.SMaxReadOutController.ChannelX.Text") + ": " + StringA + TextRepository.Instance.GetText("Plot.SMaxReadOutController.ChannelY.Text") + ": " + StringB;
                // This check ignores the index, unlike the first row, so a zero peak at x 0 shows
                // no data here as well.
                if (controller.Smax == 0 && xSmax == 0)
                    value = TextRepository.Instance.GetText("Plot.NoData.Text");
                displayDataHandler(readOutIndex, value, cursorStrings);
                readOutIndex++;
                countIndex++;
                
             }
            
        }

        private void PrepareReadOut()
        {
            readOut.ListboxVisible = true;
            readOut.lblTitle.Text = TextRepository.Instance.GetText("Plot.ToggleSMaxCommand.Text");
            readOut.ClearAllvalues();
        }

        private void DisplayInReadOut(int index, string value)
        {
            this.readOut.AddValue(index, value);
        }
        private void DisplayInReadOutColored(int index, string value, SortedList cursorStrings)
        {
            this.readOut.AddValue(index, value, cursorStrings);
        }
        
    }

    /// <summary>
    /// Private Class to support narrow coupling in the class SMaxReadOutController
    /// </summary>
    class PlotController
    {

        public SMaxPeakCalculator Calculator { get; set; }

        public DualTime DutData { get; set; }
        
        /// <summary>
        /// Set by CalculateSMaxMulti and passed to the y axis formatter when the row is displayed.
        /// </summary>
        public double Smax { get; set; }

        /// <summary>
        /// Filled by PrepareData with the leading-samples list and the remaining-samples list, in
        /// that order.
        /// </summary>
        public ArrayList DataList = new ArrayList();

    }
}
