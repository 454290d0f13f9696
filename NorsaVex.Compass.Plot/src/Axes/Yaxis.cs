/*
 * Holds one vertical axis's captions, units, scale limits and label settings in protected fields
 * behind mostly virtual properties. Scale limits come either from CalculateSize, which rounds an
 * automatic maximum, or from SetUserDefinedSize, which snaps user limits. Both also set
 * LabelValue, and the Labels getter steps through the scale with it to build tick text. Cursor
 * readouts pass values and unit text through Formatter.Format together with Meas. Assigning Units
 * fills both unit strings, and assigning DisplayNumber picks the curve colour.
 */
using System;
using System.Collections;
using System.Drawing;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Common;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxis.
	/// </summary>
    public class Yaxis : IYaxis
	{
        protected string captiontext;
        protected string unittext;
        protected string unitprefix;
        protected string unittextextended;

        /// <summary>
        /// Current scale limits, starting at 0 to 0; SetUserDefinedSize writes Min and Max straight
        /// into this field rather than through the Size property.
        /// </summary>
        protected ScaleSize size;

        /// <summary>
        /// labelscaling multiplies every value in Labels, while labelvalue is the linear step or,
        /// on a log scale, the lowest decade.
        /// </summary>
        protected double labelscaling;
        protected double labelvalue;

		/// <summary>
		/// preferedchartindex is written only by the PreferedChartYaxis setter.
		/// </summary>
		protected int preferedchartyaxis;
		protected int preferedchartindex;

        protected int displaynumber;
        protected Color color;
        protected ArrayList labels = new ArrayList();
        protected int format;

        protected MeasurementType meas;
        protected MeasurementPhysicalsEx units;
        protected bool log;
        protected bool manualOverride;

        protected EngineeringUnit eng;
        protected bool compensated;
        /// <summary>
        /// Read only when Units is assigned, so it must be set before Units to get the reference
        /// unit names.
        /// </summary>
        protected bool usedAsHorizontal;

        public Yaxis()
        {
            LabelScaling = 1;
            Format = 0;
            LabelValue = 1;
            ManualOverride = false;
            Visible = true;
            size = new ScaleSize(0, 0);
            log = false;
        }

        public bool Visible { get; set; }

        /// <summary>
        /// Rounds the maximum up to 1, 2 or 5 times a power of ten; e.g. 37 gives 100, then 100/37
        /// ≥ 2 gives 50.
        /// </summary>
        protected virtual ScaleSize CalculateSize(ScaleSize scaleSize)
        {
            ScaleSize tempSize = new ScaleSize();
            if (scaleSize.Max > 0)
            {
                // The maximum first goes up to the next power of ten, e.g. 150 gives 1000; on a
                // linear scale 1000/150 is about 6.7, which is at least 5, so the result is 200.
                tempSize.Max = Math.Pow(10, Math.Ceiling(Math.Log10(scaleSize.Max)));
                if (!log)
                    tempSize.Max = tempSize.Max/((tempSize.Max/scaleSize.Max >= 5) ? 5 : ((tempSize.Max/scaleSize.Max >= 2) ? 2 : 1));
            }else
                tempSize.Max = 0.000000000000000001f;

            // A non-positive maximum was replaced by a tiny positive value just above, so Log10
            // below stays finite; the log branch keeps the full decade as the maximum.
            if (log)
            {
                // A zero minimum on a log scale becomes four decades below the maximum.
                double min = scaleSize.Min == 0 ? tempSize.Max/10000 : scaleSize.Min;
                // The minimum is floored to its decade, e.g. 0.03 gives 0.01, and that decade
                // becomes LabelValue so Labels can multiply it by powers of ten.
                tempSize.Min = Math.Pow(10, Math.Floor(Math.Log10(min)));
                LabelValue = tempSize.Min;
            }
            else
            {
                tempSize.Min = 0;
                // Linear scales start at zero with ten divisions.
                LabelValue = tempSize.Max/10;
            }
		    return tempSize;
        }

        /// <summary>
        /// Copies format, label step and scaling, measurement, size, texts, compensation and
        /// override; Units, Log, colour, display number, preferred chart and horizontal use are
        /// left as they are.
        /// </summary>
        public virtual void CopyFrom(IYaxis copy)
        {
            Format = copy.Format;
            LabelScaling = copy.LabelScaling;
            LabelValue = copy.LabelValue;
            Meas = copy.Meas;
            Size = copy.Size;
            CaptionText = copy.CaptionText;
            UnitText = copy.UnitText;
            UnitTextExtended = copy.UnitTextExtended;
            Compensated = copy.Compensated;
            // The override flag is copied through the field, so an overriding ManualOverride
            // setter is not run.
            manualOverride = copy.ManualOverride;
        }

        public string CaptionText
        {
            get { return captiontext; }
            set { captiontext = value; }
        }

        public string UnitText
        {
            get { return unittext; }
            set { unittext = value; }
        }

        public string UnitTextExtended
        {
            get { return unittextextended; }
            set { unittextextended = value; }
        }

        public Color CurveColor
        {
            get { return color; }
            set { color = value; }
        }

        public virtual CursorString GetCursorReadOut(IScalarPoint point)
        {
            return GetCursorValues(unittextextended, point);
        }

        public CursorString GetCursorReadOut(IScalarPoint point, bool displayUnit)
        {
            // With displayUnit false an empty unit string goes to the formatter.
            return GetCursorValues(displayUnit ? unittextextended : "", point);
        }

        /// <summary>
        /// Vector sum of the two points' last values, e.g. 3 and 4 give 5; a failure shows the
        /// no-data text.
        /// </summary>
        public CursorString GetCursorReadOutAbsolut(IScalarPoint point1, IScalarPoint point2, Color textColor)
        {
            CursorString s;
            // The colour is set before the try block so it is kept when the readout falls back to
            // the no-data text.
            s.col = textColor;
            try
            {
                // Any exception from reading the last values or from formatting ends up in the
                // catch below.
                double drift = Math.Sqrt((double)(point1.YLast.Value * point1.YLast.Value + point2.YLast.Value * point2.YLast.Value));
                s.text = Formatted(drift, unittextextended);
            }
            catch (Exception)
            {
                s.text = TextRepository.Instance.GetText("Plot.NoData.Text");
            }
            return s;
        }

        public virtual CursorString GetCursorReadOutWithoutDetector(IScalarPoint point)
        {
            // Uses the short unit text instead of the extended one.
            return GetCursorValues(unittext, point);
        }

        /// <summary>
        /// Both extremes valid and different shows min and max; otherwise one value is shown, the
        /// last one when valid.
        /// </summary>
        protected virtual CursorString GetCursorValues(string unitTextExtended, IScalarPoint point)
        {
            CursorString s;
            s.col = CurveColor;
            // When both extremes are invalid, the last value's own text is shown unformatted and
            // without a unit.
            if (point.YMin.Invalid && point.YMax.Invalid)
                s.text = point.YLast.ToString();
            else if (point.YMin.Invalid && !point.YMax.Invalid)
                s.text = point.YMin.ToString() + "   " + Formatted(point.YMax.Value, unitTextExtended);
            else if (point.YMin != point.YMax)
                s.text = Formatted(point.YMin.Value, unitTextExtended) + Formatted(point.YMax.Value, unitTextExtended);
            else if (point.YLast.Invalid)
                s.text = Formatted(point.YMin.Value, unitTextExtended);
            else
                s.text = Formatted(point.YLast.Value, unitTextExtended);
            return s;

        }

        public virtual ScaleSize Size
        {
            get { return size; }
            set { size = value; }
        }

        public virtual bool ManualOverride
        {
            get { return manualOverride; }
            set { manualOverride = value; }
        }

        public virtual bool CanOverride
        {
            get { return false; }
        }

        public virtual double LabelScaling
        {
            get { return labelscaling; }
            set { labelscaling = value; }
        }

        public virtual double LabelValue
        {
            get { return labelvalue; }
            set { labelvalue = value; }
        }
		
		public virtual int PreferedChartYaxis
		{
			get	{ return preferedchartyaxis; }
			// Setting the preferred Y axis also sets the preferred index, which has no setter of
			// its own.
			set	
            {  
                preferedchartyaxis = value;
				preferedchartindex = value;
            }
		}
		
		public virtual int PreferedChartIndex
		{
			get	{ return preferedchartindex; }
		}

        public virtual int DisplayNumber
        {
			get { return displaynumber; }
			set {
                displaynumber = value;
				// Colours repeat every ten display numbers.
				switch(displaynumber%10)
				{
					// Display number 13 leaves remainder 3 and takes C4; a negative number leaves
					// a negative remainder, matches no case and keeps the previous colour.
					case 0: color = CompassColor.C1; break;
					case 1: color = CompassColor.C2; break;
					case 2: color = CompassColor.C3; break;
					case 3: color = CompassColor.C4; break;
					case 4: color = CompassColor.C5; break;
					case 5: color = CompassColor.C6; break;
					case 6: color = CompassColor.C7; break;
					case 7: color = CompassColor.C8; break;
					case 8: color = CompassColor.C9; break;
					case 9: color = CompassColor.C10; break;
                }
			}
        }

        public virtual int Format
        {
            get { return format; }
            set { format = value; }
        }

        public virtual bool Log
        {
            get { return log; }
            set { log = value; }
        }

        public virtual IList Labels
        {
            get
            {
                // The same list instance is cleared and refilled on every read, so a list taken
                // from an earlier read changes too.
                labels.Clear();
                double tempVal;
                if (Log)
                {
                    // A log scale needs a finite positive min and max; otherwise a single blank
                    // label is returned.
                    if (Math.Abs(Size.Max) > 1e18 || Size.Max <= 0 || double.IsNaN(Size.Max) ||
                        Math.Abs(Size.Min) > 1e18 || Size.Min <= 0 || double.IsNaN(Size.Min))
                        labels.Add(" ");
                    else
                    {
                        // One label per decade, e.g. 0.01 to 10 gives four labels.
                        for (int i = 0, n = Convert.ToInt32(Math.Log10(Size.Max / Size.Min)) + 1; i < n; i++)
                        {
                            // With LabelValue 0.01 and scaling 1 the labels read 0.01, 0.1, 1 and
                            // 10.
                            tempVal = LabelScaling * Math.Pow(10, i) * LabelValue;
                            labels.Add(tempVal.ToString("###0.##########"));
                        }
                    }
                }
                else
                {
                    // Limits beyond 1e18 in either direction give one blank label instead of a
                    // tick list.
                    if (Math.Abs(Size.Max) > 1e18 || Math.Abs(Size.Min) > 1e18)
                        labels.Add(" ");
                    else
                    {
						// One label per LabelValue step including both ends, e.g. 0 to 50 by 5
						// gives 11.
						for(int i=0, n=Convert.ToInt32((Size.Max-Size.Min)/LabelValue)+1; i<n; i++)
						{
                            // Labels start at Size.Min, e.g. -10 to 10 by 5 gives -10, -5, 0, 5
                            // and 10 before scaling.
                            tempVal = LabelScaling * (i * LabelValue + Size.Min);
							labels.Add(tempVal.ToString("###0.###"));
						}
                    }
                }
                return labels;
            }
        }

        public MeasurementType Meas
        {
            get { return meas; }
            set { meas = value; }
        }

        public Compass.DataModel.Plot.MeasurementPhysicalsEx Units
        {
            get { return units; }
            set
            {
                units = value;
                // Horizontal use takes the reference unit names instead of the measurement unit.
                if (units != null && units.IsLoaded)
                {
                    // A null or unloaded units object leaves both unit texts unchanged.
                    UnitText = usedAsHorizontal ? units.SvsReferenceUnit : units.Unit;
                    UnitTextExtended = usedAsHorizontal ? units.SvsReferenceUnitExtended : units.UnitExtended;
                }
            }
        }

        public bool Compensated
        {
            get { return compensated; }
            set { compensated = value; }
        }

        public virtual bool AllowNegativeValues
        {
            get { return true;}
        }

        public bool UsedAsHorizontal
        {
            get { return usedAsHorizontal; }
            set { usedAsHorizontal = value;}
        }

        private string Format4Digits(float val)
        {
            // Fewer decimals as the value grows, keeping about four digits, e.g. 123.45 uses
            // "##0.0" and shows 123.5.
            return val.ToString(val > 999.9 ? "#,##0" : (val > 99.99) ? "##0.0" : (val > 9.999) ? "#0.00" : "0.000");
        }

        private string Format4DigitsBipolar(float val)
        {
            // Applies the same thresholds to negative values by their magnitude, e.g. -12.3 uses
            // "#0.00" and shows -12.30.
            return val.ToString((val > 999.9) || (val < -999.9) ? "#,##0" : (val > 99.99) || (val < -99.99) ? "##0.0" : (val > 9.999) || (val < -9.999) ? "#0.00" : "0.000");
        }
        #region IYaxis Members

        protected virtual string Formatted(double val, string unit)
        {
            // Every formatted readout in this class goes through here, so subclasses can change
            // all cursor text by overriding it.
            return Compass.Plot.Common.Formatter.Format(val, unit, meas);
        }

        public virtual string FormattedDiff(double val, string unit)
        {
            // In the base axis a difference is formatted exactly like a single value.
            return Formatted(val, unit);
        }

        /// <summary>
        /// Number of decimals: for ranges below 1 they follow the magnitude, e.g. 0.03 gives 3;
        /// otherwise 1.
        /// </summary>
        protected int GetFormat(double range)
        {
            if (range > 0 && range < 1)
            {
                // For 0.5, -Log10 is about 0.3, which rounds up to 1, so 2 decimals; zero,
                // negative and values of 1 or more take the fallback of 1.
                return (int)Math.Ceiling(-Math.Log10(range)) + 1;
            }
            return 1;
        }

        protected void SetUserDefinedSize(ScaleSize userSize)
        {
            if( Log )
            {
                // A zero minimum becomes four decades below the maximum, as in CalculateSize, and
                // on a log scale the maximum is kept as given.
                double min = (userSize.Min == 0)?userSize.Max / 10000:userSize.Min;
                size.Max = userSize.Max;
                size.Min = min;
                // E.g. a minimum of 0.05 gives a LabelValue of 0.01.
                LabelValue = Math.Pow(10, Math.Floor(Math.Log10(min)));
            }
            else
            {
                // Snaps the user limits to a tenth of the range's decade, e.g. 0 to 37 snaps in
                // steps of 1 and ticks every 0.2.
                double specRange = Math.Pow(10,Math.Floor(Math.Log10(userSize.Max - userSize.Min)))/10;
                // Rounding to four places before Ceiling and Floor keeps tiny float errors from
                // moving a limit by a whole step; e.g. 2.34 to 7.81 has step 0.1 and snaps to 2.3
                // and 7.9, with ticks every 0.02.
                size.Max = specRange*Math.Ceiling(Math.Round(userSize.Max/specRange, 4));
                size.Min = specRange*Math.Floor(Math.Round(userSize.Min/specRange, 4));
                LabelValue = specRange/5;
            }
            // The larger absolute limit sets the decimals, e.g. limits 0.2 to 0.75 give 2.
            Format = GetFormat(Math.Max(Math.Abs(size.Max), Math.Abs(size.Min)));
        }
        #endregion
    }
}
