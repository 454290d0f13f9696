/*
 * Holds the five limit levels of one point as floats and wraps each one in a new MeasurementValue
 * on every read; callers in this code pass the InvalidValue float for levels they lack.
 */
namespace NorsaVex.Compass.DataModel
{
	public class LimitPoint : ILimitPoint
	{
		private float highhigh, high, refvalue, low, lowlow;

		/// <summary>
		/// Argument order is highhigh, high, reference, low, lowlow, with the reference in the
		/// middle, and callers must follow it.
		/// </summary>
		public LimitPoint(float highhigh, float high, float refvalue, float low, float lowlow)
		{			
			this.highhigh = highhigh;
			this.high = high;
			this.refvalue = refvalue;
			this.low = low;
			this.lowlow = lowlow;
		}

		#region ILimitPoint Members

		public MeasurementValue HighHigh
		{
			get { return new MeasurementValue(highhigh); }
		}

		public MeasurementValue High
		{
			get { return new MeasurementValue(high); }
		}

		public MeasurementValue Low
		{
			get { return new MeasurementValue(low); }
		}

		public MeasurementValue LowLow
		{
			get { return new MeasurementValue(lowlow); }
		}

		public MeasurementValue RefValue
		{
			get { return new MeasurementValue(refvalue); }
		}

		#endregion
	}
}
