/*
 * Draws spectra as a waterfall chart, one curve per overlay stacked along a Z axis. Refresh walks
 * the overlays and adds one curve and one point list for each plot whose units are loaded. It then
 * hands chartFXData, the X labels followed by those lists, to the chart driver. For CPB X axes
 * (Cpb), the X index mapping, readouts, selection and 3D points come from the helper and the CIL
 * lines; other axes reduce the raw data to plot points through GetSelection and GetCurvePoints.
 * The constructor sets the reduction factor and the spectrum pins that the X axis then uses.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.Displays
{
	public class WaterfallDisplay : Display
	{
		/// <summary>
		/// Supplies the spectrum line count for XAxis.SpectrumPins; when it is not loaded yet,
		/// DetailsProviderPhysicalsChanged applies the count later.
		/// </summary>
		private readonly PhysicalsProvider _detailsProvider;
        private readonly CPBDisplayHelper _cpbHelper = new CPBDisplayHelper();
		#region Constructors
		public WaterfallDisplay(ChartDriver chart, IScalarData rawsovs, IXaxis xAxis,ITreeElement id) : base(chart, rawsovs, xAxis)
		{
			commonAxis=new ArrayList();
			definedAxis=new SortedList();
			MainSetup = new ChartSetup(DisplayDriverType.Waterfall);
            AuxSetup = new ChartSetup(DisplayDriverType.Overlay);
			chart.Init();
			// GetCurvePoints collapses each group of ReductionFactor plot points into one drawn
			// value, and GetYValue widens its readout window to the same group.
			XAxis.ReductionFactor=NorsaVex.Compass.DataModel.Plot.PlotDisplay.ReductionFactor(XAxis.Id);
			_detailsProvider=new PhysicalsProvider(id);
			if(_detailsProvider.IsLoaded)
			{
				XAxis.SpectrumPins=_detailsProvider.Physicals.LinesOfSpectrum;
			}
			else
			{
				// The physicals are not loaded yet, so SpectrumPins is set by the handler once
				// they are, not here.
				_detailsProvider.Register(DetailsProviderPhysicalsChanged);
			}
		}
		#endregion
		/// <summary>
		/// Every measurement shares the first common axis; the argument is not consulted, and null
		/// comes back before any axis is defined.
		/// </summary>
		public override IYaxis GetYAxis(ITreeElement measurement)
		{
			if(commonAxis.Count>0) 
			{								
				return commonAxis[0] as IYaxis;
			}
			return null;
		}
		#region Methods
		/// <summary>
		/// Index 0 holds the X labels and each later entry one overlay's points, in the order
		/// Refresh added them, so the series order matches the curve order in MainSetup.
		/// </summary>
		internal override IList chartFXData
		{
			get 
			{
				ArrayList cfxdata=new ArrayList();
				cfxdata.Add(xAxis.GetXLabels(source));
				foreach(IList overlay in overlayPoints) 
				{
					cfxdata.Add(overlay);
				}
				return cfxdata;
			}		
		}

        /// <summary>
        /// Counts the CIL lines whose X is below value, which gives the first line at or above it,
        /// and returns the centre of that line's band. Example: StartIndex 0, Steps 4, lines at 10,
        /// 20, 30 and value 20 give index 1 and 4 + 2 = 6; a value past the last line gives the
        /// band after it.
        /// </summary>
        public override double GetXIndexFromValue(double value)
        {
            if (!Cpb) return base.GetXIndexFromValue(value);

            int index =0;
            if (CILsource != null && CILsource.Count > 0)
            {
                while (index < CILsource.Count && CILsource[index].X < value) index++;
            }
            return (index * xAxis.Steps) + xAxis.Steps / 2 + xAxis.StartIndex;
        }

        public override string GetXLabel(double index)
        {
            if (!Cpb) return base.GetXLabel(index);
            return XAxis.GetXLabel(GetXvalue(index));
        }

        /// <summary>
        /// Inverse of GetXIndexFromValue: removes the start and half-step offset, divides by Steps,
        /// rounds to a line and clamps to the first and last line. Index 6 with Steps 4 gives (6 -
        /// 0 - 2) / 4 = 1, the line at 20. With no lines the result is 0.
        /// </summary>
        public override double GetXvalue(double index)
        {
            if (!Cpb) return base.GetXvalue(index);
            if (CILsource != null && CILsource.Count > 0)
            {
                int i = Convert.ToInt32((index - xAxis.StartIndex-xAxis.Steps/2) / xAxis.Steps);
                if (i >= CILsource.Count) return CILsource[CILsource.Count - 1].X;
                if (i >= 0) return CILsource[i].X;
                return CILsource[0].X;
            }
            return 0;
        }

        protected override IScalarPoint GetYValue(IScalarData Data, double xvalue)
		{
            IScalarPoint point = new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue,
                                                 MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);

            // CPB axes use the helper for readouts; other axes use the line-based search below.
            switch (XAxis.Id)
            {
                case NorsaVex.Compass.DataModel.Plot.Xtype.CPBC:
                case NorsaVex.Compass.DataModel.Plot.Xtype.CPBI:
                case NorsaVex.Compass.DataModel.Plot.Xtype.CPBR:
                    {
                        return _cpbHelper.GetYValue(Data, xvalue);
                    }
            }

			// Non-CPB readout: takes the min and max over the raw points from the start of the
			// reduced group that ends at xvalue up to the first point at or past xvalue.
			int index=Convert.ToInt32(GetXIndexFromValue(xvalue));
			// prevX is the X value ReductionFactor - 1 plot indices back, or 0 at the start of the
			// axis, so the readout covers the same group of points that one drawn value
			// aggregates.
			double prevX=index-xAxis.ReductionFactor+1>0? GetXvalue(index-xAxis.ReductionFactor+1):0;
			// Count + 1 marks "not found" for both bounds.
			int f=Data.Count+1;
			int l=Data.Count+1;
			for(int i=0; i<Data.Count; i++) 
			{
				if(Data[i].X>prevX)
				{
					// f is the first point after prevX.
					if((i-1>=0 && Data[i-1].X<=prevX) || i==0)
					{
						f=i;
					}
				}
				// l is the first point reaching xvalue, and it needs a predecessor below xvalue,
				// so a series whose first point is already at or past xvalue gives no bound and an
				// invalid readout.
				if(Data[i].X>=xvalue && i-1>=0 && Data[i-1].X<xvalue) 
				{
					l=i; break;
				}
			}
			if(f>Data.Count || l>Data.Count) return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
			MeasurementValue max=MeasurementValue.InvalidValue;
			MeasurementValue min=MeasurementValue.InvalidValue;
			int ind=0;
			for (int i=f; i<=l; i++) 
			{
				ind=i;
				min=MeasurementValue.Min(min,Data[i].YMin);
				max=MeasurementValue.Max(max,Data[i].YMax);
			}
			// YLast comes from the last point scanned, which is l.
			return new DefaultScalarPoint(xvalue, min, max, Data[ind].YLast);
		}
		
		protected override IScalarData GetSelection(double fromIndex, double toIndex, IScalarData data)
		{
            if (Cpb)
            {
                return _cpbHelper.GetSelection(data, XAxis);
            }
            else
            {
                ScalarDataWrapper selectedData = new ScalarDataWrapper(data);
                IList list = new ArrayList();

                // The resolution starts at a 32nd of the data's resolution, or at one X step when
                // the data has none, and doubles until PlotPoints buckets cover the span. Example:
                // no data resolution, Steps 1, 100 plot points and a span of 300 give 1, 2, then
                // 4, since 400 covers 300.
                double requestedresolution = data.XResolution != 0d ? data.XResolution/32 : xAxis.Steps;
                while (requestedresolution*xAxis.PlotPoints < toIndex - fromIndex)
                {
                    requestedresolution *= 2;
                }
                int index = 0;
                double xpoffset = 0;
                // A pin is the plot points one line spans: the physicals' pins when the lines fill
                // the plot, fewer when a few lines span 32 points each (as in SpectrumDisplay).
                double pointsPerPin = data.XResolution != 0d ? data.XResolution / requestedresolution : xAxis.PointsPerSpectrumPin;
                if (pointsPerPin > 2 && data.Count > 2)
                {
                    // Moves the emitted X by (pointsPerPin - 2) half-resolutions: 6 points per pin
                    // at resolution 4 give an offset of 8.
                    xpoffset = (pointsPerPin - 2)*requestedresolution/2;
                }
                // Window is anchored on toIndex and extends backwards, but not before the first
                // line, at fromIndex, ends the first step (with the offset: lies on the first
                // point), so a window wider than the lines starts at its first line.
                double from = Math.Max(toIndex - (requestedresolution*(xAxis.PlotPoints - 1)), fromIndex - Math.Max(requestedresolution, xpoffset));
                while (index < data.Count && data[index].X < from)
                {
                    index++;
                }
                // Each pass fills two plot points with the same aggregate, so i advances by two;
                // the first pass takes data up to from + resolution, and each later pass the next
                // two resolution widths.
                for (int i = 0; i < xAxis.PlotPoints; i++)
                {
                    // When a bucket has no data, the next unread point (or the last point) is
                    // carried in, so an empty bucket repeats that neighbour's value.
                    IScalarPoint lastPoint = index < data.Count ? data[index] : data[data.Count - 1];
                    MeasurementValue min = lastPoint.YMin;
                    MeasurementValue max = lastPoint.YMax;
                    while (index < data.Count && data[index].X <= from + (i + 1)*requestedresolution)
                    {
                        min = MeasurementValue.Min(min, data[index].YMin);
                        max = MeasurementValue.Max(max, data[index].YMax);
                        lastPoint = new DefaultScalarPoint(data[index].X, min, max, data[index].YLast);
                        index++;
                    }
                    list.Add(new DefaultScalarPoint(xpoffset + from + i*requestedresolution, lastPoint.YMin, lastPoint.YMax,
                                             lastPoint.YLast));
                    i++;
                    list.Add(new DefaultScalarPoint(xpoffset + from + i*requestedresolution, lastPoint.YMin, lastPoint.YMax,
                                             lastPoint.YLast));
                }
                // XResolution records the bucket width chosen here, not the source resolution.
                selectedData.List = list;
                selectedData.XResolution = requestedresolution;
                return selectedData;
            }
		}		
		
		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			IScalarData selectedData=GetSelection(fromIndex,toIndex,data);
			ArrayList drawpoints=new ArrayList();
			bool anyValidData=false;
			// One drawn value per ReductionFactor selected points: with 100 plot points and a
			// factor of 4, the list holds 25 values.
			for(int i=0; i<=xAxis.PlotPoints-xAxis.ReductionFactor; i+=xAxis.ReductionFactor) 
			{																	
				for(int j=0; j<xAxis.ReductionFactor; j++) 
				{
					if(!selectedData[i+j].YLast.Invalid) 
					{
						anyValidData=true; break;
					}
				}
				
				if(anyValidData==false)
				{
					drawpoints.Add(compass_null_value);
				} 
				else 
				{
					// The group draws its largest YMax, or compass_null_value when that maximum is
					// invalid.
					MeasurementValue max=new MeasurementValue((float)MeasurementValue.InvalidValue);
					for(int j=0;j<xAxis.ReductionFactor;j++)
					{
						max=MeasurementValue.Max(selectedData[i+j].YMax, max);
					}
					drawpoints.Add(max.Invalid? compass_null_value : Convert.ToDouble((float)max));
				}
				
			}
			return drawpoints;
		}
		
		/// <summary>
		/// False outside the label range or when the label is a single space.
		/// </summary>
		public bool GetZLabelValid(int index)
		{
			if(index<0 || index>=ZAxis.Labels.Count) return false;
			return ((string)ZAxis.Labels[index])!=" ";
		}

		/// <summary>
		/// For each overlay with loaded units: adopt manual scale limits, bind a displayable plot
		/// to a chart Y axis, add one width-3 curve, add its points and name it on the Z axis.
		/// </summary>
		public override void  Refresh()
		{
			IYaxis overlayYaxis=null;
			for (int n=0; n< overlays.Count; n++) 
			{
				IDictionaryEnumerator  enumerator1=GetOverLayFromDisplayIndex(n);
				if(enumerator1!=null && ((IScalarPlot)enumerator1.Value).Axis.Units.IsLoaded)
				{
					overlayYaxis=((IScalarPlot)enumerator1.Value).Axis;
					if(((IScalarPlot)enumerator1.Value).ManualOverride)
					{
						overlayYaxis.ManualOverride=true;
						overlayYaxis.Size=new ScaleSize(((IScalarPlot)enumerator1.Value).ScaleMin, ((IScalarPlot)enumerator1.Value).ScaleMax);					
					}
					if(((IScalarPlot)enumerator1.Value).Displayable) 
					{						
						overlayYaxis.PreferedChartYaxis=GetAxisIndex(overlayYaxis);
						DefineOverlayChartYaxis(overlayYaxis);
					}

                    PlotSerieSettingEx axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.C1,
                                                                             overlayYaxis.PreferedChartYaxis)
                                                          {
                                                              lineWidth = 3,
                                                              curveindex = plotserie++
                                                          };
                    ICurve curve = new Curve(axissettings);
					MainSetup.Curves.Add(curve);
					
					// A non-displayable plot still gets an empty point list, which keeps one list
					// per curve so chartFXData stays aligned with MainSetup.Curves.
					if(((IScalarPlot)enumerator1.Value).Displayable) 
					{
                        if (Cpb)
                        {
                            overlayPoints.Add(_cpbHelper.Get3DCurvePoints(((IScalarPlot)enumerator1.Value).Data, XAxis));
                        }
                        else
                        {
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo,
                                                         ((IScalarPlot)enumerator1.Value).Data));   
                        }
					} 
					else 
					{
                        if (Cpb)
                        {
                            overlayPoints.Add(_cpbHelper.Get3DCurvePoints(new EmptyCollection(), XAxis));
                        }
                        else
                        {
                            overlayPoints.Add(
                                GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                        }
					}
					ZAxis.Add((IScalarPlot)enumerator1.Value);
				}
			}
			// With no overlays, no setup or data is sent to the driver.
			if(overlays.Count>0) {
				SetupYAxes(definedAxis);
				MainSetup.xaxis=XAxis;
				driver.Setup=MainSetup;
				driver.PlotdataArray=(ArrayList)chartFXData;
				driver.LoadSetup();
				driver.LabelZAxis(ZAxis.Labels);
			}
		}		
		#endregion

        /// <summary>
        /// Applies the spectrum line count once the physicals have loaded; events before that
        /// change nothing.
        /// </summary>
        private void DetailsProviderPhysicalsChanged(object sender, EventArgs e)
        {
            if(_detailsProvider.IsLoaded)
            {
                XAxis.SpectrumPins = _detailsProvider.Physicals.LinesOfSpectrum;
            }
        }

        /// <summary>
        /// True for the three CPB X axis types; these route readouts, selection and curve points
        /// through the helper.
        /// </summary>
        private bool Cpb
        {
            get
            {
                return XAxis.Id == Xtype.CPBC || XAxis.Id == Xtype.CPBI
                       || XAxis.Id == Xtype.CPBR;
            }
        }
    }
}
