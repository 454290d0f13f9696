/*
 * Drives a selector chart that shows source as one line and links it to a delta cursor. Setting
 * Delta subscribes to the UI cursor's DeltaChanged; each change is converted from indexes into X
 * values and labels and raised again as this class's DeltaChanged. Zoom and Expand replace source
 * with a slice of CILsource and redraw. Refresh applies a Y scale widened by 2% on each side when
 * scalarData is true.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.PlotCursor;

namespace NorsaVex.Compass.Plot.Displays
{
	public class SelectorDisplay : DisplayBase
	{
		protected		IDeltaCursor	delta;
		protected		UIDeltaCursor	uidelta;
		protected		ChartSetup	SelectorSetup;
		private			Boolean			scalarData;

		protected static readonly	log4net.ILog log = log4net.LogManager.GetLogger(typeof(SelectorDisplay));


		public SelectorDisplay(UIDeltaCursor uidelta, ChartDriver driver, IScalarData rawsovs, DateTime reqTime, IXaxis xAxis, Boolean scalarData):base (rawsovs, xAxis)
		{
			this.uidelta			=	uidelta;
			this.selectorDriver		=	driver;
			this.RequestTime		=	reqTime;
			this.scalarData			=	scalarData;
			SelectorSetup			=	new ChartSetup(DisplayDriverType.Multi);
			selectorDriver.Init();
		}

		/// <summary>
		/// Same as the first constructor, but the selector is set up with a fixed min..max scale
		/// instead of a plain Init.
		/// </summary>
		public SelectorDisplay(UIDeltaCursor uidelta, ChartDriver driver, IScalarData rawsovs, DateTime reqTime, double min, double max, IXaxis xAxis, Boolean scalarData):base (rawsovs, xAxis)
		{
			this.uidelta			=	uidelta;
			this.selectorDriver		=	driver;
			this.RequestTime		=	reqTime;
			this.scalarData			=	scalarData;
			SelectorSetup			=	new ChartSetup(DisplayDriverType.Multi);
			selectorDriver.InitializeScaledSelector(min, max);
		}

		public event DeltaEventHandler DeltaChanged;

		public void DeltaNotify(DeltaEventArgs de)
		{
			if(DeltaChanged != null)
				DeltaChanged(this, de);
		}

		/// <summary>
		/// Removes one handler added by the Delta setter and clears the cursor; each assignment to
		/// Delta adds its own handler.
		/// </summary>
		public void DeltaRemove()
		{
			uidelta.DeltaChanged -= (new DeltaEventHandler(this.delta_changed));
			Delta.Clear();
		}

		/// <summary>
		/// Refreshes the display according to the current data selection
		/// </summary>
		public virtual void Zoom()
		{
			// delta.From and delta.To are indexes, so they are converted to X values before
			// CILsource is sliced.
			source		=	GetSelection(GetXvalue(delta.From), GetXvalue(delta.To), CILsource);
			Refresh();
		}
		/// <summary>
		/// Refreshes the Display according to the new given values
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		public virtual void Expand(double left, double right)
		{
			source = GetSelection(left, right, CILsource);
			Refresh();
		}

		/// <summary>
		/// Labels are computed before FromValue and ToValue are overwritten, because both need the
		/// original index values; the rewritten args then go to DeltaChanged.
		/// </summary>
		private void delta_changed(object sender, DeltaEventArgs e)
		{
			e.FromLabel	=	GetXLabel(e.FromValue);
			e.ToLabel	=	GetXLabel(e.ToValue);
			e.FromValue	=	GetXvalue(e.FromValue);
			e.ToValue	=	GetXvalue(e.ToValue);
			DeltaNotify(e);
		}

		/// <summary>
		/// Returns the raw min and max when either is invalid or scalarData is false; otherwise
		/// widens the range by 2%: -10..50 gives -10.2..51, 20..50 gives 19.6..51, and -50..-20
		/// gives -51..-19.6.
		/// </summary>
		protected void CalculateYAxisScaling(out double min, out double max)
		{
			MinMaxComputer mmc	=	new MinMaxComputer(source);
			min					=	(float)mmc.MinValue;
			max					=	(float)mmc.MaxValue;
			if(mmc.MinValue.Invalid || mmc.MaxValue.Invalid || scalarData == false)
				return;
			else
			if((float)mmc.MinValue < 0 && (float)mmc.MaxValue >= 0)
			{
				min				=	(float)mmc.MinValue * 1.02;
				max				=	(float)mmc.MaxValue * 1.02;
			}
			else
			if((float)mmc.MinValue >= 0 && (float)mmc.MaxValue >= 0)
			{
				min				=	(float)mmc.MinValue * 0.98;
				max				=	(float)mmc.MaxValue * 1.02;
			}
			else
			if((float)mmc.MinValue < 0 && (float)mmc.MaxValue < 0)
			{
				min				=	(float)mmc.MinValue * 1.02;
				max				=	(float)mmc.MaxValue * 0.98;
			}
		}


		public IDeltaCursor Delta
		{
			get{return delta;}
			set
			{
				delta = value;
				uidelta.DeltaChanged += (new DeltaEventHandler(this.delta_changed));
			}
		}

		public IScalarData GetSelection()
		{
			return GetSelection(GetXvalue(Delta.From), GetXvalue(Delta.To), CILsource);
		}

		/// <summary>
		/// Returns the X of the last sample in from..to whose YMin or YMax is valid, or 0 if there
		/// is none.
		/// </summary>
		public virtual double GetNewestData(double from, double to)
		{
			IScalarData valueList	=	GetSelection(from, to, CILsource);
			double value			=	0;
			for(int i = 0; i < valueList.Count; i++)
			{
				if(valueList[i].YMax.Invalid && valueList[i].YMin.Invalid)
				{
					continue;
				}
				else
				{
					value = valueList[i].X;
				}
			}
			return value;
		}

		public IScalarPoint GetSelectorDisplayYValue(IScalarData data, double xvalue)
		{
			return GetYValue(data, xvalue);
		}

		public override void Refresh()
		{
			// A null or empty source draws nothing, so the previous chart stays as it was.
			if(source == null || source.Count == 0)
				return;

			SelectorSetup.Curves.Clear();

			PlotSerieSettingEx psc	=	new PlotSerieSettingEx(CompassColor.C1, 0);

			psc.curveindex=0;
			psc.gallery=ChartFX.WinForms.Gallery.Lines;
			psc.lineWidth=1;
			psc.Border=0;
			psc.marker=0;
			SelectorSetup.Curves.Add(new Curve(psc));
			SelectorSetup.xaxis		=	XAxis;
			selectorDriver.Setup	=	SelectorSetup;
			selectorDriver.LoadSetup();

			// chartFXData reads source, so the Y scale computed next matches the plotted data.
			selectorDriver.PlotdataArray	=	(ArrayList)this.chartFXData;
			double minvalue, maxvalue;
			this.CalculateYAxisScaling(out minvalue,out maxvalue);
			//to include the slider's overlapping Yvalue
			((SelectorDriver)selectorDriver).InitializeYScale(minvalue, maxvalue);
		}

		/// <summary>
		/// Two entries: X labels for source, then its points; SelectorOverlayDisplay checks for
		/// exactly this count.
		/// </summary>
		internal override IList chartFXData
		{
			get
			{
				ArrayList result=new ArrayList();
				result.Add(XAxis.GetXLabels(source));
				result.Add(GetCurvePoints(source));
                System.Diagnostics.Debug.Assert(result[0] is ArrayList);
                System.Diagnostics.Debug.Assert(result[1] is ArrayList);
				return result;
			}
		}
	}
}
