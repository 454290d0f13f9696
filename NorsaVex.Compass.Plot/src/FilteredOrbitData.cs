/*
 * Builds a filtered orbit plot from cursor values for two OrbitX1MA vibration elements. Setting
 * either element through its property rebuilds the shared FilteredOrbitSet.
 * ShowCursorPositionAsOrbit then loads the set with the cursor values and harmonic and reads back
 * a DualTime series. It wraps that series in a scalar plot with a symmetric Y axis and hands it to
 * a new OrbitDisplay. The trigger points and revolution direction are also set on the chart
 * driver.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using static NorsaVex.Compass.OrbitCalculator;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.PlotInternals;
using MachineState = NorsaVex.Compass.DataModel.MachineState;

namespace NorsaVex.Compass.Plot
{
	public class FilteredOrbitData
	{
		public SensorAngles OrbitSensorAngles { get; private set; }

		private Hashtable plotArray;
		private PlotModel Settings;
		private ITreeElement xElementX1MA = null;
		private ITreeElement yElementX1MA = null;
		private FilteredOrbitSet filteredOrbitSet;
		private IScalarReference reference;

		DualTime dualTime;

		public bool IsUserDefinedScaling = false;
		public double UserDefinedMagnitude = 0;
		
		public DualTime FilteredOrbitDutData
		{
			get { return dualTime; }
			set { dualTime = value; }
		}

		/// <summary>
		/// Builds sensor angles from the physicals; OrbitUserDisplayInit passes them to every
		/// OrbitDisplay it creates.
		/// </summary>
		public FilteredOrbitData(Hashtable plotArray, PlotModel settings, PlotPhysicals phys)
		{
			this.plotArray = plotArray;
			Settings = settings;
			OrbitSensorAngles = new SensorAngles(Settings, phys);
		}

		/// <summary>
		/// OrbitSensorAngles stays null with this constructor.
		/// </summary>
		public FilteredOrbitData(Hashtable plotArray, PlotModel settings)
		{
			this.plotArray = plotArray;
			Settings = settings;
		}


		public bool ShowCursorPositionAsOrbit(ChartDriver driver, Dictionary<HarmoType, IScalarPoint> cursorVals, int harmonic, ref OrbitDisplay orbitDisplay)
		{
			// Both elements must be assigned first. Assigning either one also creates
			// filteredOrbitSet, so it is non-null past this check.
			if(xElementX1MA == null || yElementX1MA == null)
			{
				return false;
			}

			Hashtable overlayScalarPlots = new Hashtable();

			filteredOrbitSet.SetData(cursorVals, harmonic);
			// Stores the result in the field, so FilteredOrbitDutData returns the series from the
			// latest cursor update.
			dualTime = filteredOrbitSet.GetDutCollection();
			
			IScalarPlot xElementPlot = plotArray[xElementX1MA] as IScalarPlot;

			MeasurementType filteredOrbitMeas = new MeasurementType(MachineState.Instance.AsEnum(xElementX1MA.PlotKey.MachineState), MeasName.FilteredOrbit, MonExt.Calculated, false,NodeLine.None);

			IYaxis filteredYAxis;
			ScaleSize scaleSize;

			// Both branches give an axis centred on zero, so the orbit can swing evenly either
			// way. For example, a magnitude of 2.5 gives a range of -2.5 to 2.5.
			if (IsUserDefinedScaling)
			{
				scaleSize = new ScaleSize(-UserDefinedMagnitude, UserDefinedMagnitude);
				filteredYAxis = new YaxisFilteredOrbit(){Log = false, Size = scaleSize, Meas = filteredOrbitMeas, Visible = Settings.IsPlotVisible(xElementX1MA), DisplayNumber = 0, Units = xElementPlot.Axis.Units };

			}
			else
			{
				// Enumerable.Max throws InvalidOperationException on an empty sequence, so the set
				// must produce at least one magnitude.
				float maxMagnitude = System.Linq.Enumerable.Max(dualTime.Magnitudes);
				scaleSize = new ScaleSize(-maxMagnitude, maxMagnitude);
				filteredYAxis = Axis.CreateYaxis(filteredOrbitMeas, xElementPlot.Axis.Units, Settings.ScaleMode == PlotModel.ScaleModes.LogOrExpon, scaleSize, 0, Settings.IsPlotVisible(xElementX1MA));
			}
			
			
			IScalarPlot xPlotData = new ScalarPlot(dualTime, filteredYAxis){ShowLimits = false, Limits = null, Displayable = filteredOrbitSet.DataDisplayable};
			xPlotData.ShowSnapShot = reference != null;
			xPlotData.RefPlot = reference;
			// The only overlay is keyed by the X element; OrbitUserDisplayInit adds it to the
			// display.
			overlayScalarPlots.Add(xElementX1MA, xPlotData);

			orbitDisplay = OrbitUserDisplayInit(overlayScalarPlots, driver, dualTime);
			// The range runs from index 0 to PlotPoints - 1, the last point on the X axis, so it
			// covers the whole display.
			driver.SetOrbitTriggerPoints(dualTime.GetTriggerPoints(), 0, 0, orbitDisplay.XAxis.PlotPoints - 1);

			driver.SetOrbitRevolutionDirection(dualTime.GetTriggerPoints(), 0, 0, orbitDisplay.XAxis.PlotPoints - 1);

			return (orbitDisplay != null);
		}

		public ITreeElement XElementX1MA
		{
			get
		    {
		        return xElementX1MA;
		    }
		    set
		    {
		        // Any other value is silently ignored and the previous element is kept.
		        if ((value != null)

		            && (value.Type == CommonDataModel.NodeType.Vibration)
		            && (value.Id.Measurement.Type.MeasNameEnum == MeasName.OrbitX1MA)
		            )
		        {
		            xElementX1MA = value;
		            SetupFilteredOrbitSet();
		        }
		    }
		}

		public ITreeElement YElementX1MA
		{
			set
			{	
				if((value != null) 
				&& (value.Type == CommonDataModel.NodeType.Vibration)
				&& (value.Id.Measurement.Type.MeasNameEnum == MeasName.OrbitX1MA)
				)
				{
					yElementX1MA = value;
					// A rebuild happens on each valid assignment, even while the X element is
					// still null; Init then receives that null.
					SetupFilteredOrbitSet();
				}
			}
		}

		public IScalarReference Reference
		{
			set { reference = value; }
		}

		public void SetupFilteredOrbitSet()
		{
			filteredOrbitSet = new FilteredOrbitSet();
			filteredOrbitSet.Init(xElementX1MA, yElementX1MA);
		}

		/// <summary>
		/// Creates a time-based orbit display at standard resolution, adds each entry of sumList as
		/// an overlay, and refreshes it once after all overlays are added.
		/// </summary>
		private OrbitDisplay OrbitUserDisplayInit(Hashtable sumList, ChartDriver driver, IScalarData dutData)
		{
			OrbitDisplay scDisp = null;
			Xtype xtype = Xtype.Time;

			scDisp = new OrbitDisplay(driver, dutData, Axis.CreateXaxis(xtype, PlotDisplay.Resolution(PlotModel.PlotModes.Standard)), OrbitSensorAngles, IsUserDefinedScaling);
			System.Collections.IDictionaryEnumerator enumerator = sumList.GetEnumerator();

			while (enumerator.MoveNext())
			{
				scDisp.OverlayAdd(enumerator.Key, (IScalarPlot) enumerator.Value);
			}
			scDisp.Refresh();
			return scDisp;
		}
	}
}
