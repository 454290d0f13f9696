/*
 * Draws several data sets, keyed by PlotKey, as separate lines on the selector chart, each cut to
 * the window selectorStartTime..selectorEndTime. Expand and Zoom set that window before Refresh.
 * Refresh points source at each overlay's slice in turn and reads chartFXData after each one, so
 * every curve uses the X labels of the first non-empty overlay.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.PlotCursor;

namespace NorsaVex.Compass.Plot.Displays
{
	public class SelectorOverlayDisplay : SelectorDisplay
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SelectorOverlayDisplay));
        protected Hashtable SelectorOverlays
        {
            get { return this.selectorOverlays; }
        }

		private IScalarData[]	scalarDatas;
		
		private Hashtable selectorOverlays;
		private double selectorStartTime;
		private double selectorEndTime;

		public SelectorOverlayDisplay(UIDeltaCursor uidelta, ChartDriver driver, IScalarData rawsovs, DateTime reqTime, IXaxis xAxis, Boolean scalarData):base (uidelta,driver,rawsovs,reqTime, xAxis, scalarData)
		{
			selectorOverlays		=	new Hashtable();
		}

		public SelectorOverlayDisplay(UIDeltaCursor uidelta, ChartDriver driver, IScalarData rawsovs, DateTime reqTime, double min, double max, IXaxis xAxis, Boolean scalarData):base (uidelta,driver,rawsovs,reqTime, min, max, xAxis, scalarData)
		{
			selectorOverlays		=	new Hashtable();
		}

		public override void Refresh()
		{
			int index				=	0;
			ArrayList YValues		=	new ArrayList();
			ArrayList XValues		=	new ArrayList();
			ArrayList nums			=	new ArrayList();
			SelectorSetup.Curves.Clear();
			// Hashtable order is not defined, so curve order can vary, but colours follow
			// key.DisplayNumber; curve indices count only non-empty overlays.
			foreach(PlotKey key in selectorOverlays.Keys)
			{
					IScalarData overlayData	=	(IScalarData)selectorOverlays[key];
						source				=	GetSelection(selectorStartTime, selectorEndTime, overlayData);
					if(source!=null && source.Count > 0)
					{
						PlotSerieSettingEx psce	=	new PlotSerieSettingEx(GetMeasurementColor(key.DisplayNumber), 0);
						psce.curveindex			=	index;
						psce.gallery			=	ChartFX.WinForms.Gallery.Lines;
						psce.lineWidth			=	1;
						psce.Border				=	0;
						psce.marker				=	0;
						SelectorSetup.Curves.Add(new Curve(psce));
						// chartFXData is rebuilt from the source just set, so each read reflects
						// only this overlay.
						if(chartFXData != null && chartFXData.Count == 2)
						{
							XValues.Add(chartFXData[0]);
							YValues.Add(chartFXData[1]);
						}
						else
						{
							Log.ErrorFormat("Plotkey {0}: ChartFXData for OverlaySelector not available {0}", key);
						}
						index++;
					}
			}

			SelectorSetup.xaxis		=	XAxis;
			selectorDriver.Setup	=	SelectorSetup;
			selectorDriver.LoadSetup();
			// The plot data is the first overlay's X labels followed by one Y list per curve.
			if(XValues.Count>0)nums.Add(XValues[0]);
			nums.AddRange(YValues);
			selectorDriver.PlotdataArray	=	nums;
		}

		public override void Expand(double left, double right)
		{
			selectorStartTime	=	left;
			selectorEndTime		=	right;
			// base.Expand slices CILsource and calls Refresh, which this class overrides, so that
			// slice is replaced by the overlay slices.
			base.Expand (left, right);
		}

		public override void Zoom()
		{
			// Only the window changes here; Refresh sets source for each overlay.
			selectorStartTime	=	GetXvalue(delta.From);
			selectorEndTime		=	GetXvalue(delta.To);
			Refresh();
		}

		/// <summary>
		/// A key that is already present keeps its first data set, and later adds for it are
		/// ignored.
		/// </summary>
		public void AddSelectorOverlay(PlotKey key, IScalarData scalarData)
		{
			if(!selectorOverlays.Contains(key))
				selectorOverlays.Add(key, scalarData);
		}
	}
}
