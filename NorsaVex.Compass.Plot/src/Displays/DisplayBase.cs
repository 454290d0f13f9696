/*
 * Resamples a raw scalar series onto a fixed number of plot points, maps between plot indexes, x
 * values and axis labels, hands the drawable result to a chart driver, and relays cursor changes
 * to registered handlers. The constructors read the axis point count, take the start x and step
 * from the raw series, and store a resampled copy; GetXvalue, GetXLabel and the cursor handlers
 * all read that copy. Cursors are kept by string key while their external handlers are kept by
 * cursor object, and the class puts its own handler between each cursor and that external handler.
 * Each cursor event arrives with positions as plot indexes; the class rewrites them as x values
 * and labels before passing it on. GetSelection buckets samples in one forward pass, ParseData
 * folds bucket pairs into min/max values, and the export helpers reuse the same selection over the
 * XFrom..XTo window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



using System.Drawing;


using log4net;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Displays
{
	/// <summary>
	/// Most lookup and resampling members are virtual, so subclasses can replace how points are
	/// selected and read while keeping the cursor wiring.
	/// </summary>
	public class DisplayBase : IDisplay
	{
        #region DisplayBase, IDisplay members
        /// <summary>
        /// Set only by the three-argument constructor; Refresh writes the chart data to it.
        /// </summary>
        protected ChartDriver driver;
        protected ChartDriver selectorDriver;
        
        protected IuiCursor uiCursor;
        protected IYaxis mainAxis;
        protected IXaxis xAxis;

        /// <summary>
        /// Maps the string key given to CursorAdd to the cursor object; CursorRemove and
        /// RemoveAllCursors work through these keys.
        /// </summary>
        protected Hashtable cursors;
        /// <summary>
        /// Keyed by the cursor object, not by the string key, and holds the external handler that
        /// the Notify methods invoke after positions are converted.
        /// </summary>
        protected Hashtable delegates;
        protected Hashtable limits;

        protected IList references; // References
        /// <summary>
        /// xfrom and xto hold the x window that the export helpers resample over; only the
        /// constructors and the property setters change them.
        /// </summary>
        private double xfrom;
        private double xto;



        /// <summary>
        /// XAxis must be assigned before anything else, because plotresolution and GetSelection
        /// both read it. While this runs source is still null, so GetXvalue falls back to the raw
        /// series. Example: raw first X 100, raw XResolution 0.5, PlotPoints 200 gives XFrom 100
        /// and XTo 100 + 0.5 * 199 = 199.5. The resampled source then spans 100..199.5 in 200
        /// buckets of (99.5 / 200) = 0.4975. With a null or empty series, source stays null and
        /// XFrom and XTo stay 0.
        /// </summary>
        public DisplayBase(IScalarData rawsovs, IXaxis xAxis)
        {
            CILsource = rawsovs;
            XAxis = xAxis;
            plotresolution = XAxis.PlotPoints;
            if (CILsource != null && CILsource.Count > 0)
            {
                XFrom = GetXvalue(0);
                XTo = GetXvalue(plotresolution - 1);
                source = GetSelection(GetXvalue(0), GetXvalue(plotresolution - 1), CILsource);
            }

            cursors = new Hashtable();
            delegates = new Hashtable();
            
        }

        /// <summary>
        /// Same setup as the two-argument constructor, but it also keeps the driver that Refresh
        /// needs.
        /// </summary>
        public DisplayBase(ChartDriver driver, IScalarData rawsovs, IXaxis xAxis)
        {
            this.driver = driver;
            CILsource = rawsovs;
            XAxis = xAxis;
            plotresolution = XAxis.PlotPoints;
            if (CILsource != null && CILsource.Count > 0)
            {
                XFrom = GetXvalue(0);
                XTo = GetXvalue(plotresolution - 1);
                source = GetSelection(GetXvalue(0), GetXvalue(plotresolution - 1), CILsource);
            }

            cursors = new Hashtable();
            delegates = new Hashtable();

        }


        public double XFrom
        {
            get
            {
                return xfrom;
            }
            set
            {
                xfrom = value;
            }
        }

        public double XTo
        {
            get
            {
                return xto;
            }
            set
            {
                xto = value;
            }
        }

        public IXaxis XAxis
        {
            get
            {
                return xAxis;
            }
            set
            {
                xAxis = value;
            }
        }

        /// <summary>
        /// On time and date-time axes, GetSelection compares bucket boundaries with this time, so a
        /// value is not carried into buckets past it. GetYValue and the machine-state export helper
        /// also read it.
        /// </summary>
        public DateTime RequestTime
        {
            get
            {
                return requestTime;
            }
            set
            {
                requestTime = value;
            }
        }

        #region Raise cursor changes
        /// <summary>
        /// Each Notify method uses the same pattern: look up the handler stored for this cursor and
        /// call it only if it has the matching delegate type. A cursor with no entry, or one whose
        /// stored handler has another delegate type, is ignored without an error.
        /// </summary>
        public void CursorNotify(object cursor, CursorEventArgs ce)
        {
            if (delegates.Contains(cursor))
            {
                CursorEventHandler del = delegates[cursor] as CursorEventHandler;
                if (del != null)
                    del.Invoke(cursor, ce);
            }
        }
        public void Cursor3DWaterNotify(object cursor, Cursor3DWaterEventArgs ce)
        {
            if (delegates.Contains(cursor))
            {
                Cursor3DWaterEventHandler del = delegates[cursor] as Cursor3DWaterEventHandler;
                if (del != null)
                    del.Invoke(cursor, ce);
            }
        }
        public void DeltaNotify(object cursor, DeltaEventArgs de)
        {
            if (delegates.Contains(cursor))
            {
                DeltaEventHandler del = delegates[cursor] as DeltaEventHandler;
                if (del != null)
                    del.Invoke(cursor, de);
            }
        }
        public void DeltaDiffNotify(object cursor, DeltaDiffEventArgs de)
        {
            if (delegates.Contains(cursor))
            {
                DeltaDiffEventHandler del = delegates[cursor] as DeltaDiffEventHandler;
                if (del != null)
                    del.Invoke(cursor, de);
            }
        }
        public void TrendNotify(object cursor, TrendEventArgs te)
        {
            if (delegates.Contains(cursor))
            {
                TrendEventHandler del = delegates[cursor] as TrendEventHandler;
                if (del != null)
                    del.Invoke(cursor, te);
            }
        }
        public void HarmoNotify(object cursor, HarmonicEventArgs he)
        {
            if (delegates.Contains(cursor))
            {
                HarmonicEventHandler del = delegates[cursor] as HarmonicEventHandler;
                if (del != null)
                    del.Invoke(cursor, he);
            }
        }
        public void SidebandNotify(object cursor, SidebandEventArgs he)
        {
            if (delegates.Contains(cursor))
            {
                SidebandEventHandler del = delegates[cursor] as SidebandEventHandler;
                if (del != null)
                    del.Invoke(cursor, he);
            }
        }
        #endregion        

        #region Add a cursor
        /// <summary>
        /// A key that is already present makes the whole call do nothing: there is no subscription
        /// and the handler is not stored. Because the delegates table is keyed by cursor object,
        /// adding one cursor under a second key keeps the first handler stored for it. The other
        /// CursorAdd overloads follow the same rules for their own cursor kinds.
        /// </summary>
        public void CursorAdd(string key, ICursor curs, CursorEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.CursorChanged += new CursorEventHandler(curs_CursorChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, ICursor3DWater curs, Cursor3DWaterEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.Cursor3DWaterChanged += new Cursor3DWaterEventHandler(curs_Cursor3DWaterChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, IDeltaDiffCursor curs, DeltaDiffEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.DeltaDiffChanged += new DeltaDiffEventHandler(curs_DeltaDiffChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, ITrendCursor curs, TrendEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.TrendChanged += new TrendEventHandler(curs_TrendChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, IDeltaCursor curs, DeltaEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.DeltaChanged += new DeltaEventHandler(curs_DeltaChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, IHarmoCursor curs, HarmonicEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.HarmoChanged += new HarmonicEventHandler(curs_HarmoChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        public void CursorAdd(string key, ISidebandCursor curs, SidebandEventHandler handler)
        {
            if (!cursors.Contains(key))
            {
                cursors.Add(key, curs);
                curs.SidebandChanged += new SidebandEventHandler(curs_SidebandChanged);
                if (!delegates.Contains(curs))
                {
                    delegates.Add(curs, handler);
                }
            }
        }
        #endregion

        /// <summary>
        /// An unknown key does nothing. The stored object is tested against the cursor interfaces
        /// in this order, and the first match picks the remove routine.
        /// </summary>
        public void CursorRemove(string key)
        {
            if (cursors.Contains(key))
            {
                if (cursors[key] is ICursor)
                {
                    removeCursor(key, cursors[key] as ICursor);
                }
                else if (cursors[key] is IDeltaCursor)
                {
                    removeDeltaCursor(key, cursors[key] as IDeltaCursor);
                }
                else if (cursors[key] is IHarmoCursor)
                {
                    removeHarmoCursor(key, cursors[key] as IHarmoCursor);
                }
                else if (cursors[key] is ISidebandCursor)
                {
                    removeSidebandCursor(key, cursors[key] as ISidebandCursor);
                }
                else if (cursors[key] is IDeltaDiffCursor)
                {
                    removeDeltaDiffCursor(key, cursors[key] as IDeltaDiffCursor);
                }
                else if (cursors[key] is ICursor3DWater)
                {
                    removeCursor3DWater(key, cursors[key] as ICursor3DWater);
                }
            }
        }

        /// <summary>
        /// The keys are copied first because CursorRemove deletes entries, and removing from a
        /// Hashtable while enumerating it throws InvalidOperationException. Only string keys are
        /// gathered, which covers every key CursorAdd stores.
        /// </summary>
        public void RemoveAllCursors()
        {
            List<string> keys = new List<string>();
            foreach (object o in cursors.Keys)
            {
                if (o is String)
                {
                    keys.Add(o as String);
                }
            }
            foreach(string k in keys)
            {
                CursorRemove(k);
            }
        }

        /// <summary>
        /// Returns the live table, so changes a caller makes bypass the event subscriptions that
        /// CursorAdd and CursorRemove manage.
        /// </summary>
        public Hashtable Cursors
        {
            get
            {
                return cursors;
            }
        }

        /// <summary>
        /// Indexes 0 to 4 map to five fixed palette entries; any other value, negative ones
        /// included, returns CompassColor.Ok.
        /// </summary>
        public Color GetMeasurementColor(int i)
        {
            switch (i)
            {
                case 0:
                    return CompassColor.C1;
                case 1:
                    return CompassColor.C2;
                case 2:
                    return CompassColor.C3;
                case 3:
                    return CompassColor.C4;
                case 4:
                    return CompassColor.C5;
                default:
                    return CompassColor.Ok;
            }
        }

        /// <summary>
        /// Same mapping as GetMeasurementColor but with the second group of five palette entries;
        /// out-of-range indexes also fall back to CompassColor.Ok.
        /// </summary>
        protected Color GetCurveColor(int i)
        {
            switch (i)
            {
                case 0:
                    return CompassColor.C6;
                case 1:
                    return CompassColor.C7;
                case 2:
                    return CompassColor.C8;
                case 3:
                    return CompassColor.C9;
                case 4:
                    return CompassColor.C10;
                default:
                    return CompassColor.Ok;
            }
        }

        #region Remove a cursor
        /// <summary>
        /// Unsubscribing with a freshly built delegate works because delegate equality compares the
        /// target and method. The cursor is cleared before its table entries go, and the other
        /// remove routines keep the same order.
        /// </summary>
        private void removeCursor(string key, ICursor curs)
        {
            curs.CursorChanged -= new CursorEventHandler(curs_CursorChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        private void removeCursor3DWater(string key, ICursor3DWater curs)
        {
            curs.Cursor3DWaterChanged -= new Cursor3DWaterEventHandler(curs_Cursor3DWaterChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        private void removeDeltaDiffCursor(string key, IDeltaDiffCursor curs)
        {
            curs.DeltaDiffChanged -= new DeltaDiffEventHandler(curs_DeltaDiffChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        private void removeDeltaCursor(string key, IDeltaCursor curs)
        {
            curs.DeltaChanged -= new DeltaEventHandler(curs_DeltaChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        private void removeHarmoCursor(string key, IHarmoCursor curs)
        {
            curs.HarmoChanged -= new HarmonicEventHandler(curs_HarmoChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        private void removeSidebandCursor(string key, ISidebandCursor curs)
        {
            curs.SidebandChanged -= new SidebandEventHandler(curs_SidebandChanged);
            curs.Clear();
            cursors.Remove(key);
            if (delegates.Contains(curs))
            {
                delegates.Remove(curs);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Rebuilt on each read: a two-item list holding the axis labels for the resampled source,
        /// then the folded curve values from GetCurvePoints.
        /// </summary>
        internal virtual IList chartFXData // ChartFX
		{
			get
			{
				ArrayList cd = new ArrayList();
				cd.Add(XAxis.GetXLabels(source));
				cd.Add(GetCurvePoints(source));
				return cd;
			}
		}
		/// <summary>
		/// The x spacing between resampled points, which is the step GetSelection stored as
		/// XResolution.
		/// </summary>
		protected double plotsteps // ChartFX
		{
			get
			{
				return source.XResolution;
			}
		}
		/// <summary>
		/// The x spacing of the raw series; GetXvalue uses it only while source is null or empty.
		/// </summary>
		protected double cilsteps // ChartFX
		{
			get
			{
                return CILsource.XResolution;
			}
		}
		
		

		/// <summary>
		/// Clamps to 0..int.MaxValue and rounds with Convert.ToInt32, which rounds halves to even:
		/// 2.5 gives 2 and 3.5 gives 4. NaN fails the first comparison and returns int.MaxValue.
		/// </summary>
		public virtual int GetDataIndex(double index)
		{
			if (index <= int.MaxValue)
			{
				if (index >= 0)
				{
					return Convert.ToInt32(index);
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return int.MaxValue;
			}
		}
		/// <summary>
		/// Linear map from a plot index to x: first x plus step times index. Example: first x 100,
		/// step 0.4975, index 10 gives 104.975. Indexes are not clamped, so fractional, negative or
		/// past-the-end values extrapolate. With neither series available it returns 0.
		/// </summary>
		public virtual double GetXvalue(double index) // ChartFX
		{
			if (source != null && source.Count > 0)
			{
				return source[0].X + plotsteps *  index;
			}
			
			if (CILsource != null && CILsource.Count > 0)
			{
				return CILsource[0].X + cilsteps * index;
			} 
			return 0;
		}

        /// <summary>
        /// Inverse of GetXvalue, clamped to 0..PlotPoints; the upper bound is one past the last
        /// index. Example: 104.975 with first x 100 and step 0.4975 gives 10. With no source or a
        /// zero step it returns 0.
        /// </summary>
        public virtual double GetXIndexFromValue(double Value)
        {
            if (source != null && source.Count > 0 && plotsteps > 0)
            {
                double index = (Value - source[0].X) / plotsteps;
                double maxIndex = (double)XAxis.PlotPoints;
                return Math.Min(Math.Max(index, 0), maxIndex);
            }
            return 0;
        }

        /// <summary>
        /// Rounds the index to a sample position and clamps it to the first or last resampled
        /// point, so an out-of-range index still gets the label of an edge point.
        /// </summary>
        public virtual string GetXLabel(double index) // ChartFX
		{
			int newindex;
			if (source == null) return String.Empty;
			newindex = Convert.ToInt32(index);
			if (newindex < 0)
			{
				return XAxis.GetXLabel(source[0].X);
			} 
			if (newindex < source.Count) 
			{
				return XAxis.GetXLabel(source[newindex].X);
			} 
			return XAxis.GetXLabel(source[source.Count-1].X);
		}
		
		/// <summary>
		/// Requires data sorted by ascending X, since a single index i moves forward through all
		/// the buckets. The step is the span divided by PlotPoints, with a zero span counted as 1.
		/// For Channel, Order, MinRpm and Torsion axes the step is instead the first sample's X,
		/// which needs data to be non-empty.
		/// </summary>
		protected virtual IScalarData GetSelection(double fromIndex, double toIndex, IScalarData data)
		{
			double step = ((toIndex - fromIndex) == 0 ? 1 : (toIndex - fromIndex)) / Convert.ToDouble(xAxis.PlotPoints);

			if (xAxis.Id == Xtype.Channel || xAxis.Id == Xtype.Order || xAxis.Id == Xtype.MinRpm || xAxis.Id == Xtype.Torsion)
			{
				step = data[0].X;

			}

			ScalarDataWrapper sel = new ScalarDataWrapper(data);

			IList list = new ArrayList();
			IScalarPoint point = new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);

			// Skips samples before fromIndex, remembering the last valid one; an invalid sample
			// resets the remembered point, so a gap just before the window starts the curve as a
			// gap.
			double x = fromIndex;
			int i;
			for (i = 0; i < data.Count && data[i].X < x; i++)
			{
				if (!data[i].YLast.Invalid)
					point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)data[i].YMin), new MeasurementValue((float)data[i].YMax), new MeasurementValue((float)data[i].YLast));
				else
					point = new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
			}
			// The first output point sits at fromIndex and carries that remembered value, but only
			// when samples remain at or after fromIndex; otherwise it is invalid.
			if (i < data.Count)
				list.Add(new DefaultScalarPoint(fromIndex, new MeasurementValue((float)point.YMin), new MeasurementValue((float)point.YMax), new MeasurementValue((float)point.YLast)));
			else
				list.Add(new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue));
			// Bucket ind takes the samples with X up to fromIndex + ind * step. The last boundary
			// is fromIndex + (PlotPoints - 1) * step, so later samples are never read. Example:
			// from 0, to 10, 5 points gives step 2. Samples at 1, 3, 3.5 and 9 produce: x 0
			// invalid; x 2 from sample 1; x 4 as min/max over 3 and 3.5; x 6 and x 8 carried from
			// sample 3.5. Sample 9 is never consumed.
			for (int ind = 1; ind < xAxis.PlotPoints; ind++)
			{
				// The extreme starting values make the first valid sample in the bucket set both
				// min and max.
				MeasurementValue min = new MeasurementValue(float.MaxValue);
				MeasurementValue max = new MeasurementValue(float.MinValue);
				bool equalsMinMax = false;

                int cnt = 0;
				for (; i < data.Count && data[i].X <= fromIndex + ind * step; i++)
				{
                    cnt++;
					// A sample with invalid min and max passes on only its last value and is left
					// out of the min/max range, unless an equal-min-max sample came earlier in
					// this bucket.
					if (data[i].YMin.Invalid && data[i].YMax.Invalid && !equalsMinMax)
					///ONLY FOR FMT %!!!
					{
						point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)MeasurementValue.InvalidValue),
							new MeasurementValue((float)MeasurementValue.InvalidValue), new MeasurementValue((float)data[i].YLast));
						continue;
					}
                    // for water
                    if ((data[i].YMin == data[i].YLast) && (data[i].YMax == data[i].YLast))
                    {
                        equalsMinMax = true;
                    }

					min = MeasurementValue.Min(min, data[i].YMin);
					max = MeasurementValue.Max(max, data[i].YMax);
					point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)min), new MeasurementValue((float)max),
						new MeasurementValue((float)data[i].YLast));
				}
				// The carried value may only continue into the next bucket when the last consumed
				// sample is valid and either more data follows, the axis is not a time axis, or
				// this bucket does not reach past RequestTime. Otherwise the curve would extend
				// into the future.
				bool firstOut = i > 0 && !data[i - 1].YLast.Invalid && (i < data.Count || ((xAxis.Id != Xtype.Time && xAxis.Id != Xtype.DateTime) ||
					fromIndex + ind * step <= UnixTime.FromDateTime(RequestTime)));
				// An empty bucket outputs the point carried from the previous bucket, stamped at
				// this bucket's boundary.
				list.Add(new DefaultScalarPoint(fromIndex + ind * step, new MeasurementValue((float)point.YMin),
					new MeasurementValue((float)point.YMax), new MeasurementValue((float)point.YLast)));
				// Once carrying is not allowed, the carried point becomes invalid, so later empty
				// buckets draw a gap rather than a held value.
				if (!firstOut)
				{
					point = new DefaultScalarPoint(fromIndex + ind * step, MeasurementValue.InvalidValue,
						MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
				}
				else if (i >= data.Count || equalsMinMax)
				{
					point = new DefaultScalarPoint(fromIndex + ind * step, new MeasurementValue((float)point.YLast),
						new MeasurementValue((float)point.YLast), new MeasurementValue((float)point.YLast));
				}

				// When the bucket consumed more than one sample, the carried point is reset to the
				// final sample alone, so the aggregated range is not copied into the following
				// empty buckets.
				if (cnt > 1)
				{
					point = new DefaultScalarPoint(data[i - 1].X, new MeasurementValue((float)data[i - 1].YMin), new MeasurementValue((float)data[i - 1].YMax), new MeasurementValue((float)data[i - 1].YLast));
				}
			}
			sel.List = list;
			// GetXvalue and GetXIndexFromValue read this step back through plotsteps once the
			// result is stored as source.
			sel.XResolution = step;

			return sel;
		}

        /// <summary>
        /// Works like GetSelection, but bucket indexes covered by the Smooth result are replaced by
        /// that smoothed value, with min, max and last all equal. While such buckets are output, i
        /// does not move, so the next unsmoothed bucket consumes every sample skipped meanwhile. In
        /// unsmoothed buckets, min and max start from the carried last value, the output is
        /// flattened to that last value, and there is no reset after multi-sample buckets.
        /// </summary>
        protected virtual IScalarData GetSmoothSelection(double fromIndex, double toIndex, IScalarData data, PlotModel.SmoothType smoothType)
        {
            double step = ((toIndex - fromIndex) == 0 ? 1 : (toIndex - fromIndex)) / Convert.ToDouble(xAxis.PlotPoints);

            if (xAxis.Id == Xtype.Channel || xAxis.Id == Xtype.Order || xAxis.Id == Xtype.MinRpm || xAxis.Id == Xtype.Torsion)
            {
                step = data[0].X;

            }

            ScalarDataWrapper sel = new ScalarDataWrapper(data);
            
            IList list = new ArrayList();
            IScalarPoint point = new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);

            double x = fromIndex;
            int i;
            for (i = 0; i < data.Count && data[i].X < x; i++)
            {
                if (!data[i].YLast.Invalid)
                    point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)data[i].YMin), new MeasurementValue((float)data[i].YMax), new MeasurementValue((float)data[i].YLast));
                else
                    point = new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            }

            // The smoother runs once over the whole fromIndex..toIndex range; its result is
            // indexed by bucket number, and Start, Lenght and Spans limit which buckets use it.
            Smooth s = new Smooth(fromIndex, toIndex, data, xAxis, smoothType);
            double[] res = s.Compute();

            if (i < data.Count)
                list.Add(new DefaultScalarPoint(fromIndex, new MeasurementValue((float)point.YMin), new MeasurementValue((float)point.YMax), new MeasurementValue((float)point.YLast)));
            else
                list.Add(new DefaultScalarPoint(fromIndex, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue));

            for (int ind = 1; ind < xAxis.PlotPoints; ind++)
            {
                if (ind < res.Length && ind >= s.Start && ind <= (s.Start + s.Lenght) && PointInSpan(s.Spans, ind))
                {
                    list.Add(new DefaultScalarPoint(fromIndex + ind * step, new MeasurementValue((float)res[ind]), new MeasurementValue((float)res[ind]), new MeasurementValue((float)res[ind])));
                }
                else
                {
                    MeasurementValue min = point.YLast;
                    MeasurementValue max = point.YLast;
                    bool equalsMinMax = false;
                    for (; i < data.Count && data[i].X <= fromIndex + ind * step; i++)
                    {
                        if (data[i].YMin.Invalid && data[i].YMax.Invalid && !equalsMinMax)
                        ///ONLY FOR FMT %!!!
                        {
                            point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)MeasurementValue.InvalidValue),
                                new MeasurementValue((float)MeasurementValue.InvalidValue), new MeasurementValue((float)data[i].YLast));
                            continue;
                        }
                        // for water
                        if ((data[i].YMin == data[i].YLast) && (data[i].YMax == data[i].YLast))
                        {
                            equalsMinMax = true;
                        }

                        min = MeasurementValue.Min(min, data[i].YMin);
                        max = MeasurementValue.Max(max, data[i].YMax);
                        point = new DefaultScalarPoint(data[i].X, new MeasurementValue((float)min), new MeasurementValue((float)max),
                            new MeasurementValue((float)data[i].YLast));
                    }
                    // The carry test differs from GetSelection: it compares the axis Id with 0
                    // instead of with the Time and DateTime types.
                    bool firstOut = i > 0 && !data[i - 1].YLast.Invalid && (i < data.Count || (xAxis.Id != 0 ||
                        fromIndex + ind * step <= UnixTime.FromDateTime(RequestTime)));
                    list.Add(new DefaultScalarPoint(fromIndex + ind * step, new MeasurementValue((float)point.YLast),
                    new MeasurementValue((float)point.YLast), new MeasurementValue((float)point.YLast)));
                    if (!firstOut)
                    {
                        point = new DefaultScalarPoint(fromIndex + ind * step, MeasurementValue.InvalidValue,
                            MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
                    }
                    else if (i >= data.Count || equalsMinMax)
                    {
                        point = new DefaultScalarPoint(fromIndex + ind * step, new MeasurementValue((float)point.YLast),
                            new MeasurementValue((float)point.YLast), new MeasurementValue((float)point.YLast));
                    }
                }
                
            }
            sel.List = list;
            sel.XResolution = step;
            return sel;
        }

        /// <summary>
        /// Each span is [begin, len] and covers begin..begin+len inclusive. The walk returns false
        /// as soon as the point is below the position being checked, so spans must be in ascending
        /// order. Example: spans [5,3] and [20,2]: point 7 is true; point 12 misses 5..8 and is
        /// below 20, so false; point 2 is false at once.
        /// </summary>
        private bool PointInSpan(List<int[]> spans, int point)
        {
            foreach (int[] span in spans)
            {
                int begin = span[0];
                int len = span[1];
                for (int j = begin; j < begin + len + 1; j++)//note begin + len +1
                {
                    if (point < j)
                        return false;
                    if (point == j)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
		/// <summary>
		/// The range runs from index 0 to index PlotPoints, one step past the last point. As a
		/// result, GetSelection's new step equals the current plotsteps, unless the axis type
		/// overrides it.
		/// </summary>
		protected virtual IList GetCurvePoints(IScalarData data) // ChartFX
		{
			return GetCurvePoints(GetXvalue(0), GetXvalue(xAxis.PlotPoints), data); 
		}

        protected virtual ArrayList GetSmoothCurvePoints(double fromIndex, double toIndex, IScalarData data, PlotModel.SmoothType smoothType)
        {
            IScalarData Selected = GetSmoothSelection(fromIndex, toIndex, data, smoothType);
            return ParseData(Selected);
        }

		protected virtual ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data) // ChartFX
		{
			IScalarData Selected = GetSelection(fromIndex, toIndex, data);
			return ParseData(Selected);			
		}
		

		
		/// <summary>
		/// The base class has no value lookup and returns the type's default value.
		/// </summary>
		public virtual CursorString GetValueFromPosition(ITreeElement measurement, double index)
		{			
            return default(CursorString);
		}

        /// <summary>
        /// Walks the samples up to xvalue. Samples within one plotsteps before xvalue are merged
        /// into min/max with prevMinMax set; an earlier sample replaces the point with its own
        /// values. Example: plotsteps 0.5, xvalue 10, samples 9.2, 9.7 and 9.9: 9.2 sets the point,
        /// 9.7 and 9.9 are merged, and since 9.9 is at least 9.5 the merged point is returned. With
        /// no sample at or before xvalue the result is invalid.
        /// </summary>
        protected virtual IScalarPoint GetYValue(IScalarData Data, double xvalue)
        {
            IScalarPoint point = new DefaultScalarPoint(Data.Count > 0 ? Data[0].X : xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            int pointi = 0;
            bool firstIn = false;
            bool prevMinMax = false;
            MeasurementValue min = point.YLast;
            MeasurementValue max = point.YLast;
            for (; pointi < Data.Count && Data[pointi].X <= xvalue; pointi++)
            {
                if (Data[pointi].YMin.Invalid && Data[pointi].YMax.Invalid && !prevMinMax)
                {
                    min = MeasurementValue.InvalidValue;
                    max = MeasurementValue.InvalidValue;
                    point = new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
                    continue;
                }
                // The window runs from xvalue - plotsteps to xvalue; the final check below uses
                // the same bound.
                if (Data[pointi].X >= xvalue - plotsteps)
                {
                    min = MeasurementValue.Min(min, Data[pointi].YMin);
                    max = MeasurementValue.Max(max, Data[pointi].YMax);
                    prevMinMax = true;
                    point = new DefaultScalarPoint(xvalue, new MeasurementValue((float)min), new MeasurementValue((float)max),
                        new MeasurementValue((float)Data[pointi].YLast));
                }
                else
                {
                    point = new DefaultScalarPoint(xvalue, new MeasurementValue((float)Data[pointi].YMin),
                        new MeasurementValue((float)Data[pointi].YMax), new MeasurementValue((float)Data[pointi].YLast));
                    prevMinMax = false;
                }
            }
            // Holding the last value past the final sample is allowed only if that sample is valid
            // and either more data follows, the axis Id is nonzero, or xvalue is not after
            // RequestTime.
            firstIn = pointi > 0 ? !Data[pointi - 1].YLast.Invalid : false;
            firstIn = firstIn && (pointi < Data.Count || (XAxis.Id != 0 ||
                !(xvalue > (UnixTime.FromDateTime(RequestTime)))));
            if (pointi > 0)
            {
                if (xvalue - plotsteps <= Data[pointi - 1].X)
                {
                    return point;
                }
                else if (!firstIn)
                {
                    return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
                }
                else if (pointi >= Data.Count || prevMinMax)
                {
                    return new DefaultScalarPoint(xvalue, new MeasurementValue((float)point.YLast),
                        new MeasurementValue((float)point.YLast), new MeasurementValue((float)point.YLast));
                }
                else
                {
                    return point;
                }
            }
            else
            {
                return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            }
        }

		/// <summary>
		/// Folds bucket pairs (0,1), (2,3) and so on into two values each, so an odd PlotPoints
		/// drops its final bucket. A pair with both buckets fully invalid emits 1e108 twice.
		/// Otherwise the pair's min and max are ordered from the last value emitted. Example: last
		/// 5, pair min 3 max 8: 8 is above 5, so it emits 3 then 8. The next pair, min 2 max 6: 6
		/// is not above 8 but 2 is below it, so it emits 6 then 2.
		/// </summary>
		private ArrayList ParseData(IScalarData sdata) // ChartFX
		{
			ArrayList dest = new ArrayList();
			double lastvalue = (float)MeasurementValue.InvalidValue;
			for (int i = 0; i < xAxis.PlotPoints - 1; i += 2)
			{
				if (sdata[i].YMax.Invalid && sdata[i].YMin.Invalid && sdata[i + 1].YMax.Invalid && sdata[i + 1].YMin.Invalid)
				{
					dest.Add(1e108);
					dest.Add(1e108);
					continue;
				}
				
				if (lastvalue < Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax)))
				{
					dest.Add(Convert.ToDouble((float)MeasurementValue.Min(sdata[i].YMin, sdata[i + 1].YMin)));
					dest.Add(Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax)));
					lastvalue = Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax));
				
				}
				else if (lastvalue > Convert.ToDouble((float)MeasurementValue.Min(sdata[i].YMin, sdata[i + 1].YMin)))
				{
					dest.Add(Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax)));
					dest.Add(Convert.ToDouble((float)MeasurementValue.Min(sdata[i].YMin, sdata[i + 1].YMin)));
					lastvalue = Convert.ToDouble((float)MeasurementValue.Min(sdata[i].YMin, sdata[i + 1].YMin));
				}
				else
				{
					dest.Add(Convert.ToDouble((float)MeasurementValue.Min(sdata[i].YMin, sdata[i + 1].YMin)));
					dest.Add(Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax)));
					lastvalue = Convert.ToDouble((float)MeasurementValue.Max(sdata[i].YMax, sdata[i + 1].YMax));
				}
			}
			return dest;
		}
		#region IDisplay
        /// <summary>
        /// The cast relies on chartFXData returning an ArrayList, as the base property does; an
        /// override that returns another IList would fail here.
        /// </summary>
        public virtual void Refresh() // ChartFX
		{
			if (source == null || source.Count==0) 
				return; // avoid exception in Array.GetValue() in .NET 4.0
			
			driver.PlotdataArray = (ArrayList)chartFXData;
		}
        /// <summary>
        /// No auxiliary plot exists in the base class; subclasses override this to follow the
        /// cursor position.
        /// </summary>
        public virtual void UpdateAuxplot(double cursorPos)
        { }


        #endregion

        /// <summary>
        /// Функция, возвращающая коллекцию значений точек, видимых в текущий момент времени на графике (полученные путем выборки).
        /// </summary>
        /// <param name="scalarData">Все значения точек</param>
        /// <returns></returns>
        public NorsaVex.Compass.DataModel.IScalarData GetScalarToExport(NorsaVex.Compass.DataModel.IScalarData scalarData)
        {
            // Uses the same bucketing as the displayed curve, so the exported series has
            // PlotPoints entries over the XFrom..XTo window.
            return GetSelection(this.XFrom, this.XTo, scalarData);
        }

        /// <summary>
        /// Asks the machine-state helper for six series, indexes 0 to 5, over the same XFrom..XTo
        /// window.
        /// </summary>
        public List<double[,]> GetMsToExport(IScalarPlot plot)
        {
            List<double[,]> result = new List<double[,]>();
            MachineStateDisplayHelper msHelper = new MachineStateDisplayHelper(XAxis, RequestTime);
            for (int i = 0; i < 6; i++)
            {
                result.Add(msHelper.GetMSPoints(this.XFrom, this.XTo, plot.Data, i));
            }
            return result;
        }

        /// <summary>
        /// Splits the DeltaUnix start..end range into 60 slots. Each slot with centre t takes
        /// loaded spectra whose timestamp lies in (t - step/2, t + step/2]. Example: start 0, end
        /// 600 gives step 10, and slot 3 with t = 30 accepts (25, 35]. A spectrum is added only
        /// once, and the result follows slot order and then specData order. When the tree element
        /// has no plot extension, the list comes back empty.
        /// </summary>
        public List<IScalarData> GetHistorySpectrumToExport(IScalarDataList specData, IDictionaryEnumerator ii, NorsaVex.Compass.DataModel.Plot.PlotModel settings)
        {
            if (specData == null)
                return new List<IScalarData>();
            double step = ((settings.DeltaUnixEndTime - settings.DeltaUnixStartTime) / 60.0);
            PlotExtension ext = (PlotExtension)((ITreeElement)ii.Key).GetExtension("plot");
            List<IScalarData> lastHistSpec = new List<IScalarData>();
            for (int j = 0; j < 60; j++)
            {
                double t = (settings.DeltaUnixStartTime + j * step);
                foreach (IScalarData sData in specData)
                {
                    if (    ext != null 
                         && ((IModel)sData).IsLoaded 
                         && (UnixTime.FromDateTime(sData.TimeStamp) > t - step / 2.0) 
                         && (UnixTime.FromDateTime(sData.TimeStamp) <= t + step / 2.0) 
                         && !lastHistSpec.Contains(sData))
                    {
                        lastHistSpec.Add(sData);
                    }
                }
            }
            return lastHistSpec;
        }

        /// <summary>
        /// All three lists must have the same length, or an ArgumentException is thrown. Fewer than
        /// 2 or more than 360 points return the input lists themselves. Otherwise a negative angle
        /// gets 360 added once, the points are sorted by angle, and one extra knot at the smallest
        /// angle plus 360 closes the circle. Example: angles -90, 0, 90, 180 become knots 0, 90,
        /// 180, 270 and 360.
        /// </summary>
        public void CreateSmoothPoints(ArrayList lastRe, ArrayList lastIm, ArrayList angleList, out ArrayList newRe, out ArrayList newIm)
        {
            if(angleList.Count!=lastRe.Count || angleList.Count != lastIm.Count || lastRe.Count != lastIm.Count)
                throw new ArgumentException("Input list must have matching lengths.");

            if (lastRe.Count < 2 || lastRe.Count > 360)
            {
                newRe = lastRe;
                newIm = lastIm;
            }
            else 
            {
                var angleRe = angleList
                                .ToArray(typeof(double))
                                .Cast<double>()
                                .ToArray()
                                .Select(v => v < 0 ? v + 360 : v)
                                .Select((v, i) => new { angle = v, re = (double)lastRe[i], im = (double)lastIm[i] })
                                .OrderBy(x => x.angle)
                                .ToList();

                double lastAngle = angleRe.Last().angle;
                double deltaAngle = angleRe.First().angle + 360 - lastAngle;
                angleRe.Add(new { angle = lastAngle + deltaAngle, re = (double)lastRe[0], im = (double)lastIm[0] });

                double[] x = angleRe.Select(v => v.angle).ToArray();
                double[] f1 = angleRe.Select(v => v.re).ToArray();
                double[] f2 = angleRe.Select(v => v.im).ToArray();

                // Both curves are evaluated at the whole degrees 0..359, so the outputs always
                // have 360 entries.
                double[] xx = Enumerable.Range(0, 360).Select(k => (double)k).ToArray();

                double[] v1;
                // Boundary type -1 on both ends, which ALGLIB treats as a periodic spline, matches
                // the closed circle made by the extra knot.
                alglib.spline1dconvcubic(x, f1, x.Length, -1, 0.0, -1, 0.0, xx, xx.Length, out v1);

                double[] v2;
                alglib.spline1dconvcubic(x, f2, x.Length, -1, 0.0, -1, 0.0, xx, xx.Length, out v2);

                newRe = new ArrayList(v1);
                newIm = new ArrayList(v2);
            }
        }

		#region cursors handlers
        /// <summary>
        /// The position arrives as a plot index. In range, the label is read from the index before
        /// Position is overwritten with the x value. ArrayIndex is then computed from that
        /// converted value. A NaN position fails the range test and goes to the out-of-range
        /// branch, which sets Position to 0 and still notifies.
        /// </summary>
        private void curs_CursorChanged(object sender, global::NorsaVex.Compass.Plot.PlotCursor.CursorEventArgs e)
        {
            if (e.Position >= 0 && e.Position < XAxis.PlotPoints)
            {
                e.PositionValue = GetXLabel(e.Position);
                e.Position = GetXvalue(e.Position);
                e.ArrayIndex = GetDataIndex(e.Position);
                if (!Double.IsNaN(e.Position))
                {
                    CursorNotify(sender, e);
                }
            }
            else
            {
                e.PositionValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position = 0;
                CursorNotify(sender, e);
            }
        }
		
		/// <summary>
		/// Same conversion as the plain cursor handler, forwarded through the 3D water handler
		/// type.
		/// </summary>
		private void curs_Cursor3DWaterChanged(object sender, global::NorsaVex.Compass.Plot.PlotCursor.Cursor3DWaterEventArgs e) // ChartFX
		{
            if (e.Position >= 0 && e.Position < XAxis.PlotPoints)
            {
                e.PositionValue = GetXLabel(e.Position);
                e.Position = GetXvalue(e.Position);
                e.ArrayIndex = GetDataIndex(e.Position);
                if (!Double.IsNaN(e.Position))
                {
                    Cursor3DWaterNotify(sender, e);
                }
            }
            else
            {
                e.PositionValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position = 0;
                Cursor3DWaterNotify(sender, e);
            }
        }

        /// <summary>
        /// Each position is converted or replaced on its own; an out-of-range one becomes 0 with
        /// the out-of-range text. The event is forwarded only when neither converted value is NaN.
        /// </summary>
        private void curs_DeltaDiffChanged(object sender, NorsaVex.Compass.Plot.PlotCursor.DeltaDiffEventArgs e)
        {
            if (e.Position1 >= 0 && e.Position1 < XAxis.PlotPoints)
            {
                e.Position1Value = GetXLabel(e.Position1);
                e.Position1 = GetXvalue(e.Position1);
            }
            else
            {
                e.Position1Value = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position1 = 0;
            }
            if (e.Position2 >= 0 && e.Position2 < XAxis.PlotPoints)
            {
                e.Position2Value = GetXLabel(e.Position2);
                e.Position2 = GetXvalue(e.Position2);
            }
            else
            {
                e.Position2Value = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position2 = 0;
            }
            if (!Double.IsNaN(e.Position1) && !Double.IsNaN(e.Position2))
            {
                DeltaDiffNotify(sender, e);
            }
        }
        
        /// <summary>
        /// Same two-position conversion as the delta-diff handler, forwarded to the trend handler.
        /// </summary>
        private void curs_TrendChanged(object sender, NorsaVex.Compass.Plot.PlotCursor.TrendEventArgs e)
        {
            if (e.Position1 >= 0 && e.Position1 < XAxis.PlotPoints)
            {
                e.Position1Value = GetXLabel(e.Position1);
                e.Position1 = GetXvalue(e.Position1);
            }
            else
            {
                e.Position1Value = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position1 = 0;
            }
            if (e.Position2 >= 0 && e.Position2 < XAxis.PlotPoints)
            {
                e.Position2Value = GetXLabel(e.Position2);
                e.Position2 = GetXvalue(e.Position2);
            }
            else
            {
                e.Position2Value = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position2 = 0;
            }
            if (!Double.IsNaN(e.Position1) && !Double.IsNaN(e.Position2))
            {
                TrendNotify(sender, e);
            }
        }
        
        /// <summary>
        /// When zooming, values are converted with no range check and labelled as the x value to
        /// three decimals rather than by the axis. Labels are formatted before the values are
        /// overwritten. Outside zoom, only FromValue &gt;= 0 and ToValue &lt; PlotPoints are
        /// checked; otherwise both ends become 0 with the out-of-range text and are still
        /// forwarded.
        /// </summary>
        private void curs_DeltaChanged(object sender, NorsaVex.Compass.Plot.PlotCursor.DeltaEventArgs e)
        {
            if (e.zoom)
            {
                e.FromLabel = String.Format("{0:0.000}", GetXvalue(e.FromValue));
                e.ToLabel = String.Format("{0:0.000}", GetXvalue(e.ToValue));

                {
                    e.FromValue = GetXvalue(e.FromValue);
                    e.ToValue = GetXvalue(e.ToValue);
                }
                if (!Double.IsNaN(e.FromValue) && !Double.IsNaN(e.ToValue))
                {
                    DeltaNotify(sender, e);
                }
            }
            else if (e.FromValue >= 0 && e.ToValue < XAxis.PlotPoints)
            {
                e.FromLabel = GetXLabel(e.FromValue);
                e.ToLabel = GetXLabel(e.ToValue);

                {
                    e.FromValue = GetXvalue(e.FromValue);
                    e.ToValue = GetXvalue(e.ToValue);
                }
                if (!Double.IsNaN(e.FromValue) && !Double.IsNaN(e.ToValue))
                {
                    DeltaNotify(sender, e);
                }
            }
            else
            {
                e.FromLabel = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.ToLabel = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.FromValue = 0;
                e.ToValue = 0;
                DeltaNotify(sender, e);
            }
        }

        /// <summary>
        /// Zoom skips the range checks. Labels come from XAxis.GetXLabel on the converted x value
        /// rather than from GetXLabel, so they are not snapped to a sample position. The event is
        /// forwarded unless Position is NaN, whatever happens to FreqHarmoSelected.
        /// </summary>
        private void curs_HarmoChanged(object sender, NorsaVex.Compass.Plot.PlotCursor.HarmonicEventArgs e)
        {
            if (e.Position >= 0 && e.Position < XAxis.PlotPoints || e.Zoom)
            {
                e.PositionValue = XAxis.GetXLabel(GetXvalue(e.Position));
                e.Position = GetXvalue(e.Position);
            }
            else
            {
                e.PositionValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.Position = 0;
            }
            if (e.FreqHarmoSelected >= 0 && e.FreqHarmoSelected < XAxis.PlotPoints || e.Zoom)
            {
                e.FreqHarmoSelectedValue = XAxis.GetXLabel(GetXvalue(e.FreqHarmoSelected));
                e.FreqHarmoSelected = GetXvalue(e.FreqHarmoSelected);
            }
            else
            {
                e.FreqHarmoSelectedValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.FreqHarmoSelected = 0;
            }
            if (!Double.IsNaN(e.Position))
            {
                HarmoNotify(sender, e);
            }
        }

        /// <summary>
        /// Same pattern as the harmonic handler. DeltaValue is labelled directly from e.Delta
        /// without index conversion, and only in the in-range or zoom branch; otherwise it keeps
        /// its incoming value.
        /// </summary>
        private void curs_SidebandChanged(object sender, NorsaVex.Compass.Plot.PlotCursor.SidebandEventArgs e)
        {
            if (e.PositionCentral >= 0 && e.PositionCentral < XAxis.PlotPoints || e.Zoom)
            {
                e.PositionCentralValue = XAxis.GetXLabel(GetXvalue(e.PositionCentral));
                e.PositionCentral = GetXvalue(e.PositionCentral);
            }
            else
            {
                e.PositionCentralValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.PositionCentral = 0;
            }
            if (e.FreqModulSelected >= 0 && e.FreqModulSelected < XAxis.PlotPoints || e.Zoom)
            {
                e.FreqModulSelectedValue = XAxis.GetXLabel(GetXvalue(e.FreqModulSelected));
                e.FreqModulSelected = GetXvalue(e.FreqModulSelected);

                e.DeltaValue = XAxis.GetXLabel(e.Delta);
            }
            else
            {
                e.FreqModulSelectedValue = TextRepository.Instance.GetText("Plot.OutOfRange.Text");
                e.FreqModulSelected = 0;
            }
            if (!Double.IsNaN(e.PositionCentral))
            {
                SidebandNotify(sender, e);
            }
        }
		#endregion

        #region Private data
        /// <summary>
        /// Copied from PlotPoints once at construction and not refreshed if the axis changes later.
        /// </summary>
        protected int plotresolution;
        /// <summary>
        /// Resampled copy built by the constructor; GetXvalue, GetXLabel, plotsteps and Refresh all
        /// read it.
        /// </summary>
        protected IScalarData source;
        /// <summary>
        /// The series passed to the constructor; GetXvalue falls back on it while source is
        /// missing.
        /// </summary>
        protected IScalarData CILsource; // raw aggregations 
        protected DateTime requestTime;
        #endregion
    }
  
}
