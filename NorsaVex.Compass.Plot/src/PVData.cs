/*
 * Builds a parameter-variation display from a table of tree elements and their scalar plots. Show
 * makes a fresh ScalarPlot for each entry: loaded data gets a Y axis scaled to its own minimum and
 * maximum plus the manual scaling stored in the plot model for its display number. Entries without
 * a plot extension get an empty, hidden placeholder, while entries that have one but whose data is
 * not loaded are left out. UserDisplayInit then picks the X axis, creates the display and overlays
 * every collected plot.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Builds a parameter variation display from a set of scalar plots.
	/// </summary>
	public class PVData
	{
		/// <summary>
		/// Plot model read for scale mode and per-display manual scaling, and written with the
		/// vs-mode and plot mode when the display is created.
		/// </summary>
		private PlotModel Settings;

		#region Variables

		/// <summary>
		/// Keys are ITreeElement instances and values IScalarPlot; Show casts both without
		/// checking.
		/// </summary>
		private Hashtable plotArray;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public PVData(PlotModel settings, Hashtable plotArray)
		{
			Settings  = settings;
			this.plotArray = plotArray;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Shows a display.
		/// </summary>
		public Displays.Display Show(Compass.Plot.ChartDriver driver, IScalarData data, IScalarDataList dutdata)
		{
			Hashtable sumList = new Hashtable();
            MinMaxComputer minMax;
            
            foreach (DictionaryEntry entry in plotArray)
            {
            	IScalarPlot plot = null;
            	
	            // The "plot" extension supplies the measurement type for the axis; without it the
	            // entry takes the placeholder branch.
	            PlotExtension pe = (PlotExtension)((ITreeElement)entry.Key).GetExtension("plot");
			    if (pe != null)
			    {
			    	IYaxis currentAxis;
					if (((IModel)((IScalarPlot)entry.Value).Data).IsLoaded)
                    {
                        // The axis range comes from this data's minimum and maximum, converted
                        // through float; the log flag follows the model's scale mode.
                        minMax = new MinMaxComputer(((IScalarPlot)entry.Value).Data);
                        currentAxis = Axis.CreateYaxisPV(pe.MeasType,
                                                         ((IScalarPlot)entry.Value).Axis.Units,
                                                         Settings.ScaleMode == PlotModel.ScaleModes.Logarithmic,
                                                         new ScaleSize((double)(float)minMax.MinValue,
                                                         			   (double)(float)minMax.MaxValue),
                                                         ((IScalarPlot)entry.Value).Axis.DisplayNumber);

                        plot = new ScalarPlot(((IScalarPlot)entry.Value).Data, currentAxis);

                        plot.ShowLimits = ((IScalarPlot)entry.Value).ShowLimits;
                        plot.Limits = ((IScalarPlot)entry.Value).Limits;
                        plot.ShowSnapShot = ((IScalarPlot)entry.Value).ShowSnapShot;
                        plot.RefPlot = ((IScalarPlot)entry.Value).RefPlot;
                        if (plot.RefPlot != null)
                        {
                            // The reference axis range comes from the reference data, kept apart
                            // from minMax so the Displayable check below tests the main data.
                            MinMaxComputer refMinMax = new MinMaxComputer(plot.RefPlot.ReferenceData);
                            IYaxis currentRefAxis = Axis.CreateYaxisPV(pe.MeasType,
                                                                   ((IScalarPlot)entry.Value).Axis.Units,
                                                                   Settings.ScaleMode == PlotModel.ScaleModes.Logarithmic,
                                                                   new ScaleSize((double)(float)refMinMax.MinValue,
                                                                   			     (double)(float)refMinMax.MaxValue),
                                                                   ((IScalarPlot)entry.Value).Axis.DisplayNumber);
                            plot.RefPlot.ReferenceSettings = currentRefAxis;
                        }
                        // Each manual scale setting is taken from the logarithmic or linear
                        // variant matching the axis, looked up by the axis display number in
                        // ShowMeasurements.
                        plot.ManualOverride = currentAxis.Log ? Settings.ShowMeasurements[currentAxis.DisplayNumber].ManualOverrideLog :
                            Settings.ShowMeasurements[currentAxis.DisplayNumber].ManualOverrideLin;
                        plot.ScaleMax = currentAxis.Log ? Settings.ShowMeasurements[currentAxis.DisplayNumber].ScaleMaxLog :
                            Settings.ShowMeasurements[currentAxis.DisplayNumber].ScaleMaxLin;
                        plot.ScaleMin = currentAxis.Log ? Settings.ShowMeasurements[currentAxis.DisplayNumber].ScaleMinLog :
                            Settings.ShowMeasurements[currentAxis.DisplayNumber].ScaleMinLin;

                        sumList.Add(entry.Key, plot);

                        // The plot is hidden when the source plot was not displayable or either
                        // extreme of its data is invalid.
                        if (!((IScalarPlot)entry.Value).Displayable ||
                            minMax.MinValue.Invalid || minMax.MaxValue.Invalid)
                        {
                            plot.Displayable = false;
                        }
                        else
                        {
                            plot.Displayable = true;
                        }
                    }
				}				
			    else //pe == null
			    {
			    	// A placeholder with empty data and a default axis keeps the element in the
			    	// overlay set but hidden.
			    	plot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                    plot.ShowLimits = false;
                    sumList.Add(entry.Key, plot);
                    plot.Displayable = false;
			    }
			}
            // Speed is used as the X quantity only when DUT data exists and is tracking; otherwise
            // time is used.
            return UserDisplayInit(sumList, driver, data, dutdata != null && dutdata.IsTracking);
		}
		/// <summary>
		/// Sets the up both the plot mode controls and the display.
		/// </summary>
		private Displays.Display UserDisplayInit(Hashtable sumList, Compass.Plot.ChartDriver driver, IScalarData data, bool tracking)
		{
			IDictionaryEnumerator enumerator;
			Displays.Display display = null;
            // The measurement type of the first shown measurement decides the display; for
            // OneCTCurrent the model is switched to normal vs-mode and parameter-variation plot
            // mode before the PVDisplay is created.
            MeasName measname = Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.MeasNameEnum;
            Xtype xtype = tracking ? Xtype.Speed : Xtype.Time;
            
			if( measname == MeasName.OneCTCurrent)
			{
				Settings.VsMode = PlotModel.VsModes.Normal;
                Settings.PlotMode = PlotModel.PlotModes.ParameterVariation;
				display = new Displays.PVDisplay(driver, data, Axis.CreateXaxis(xtype, Settings.PlotResolution));
			}
			// Every collected plot is overlaid under its tree element key, then the display is
			// refreshed once.
			enumerator = sumList.GetEnumerator();
			while(enumerator.MoveNext())
			{
				display.OverlayAdd(enumerator.Key ,(IScalarPlot)enumerator.Value);

			}
			display.Refresh();
			return display;
		}
		#endregion
	}
}
