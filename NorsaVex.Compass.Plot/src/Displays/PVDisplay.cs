/*
 * Builds a two-pane main chart and an auxiliary XY chart from each loaded overlay, whose samples
 * hold two curves stored back to back: the first plotresolution samples, then the next
 * plotresolution samples. Refresh resets the setups and, for each loaded overlay, adds two curves,
 * two panes, two point lists to overlayPoints and four point lists to PVList. The main driver then
 * gets chartFXData and the auxiliary driver gets PVDataList. Point lists come from three selection
 * builders: a plain copy, a min-max rescaling offset by 1, and a computed volume sweep that also
 * fills the vol fields read by SetupAuxiliaryAxes. Cursor and label lookups index CILsource using
 * the same back-to-back layout.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot.Displays
{
	public class PVDisplay : Display
	{
		/// <summary>
		/// Working values of the volume sweep in GetSelectionMOCK; each call rewrites them for
		/// every sample, so afterwards they hold the last sample's values, while s0min, s0max,
		/// volmin and volmax do not depend on the sample.
		/// </summary>
		private double phi0;
		private double phi;
		private double r;
		private double l;
		private double mu;
		private double R;
		private double s0;
		private double s0min;
		private double s0max;
		private double vol;
		private double volmin;
		private double volmax;
		private double normalizedVol;

		/// <summary>
		/// Point lists for the auxiliary chart, four per loaded overlay; it is cleared at the start
		/// of each Refresh and handed to the auxiliary driver through PVDataList.
		/// </summary>
		private ArrayList PVList = new ArrayList();

		public PVDisplay(ChartDriver driver, IScalarData source, IXaxis xAxis)
			: base(driver, source, xAxis)
		{
			commonAxis		=	new ArrayList();
			definedAxis		=	new SortedList();
			MainSetup		=	new ChartSetup(DisplayDriverType.Multi);

			// Both drivers are initialised once here, before any Refresh gives them a setup.
			driver.Init();
			driver.AuxDriver.Init();

			AuxSetup = new XYChartSetup(DisplayDriverType.Orbit);
		}

		/// <summary>
		/// Every measurement shares the first common axis; the result is null while no axis has
		/// been defined.
		/// </summary>
		public override IYaxis GetYAxis(ITreeElement measurement)
		{
			if(commonAxis.Count>0)
				return commonAxis[0] as IYaxis;
			else
				return null;
		}

		public override void Refresh()
		{
			// Everything Refresh appends to is emptied first and plotserie restarts at 0, so curve
			// indices count from 0 on each redraw; AuxSetup is replaced rather than cleared, so
			// axes added by SetupAuxiliaryAxes do not pile up.
			PVList.Clear();
			overlayPoints.Clear();
			MainSetup.Curves.Clear();
			MainSetup.Panes.Clear();
			plotserie = 0;
			AuxSetup = new XYChartSetup(DisplayDriverType.Orbit);
			for(int i = 0; i<overlays.Count; i++)
			{
				IDictionaryEnumerator enumerator=GetOverLayFromDisplayIndex(i);

				// Overlays whose axis units are not loaded add no curves, panes or point lists.
				if(enumerator!=null && (enumerator.Value as IScalarPlot).Axis.Units.IsLoaded)
				{
					IYaxis yAxis=(enumerator.Value as IScalarPlot).Axis;
					if((enumerator.Value as IScalarPlot).ManualOverride)
					{
						yAxis.ManualOverride = true;
						yAxis.Size = new ScaleSize((enumerator.Value as IScalarPlot).ScaleMin, (enumerator.Value as IScalarPlot).ScaleMax);
					}

					// Both curves of an overlay go to chart Y axis 0.
					yAxis.PreferedChartYaxis = 0;

					DefineOverlayChartYaxis(yAxis);

					//	add first curve from display
					PlotSerieSettingEx psc1	=	new PlotSerieSettingEx(CompassColor.C3, 0);
					// Each overlay takes two consecutive curve indices, in the same order as the
					// two lists it later adds to overlayPoints.
					psc1.curveindex	=	plotserie++;
					psc1.gallery		=	ChartFX.WinForms.Gallery.Lines;
					MainSetup.Curves.Add(new Curve(psc1));

					//add second curve from display
					PlotSerieSettingEx psc2	=	new PlotSerieSettingEx(CompassColor.C2, 0);
					psc2.curveindex	=	plotserie++;
					psc2.gallery		=	ChartFX.WinForms.Gallery.Lines;
					MainSetup.Curves.Add(new Curve(psc2));

					ChartPane pane = new ChartPane(new PaneSetting(1, 2, yAxis));
					MainSetup.Panes.Add(pane);

					PaneSetting paneSetting2 = new PaneSetting(0, 1, yAxis);
					paneSetting2.paneIndex	=	1;
					ChartPane pane2 = new ChartPane(paneSetting2);
					MainSetup.Panes.Add(pane2);
					
					// Displayable overlays plot both blocks rescaled, and the PV list gets, in
					// order, the volume sweep, the rescaled second block, the sweep again and the
					// rescaled first block; otherwise the data lists are empty collections over
					// XFrom to XTo, but the volume sweep is still built, so there are still four
					// PV entries.
					if((enumerator.Value as IScalarPlot).Displayable)
					{
						//	add first curve from display
						overlayPoints.Add(GetCurvePointsNORMALIZED(0, plotresolution, (enumerator.Value as IScalarPlot).Data));

						//	add second curve from display
						overlayPoints.Add(GetCurvePointsNORMALIZED(plotresolution, 2*plotresolution, (enumerator.Value as IScalarPlot).Data));

						//add data to put on PV diagram
						//add first curve from display
						PVList.Add(GetCurvePointsMOCK(0, plotresolution, (enumerator.Value as IScalarPlot).Data));

						//add second curve from display
						PVList.Add(GetCurvePointsNORMALIZED(plotresolution, 2*plotresolution, (enumerator.Value as IScalarPlot).Data));
						//add first curve from display
						PVList.Add(GetCurvePointsMOCK(0, plotresolution, (enumerator.Value as IScalarPlot).Data));

						//add second curve from display
						PVList.Add(GetCurvePointsNORMALIZED(0, plotresolution, (enumerator.Value as IScalarPlot).Data));
					}
					else
					{
						//	add first curve from display
						overlayPoints.Add(GetCurvePoints((double)XFrom, (double)XTo, new EmptyCollection(XFrom, XTo, plotresolution)));

						//	add second curve from display
						overlayPoints.Add(GetCurvePoints((double)XFrom, (double)XTo, new EmptyCollection(XFrom, XTo, plotresolution)));

						//add data to put on PV diagram
						//add first curve from display
						PVList.Add(GetCurvePointsMOCK(0, plotresolution, (enumerator.Value as IScalarPlot).Data));

						//add second curve from display
						PVList.Add(GetCurvePoints((double)XFrom, (double)XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
						//add first curve from display
						PVList.Add(GetCurvePointsMOCK(0, plotresolution, (enumerator.Value as IScalarPlot).Data));

						//add second curve from display
						PVList.Add(GetCurvePoints((double)XFrom, (double)XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
					}
				}
			}

			// chartFXData is rebuilt on each read, from the CILsource labels followed by the
			// overlayPoints lists filled above.
			MainSetup.xaxis			=	XAxis;
			driver.Setup			=	MainSetup;
			driver.LoadSetup();
			driver.SetPaneAnnotationNoGridlines(1, 0, "P");
			driver.SetPaneAnnotationNoGridlines(1, 1, "P");
			driver.PlotdataArray	=	(ArrayList)chartFXData;
			

			// Must run after the overlay loop, because it reads commonAxis[0] and the volmin and
			// volmax fields filled by GetSelectionMOCK; with no loaded overlay, commonAxis is
			// empty and the auxiliary axes are skipped.
			if(commonAxis.Count > 0)
				SetupAuxiliaryAxes();

			
			// Two auxiliary curves with fixed indices 0 and 1 are added on every Refresh, whether
			// or not any overlay was loaded.
			PlotSerieSettingEx aux1	=	new PlotSerieSettingEx(CompassColor.C2, 0, ChartFX.WinForms.Gallery.Lines);
			aux1.curveindex			=	0;
			aux1.Border = 1;
			AuxSetup.Curves.Add(new Curve(aux1));

			PlotSerieSettingEx aux2	=	new PlotSerieSettingEx(CompassColor.C3, 0, ChartFX.WinForms.Gallery.Lines);
			aux2.curveindex			=	1;
			aux2.Border = 1;
			AuxSetup.Curves.Add(new Curve(aux2));

			driver.AuxDriver.Setup			=	AuxSetup;
			driver.AuxDriver.LoadSetup();
			// PVDataList returns PVList itself, so the auxiliary driver receives the list filled
			// above.
			driver.AuxDriver.PlotdataArray	=	(ArrayList)PVDataList;
			driver.AuxDriver.ReformatXaxis();
		}

		/// <summary>
		/// Builds both auxiliary axes from copies of the first common axis. The vertical one keeps
		/// the template's scale range; the horizontal one is pinned to volmin..volmax from the
		/// volume sweep, about 4540 to 45396 with the constants in GetSelectionMOCK.
		/// </summary>
		private void SetupAuxiliaryAxes()
		{
			IYaxis XaxisTemplate	=	(IYaxis)commonAxis[0];

			//	create new axes (templates)
			IYaxis axisX				=	new YaxisPV();
			axisX.CopyFrom(XaxisTemplate);
			axisX.Log					=	XaxisTemplate.Log;
			axisX.ManualOverride		=	true; 
			axisX.Size					=	new ScaleSize(XaxisTemplate.Size.Min, XaxisTemplate.Size.Max);


			driver.AuxDriver.SetTitleSettings(1, new TitleSettings(new System.Drawing.Font("Tahoma", 8), System.Drawing.Color.Black, ChartFX.WinForms.DockArea.Top, System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Center));
			driver.AuxDriver.SetPlotTitle(1, "PV Diagram - HARDCODED");

			AuxSetup.yaxes.Add(axisX);

			//	create new axes (templates)
			IYaxis axisY				=	new YaxisPV();
			axisY.CopyFrom(XaxisTemplate);
			axisY.Log					=	XaxisTemplate.Log;
			axisY.ManualOverride		=	true;
			axisY.Size					=	new ScaleSize(volmin, volmax);
			axisY.CaptionText			=	"Volume - HARDCODED";


			((XYChartSetup)AuxSetup).HorisontalAxis = axisY;
		}

		/// <summary>
		/// Reads exactly xAxis.PlotPoints entries from the selection, so the index range must span
		/// at least that many samples; a point whose YMax and YMin are both invalid becomes
		/// compass_null_value, otherwise YLast is used.
		/// </summary>
		private ArrayList GetCurvePoints(int fromIndex, int toIndex, IScalarData data)
		{
			IScalarData	selection		=	GetSelection(fromIndex, toIndex, data);
			ArrayList	points			=	new ArrayList();

			for(int index=0; index<xAxis.PlotPoints; index++)
			{
				if(selection[index].YMax.Invalid && selection[index].YMin.Invalid)
				{
					points.Add(compass_null_value);
					continue;
				}

				points.Add(Convert.ToDouble((float)selection[index].YLast));
			}
			return points;
		}

		/// <summary>
		/// Same per-point rule as the integer overload, but the selection is made by X values
		/// through the inherited GetSelection; Refresh uses it with EmptyCollection inputs for
		/// overlays that are not displayable.
		/// </summary>
		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			IScalarData	selection		=	GetSelection(fromIndex, toIndex, data);
			ArrayList	points			=	new ArrayList();

			for(int index=0; index<xAxis.PlotPoints; index++)
			{
				if(selection[index].YMax.Invalid && selection[index].YMin.Invalid)
				{
					points.Add(compass_null_value);
					continue;
				}

				points.Add(Convert.ToDouble((float)selection[index].YLast));
			}

			return points;
		}

		/// <summary>
		/// Copies samples from fromIndex up to but not including toIndex into a wrapper of the
		/// source, keeping X, XResolution and the three Y values, each passed through float.
		/// </summary>
		private static IScalarData GetSelection(int fromIndex, int toIndex, IScalarData data)
		{
			ScalarDataWrapper PVcal				=	new ScalarDataWrapper(data);
			IList selectedData					=	new ArrayList();
			for (int i=fromIndex; i<toIndex;i++)
			{
				selectedData.Add(new DefaultScalarPoint(data[i].X,
					new MeasurementValue((float)data[i].YMin), 
					new MeasurementValue((float)data[i].YMax), 
					new MeasurementValue((float)data[i].YLast)));
			}
			PVcal.List			=	selectedData;
			PVcal.XResolution	=	data.XResolution;
			return PVcal;
		}

		/// <summary>
		/// Same per-point rule as GetCurvePoints, applied to the rescaled selection.
		/// </summary>
		private ArrayList GetCurvePointsNORMALIZED(int fromIndex, int toIndex, IScalarData data)
		{
			IScalarData	selection		=	GetSelectionNORMALIZED(fromIndex, toIndex, data);
			ArrayList	points			=	new ArrayList();

			for(int index=0; index<xAxis.PlotPoints; index++)
			{
				if(selection[index].YMax.Invalid && selection[index].YMin.Invalid)
				{
					points.Add(compass_null_value);
					continue;
				}

				points.Add(Convert.ToDouble((float)selection[index].YLast));
			}
			return points;
		}

		/// <summary>
		/// Rescales each Y value as (v - min) / (max - min) + 1, with one min and max taken over
		/// the whole range. Example: YMin values down to 2 and YMax up to 10 give a span of 8, so a
		/// YLast of 6 maps to 1.5.
		/// </summary>
		private static IScalarData GetSelectionNORMALIZED(int fromIndex, int toIndex, IScalarData data)
		{
			ScalarDataWrapper PVcal				=	new ScalarDataWrapper(data);
			IList selectedData					=	new ArrayList();

			// Max starts at 0, so it only rises for positive YMax values. Min takes the first YMin
			// and afterwards only moves down while it is positive; a zero min is replaced by the
			// next sample's YMin.
			MeasurementValue maxdata			=	new MeasurementValue(0f);
			MeasurementValue mindata			=	new MeasurementValue(0f);
			MeasurementValue aux;
			float min							=	1;

			for (int i=fromIndex; i<toIndex;i++)
			{
				if(data[i].YMax > maxdata)
				{
					maxdata						=	data[i].YMax;
				}
				if((float)mindata == 0)
				{
					mindata						=	data[i].YMin;
				}
				else
				if((float)mindata > 0)
				{
					if(mindata > data[i].YMin)
					{
						mindata					=	data[i].YMin;
					}
				}
			}

			// With an empty or flat range the divisor is 1, so values are only shifted by 1 - min.
			if(mindata < maxdata)
			{
				aux								=	new MeasurementValue((float)maxdata - (float)mindata);
			}
			else
			{
				aux								=	new MeasurementValue(1f);
			}

			for (int i=fromIndex; i<toIndex;i++)
			{
				selectedData.Add(new DefaultScalarPoint(data[i].X,
					new MeasurementValue((((float)data[i].YMin-(float)mindata)/(float)aux) + min), 
					new MeasurementValue((((float)data[i].YMax-(float)mindata)/(float)aux) + min), 
					new MeasurementValue((((float)data[i].YLast-(float)mindata)/(float)aux) + min)));
			}
			PVcal.List			=	selectedData;
			PVcal.XResolution	=	data.XResolution;
			return PVcal;
		}


		/// <summary>
		/// Same per-point rule as GetCurvePoints, applied to the computed volume sweep; data
		/// supplies only X values and XResolution.
		/// </summary>
		private ArrayList GetCurvePointsMOCK(int fromIndex, int toIndex, IScalarData data)
		{
			IScalarData	selection		=	GetSelectionMOCK(fromIndex, toIndex, data);
			ArrayList	points			=	new ArrayList();

			for(int index=0; index<xAxis.PlotPoints; index++)
			{
				if(selection[index].YMax.Invalid && selection[index].YMin.Invalid)
				{
					points.Add(compass_null_value);
					continue;
				}

				points.Add(Convert.ToDouble((float)selection[index].YLast));
			}
			return points;
		}

		/// <summary>
		/// Replaces each sample's Y values with a volume computed from its position. phi is
		/// 2π·i/(toIndex - fromIndex), so a range starting at index 0 sweeps one full turn. The
		/// displacement s0 is r·((1 - cos phi) + 1/mu - (1/mu)·sqrt(1 - mu²·sin² phi)), scaled by
		/// 0.9 and raised by s0min, and the volume is π·R²·s0.
		/// </summary>
		private IScalarData GetSelectionMOCK(int fromIndex, int toIndex, IScalarData data)
		{
			ScalarDataWrapper PVcal				=	new ScalarDataWrapper(data);
			IList selectedData					=	new ArrayList();
			for (int i=fromIndex; i<toIndex;i++)
			{
				phi0		= 0;
				phi 		= 2*Math.PI *(i)/(toIndex-fromIndex) + phi0;
				r			= 25;
				l			= 64;
				mu			= r/l;
				R			= 17;

				// With sin π = 0 and cos π = -1 this gives r·2 = 50, so s0min is 5 and s0 runs
				// from 5 at phi 0 to 50 at phi π.
				s0max		= r*((1-Math.Cos(Math.PI)) + (1/mu) - (1/mu)*Math.Sqrt(1-Math.Pow(mu,2)*Math.Pow(Math.Sin(Math.PI),2)));
				s0min		= s0max/10;
				// Example: with 360 samples, i = 90 gives phi = π/2 and sqrt(1 - 0.1526) ≈ 0.9206,
				// so s0 ≈ 25·(1 + 0.2034)·0.9 + 5 ≈ 32.08.
				s0			= (r*((1-Math.Cos(phi)) + (1/mu) - (1/mu)*Math.Sqrt(1-Math.Pow(mu,2)*Math.Pow(Math.Sin(phi),2)))*0.9)+s0min;
				vol			= Math.PI*Math.Pow(R,2)*s0;
				volmin		= Math.PI*Math.Pow(R,2)*s0min;
				volmax		= Math.PI*Math.Pow(R,2)*s0max;
				normalizedVol = vol/volmax*100;

				// All three Y values carry the same volume, so the YLast read in
				// GetCurvePointsMOCK gets it.
				MeasurementValue volValue	=	new MeasurementValue((float)vol);
				selectedData.Add(new DefaultScalarPoint(data[i].X,
					volValue, 
					volValue, 
					volValue));
			}
			PVcal.List			=	selectedData;
			PVcal.XResolution	=	data.XResolution;

			return PVcal;
		}



		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer, halves to even, so both the raw index and
		/// its rounded value are checked: with 5 points, 4.6 passes index &lt; 5 but rounds to 5.
		/// Out-of-range indexes return 0.
		/// </summary>
		public override double GetXvalue(double index)
		{
			if(CILsource != null && index<CILsource.Count && index>=0 && Convert.ToInt32(index)<CILsource.Count)
				return CILsource[Convert.ToInt32(index)].X;
			else
				return 0;
		}

		/// <summary>
		/// Same bounds rule as GetXvalue; an out-of-range index gives a single-space label.
		/// </summary>
		public override string GetXLabel(double index)
		{
			if(CILsource != null && index<CILsource.Count && index>=0 && Convert.ToInt32(index)<CILsource.Count)
				return XAxis.GetXLabel(CILsource[Convert.ToInt32(index)].X);
			else
				return " ";
		}

		/// <summary>
		/// Turns an X value into a fractional sample index, using the first X of source and the
		/// step cilsteps: first X 100, step 0.5 and value 103 give 6. An EmptyCollection or an
		/// empty CILsource gives 0.
		/// </summary>
		public override double GetXIndexFromValue(double value)
		{
			if(CILsource is EmptyCollection)
				return 0;
			else
			if(CILsource != null && CILsource.Count > 0)
				return (value - source[0].X) / cilsteps;
			else
				return 0;
		}

		/// <summary>
		/// Returns cursor readouts under keys "1" and "2": key 1 from the second-block sample
		/// (GetYValue) and key 2 from the first-block sample (GetXValue), setting DisplayNumber
		/// before each readout. Empty or non-displayable plots get the no-data text, and an index
		/// outside MinX..MaxX gets " - ".
		/// </summary>
		public override SortedList GetOverlayValues(double index)
		{
			SortedList list = new SortedList();

			foreach(IScalarPlot plot in overlays.Values)
			{
				CursorString cstr;
				if(plot.Data.Count == 0 || ((index < plot.Data.MinX && index > plot.Data.MaxX)||(!plot.Displayable)))
				{
					cstr.col = plot.Axis.CurveColor;
					cstr.text = TextRepository.Instance.GetText("Plot.NoData.Text");
					list.Add(1.ToString(), cstr);
					list.Add(2.ToString(), cstr);
				}
				else
				if(index >= plot.Data.MinX && index <= plot.Data.MaxX)
				{
					plot.Axis.DisplayNumber = 1;
					list.Add(1.ToString(), plot.Axis.GetCursorReadOut(GetYValue(index)));
					plot.Axis.DisplayNumber = 2;
					list.Add(2.ToString(), plot.Axis.GetCursorReadOut(GetXValue(index)));
				}
				else
				{
					cstr = new CursorString();
					cstr.col = plot.Axis.CurveColor;
					cstr.text = " - ";
					list.Add(1.ToString(), cstr);
					list.Add(2.ToString(), cstr);
				}
			}
			return list;
		}

		public override int GetDataIndex(double index)
		{
			return Convert.ToInt32(GetXIndexFromValue(index));
		}

		/// <summary>
		/// Rounds the index from GetXIndexFromValue and reads the first-block sample with no bounds
		/// check.
		/// </summary>
		private IScalarPoint GetXValue(double index)
		{
			int i = Convert.ToInt32(GetXIndexFromValue(index));
			return CILsource[i];
		}

		/// <summary>
		/// Reads the matching sample of the second block, plotresolution further on: with
		/// plotresolution 360, index 10 reads CILsource[370].
		/// </summary>
		private IScalarPoint GetYValue(double index)
		{
			int i = Convert.ToInt32(GetXIndexFromValue(index));
			return CILsource[i + plotresolution];
		}

		/// <summary>
		/// Rebuilt on every read: X labels for CILsource first, then one entry per overlayPoints
		/// list, in curve order.
		/// </summary>
		internal override IList chartFXData
		{
			get
			{
				IList temporary	=	new ArrayList();

				temporary.Add(XAxis.GetXLabels(CILsource));

				foreach(IList points in overlayPoints)
				{
					temporary.Add(points);
				}

				return temporary;
			}
		}

		public IList PVDataList
		{
			get
			{
				return PVList as IList;
			}
		}
	}
}
