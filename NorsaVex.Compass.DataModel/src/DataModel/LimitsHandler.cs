/*
 * Presents either scalar limits or spectrum limits as an ILimits collection. Scalar limits form a
 * single point at Count 1, taken from the first array element. Spectrum limits give one point per
 * line from the first SpectrumLimits entry. Each of its five level arrays may be null or empty,
 * and missing levels read as InvalidValue. maxCount, fixed in the constructor, is the shortest
 * length among the available arrays and bounds the indexer, so no level array is read past its
 * end.
 */
using System;
using System.Collections;
using NorsaVex.Compass.WebServiceDef.PlotServer;

namespace NorsaVex.Compass.DataModel
{
	public class LimitsHandler : LimitBaseClass, ILimits
	{
		ScalarLimits[] limits;
		SpectrumLimits[] slimits;
		int maxCount;
		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new LimitEnumerator(this);
		}

		#endregion

		public LimitsHandler(ScalarLimits[] limits)
		{
			this.limits = limits;
			// A scalar handler always holds one point.
			this.maxCount = 1;
		}

		public LimitsHandler(SpectrumLimits[] limits)
		{
			this.slimits = limits;
			
			// Example: highHigh of length 400, high of 200 and ref missing give maxCount 200. If
			// highHigh is missing, the start value is Count, which is the first available length;
			// with no arrays at all it is 0.
			maxCount = DangerHighAvailable ? slimits[0].highHigh.Length : Count;
			maxCount = AlertHighAvailable ? Math.Min(slimits[0].high.Length, maxCount) : maxCount;
			maxCount = ReferenceAvailable ? Math.Min(slimits[0].@ref.Length, maxCount) : maxCount;
			maxCount = AlertLowAvailable ? Math.Min(slimits[0].low.Length, maxCount) : maxCount;
			maxCount = DangerLowAvailable ? Math.Min(slimits[0].lowLow.Length, maxCount) : maxCount;
		}
		

		#region IList Members

		public int Count
		{
			get 
			{
				// A non-empty scalar array takes precedence. Otherwise Count is the length of the
				// first available array in highHigh, high, ref, low, lowlow order, and this may
				// exceed maxCount when the arrays differ. In the example above, indices 200 to 399
				// return an all-invalid point.
				if (limits != null && limits.Length != 0) return 1;
				if(!ArrayLimitsAvailable) return 0;
				if (DangerHighAvailable) return this.slimits[0].highHigh.Length;
				if (AlertHighAvailable) return this.slimits[0].high.Length;
				if (ReferenceAvailable) return this.slimits[0].@ref.Length;
				if (AlertLowAvailable) return this.slimits[0].low.Length;
				if (DangerLowAvailable) return this.slimits[0].lowLow.Length;
				return 0;
			}
		}

		public ILimitPoint this[int index]
		{
			get
			{
				// Array limits are returned whenever spectrum limits are present, including a
				// spectrum with one line.
				if (ArrayLimitsAvailable && index >=0 && index < maxCount)
				{
					MeasurementValue mHighHigh = (DangerHighAvailable)? new MeasurementValue(slimits[0].highHigh[index]) : new MeasurementValue((float)MeasurementValue.InvalidValue);
					MeasurementValue mHigh = (AlertHighAvailable)? new MeasurementValue(slimits[0].high[index]) : new MeasurementValue((float)MeasurementValue.InvalidValue);
					MeasurementValue mRef = (ReferenceAvailable)? new MeasurementValue(slimits[0].@ref[index]) : new MeasurementValue((float)MeasurementValue.InvalidValue);
					MeasurementValue mLow = (AlertLowAvailable)? new MeasurementValue(slimits[0].low[index]) : new MeasurementValue((float)MeasurementValue.InvalidValue);
					MeasurementValue mLowLow = (DangerLowAvailable)? new MeasurementValue(slimits[0].lowLow[index]) : new MeasurementValue((float)MeasurementValue.InvalidValue);

					return new LimitPoint(mHighHigh.Value, mHigh.Value, mRef.Value, mLow.Value, mLowLow.Value); 
				}
				// Reached for scalar limits, where Count is 1; the index is ignored, so every
				// index returns the single scalar point.
				if (Count == 1)
				{
					return new LimitPoint(limits[0].highHigh, limits[0].high, limits[0].@ref, limits[0].low, limits[0].lowLow);
				}
				else
				{
					// All five levels are invalid.
					MeasurementValue measurementValue = new MeasurementValue((float) MeasurementValue.InvalidValue);
					return new LimitPoint(measurementValue.Value, measurementValue.Value, measurementValue.Value, measurementValue.Value, measurementValue.Value);
				}
			}
		}

		#endregion

		public bool ArrayLimitsAvailable
		{
			get{
				// Only the first element of the spectrum array is ever read.
				return (slimits != null && slimits.Length >= 1);
			}
		}
		public bool ScalarLimitsAvailable
		{
			get{
				// True for any non-null array, even an empty one.
				return (limits!=null);
			}
		}

		private bool DangerLowAvailable
		{
			get
			{
				return(ArrayLimitsAvailable && slimits[0].lowLow != null && slimits[0].lowLow.Length != 0);
			}
		}
		
		private bool AlertLowAvailable
		{
			get
			{
				return (ArrayLimitsAvailable && slimits[0].low != null && slimits[0].low.Length != 0);
			}
		}
		
		private bool ReferenceAvailable
		{
			get
			{
				return (ArrayLimitsAvailable && slimits[0].@ref != null && slimits[0].@ref.Length != 0);
			}
		}

		private bool AlertHighAvailable
		{
			get
			{
				return (ArrayLimitsAvailable && slimits[0].high != null && slimits[0].high.Length != 0);
			}
		}

		private bool DangerHighAvailable
		{
			get
			{
				return(ArrayLimitsAvailable && slimits[0].highHigh != null && slimits[0].highHigh.Length != 0);
			}
		}

		public LimitsHandler Copy()
		{
			// The copy wraps the same arrays rather than clones of them and recomputes maxCount;
			// subscribers to Changed are not carried over.
			LimitsHandler lh;
			if(ArrayLimitsAvailable)
			{
				lh = new LimitsHandler(this.slimits);
			}
			else
			{
				lh = new LimitsHandler(this.limits);
			}
			return lh;
		}
	}
}
