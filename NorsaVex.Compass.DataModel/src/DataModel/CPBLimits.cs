/*
 * Presents another limits collection shifted by an offset. Index cpbOffset maps to the wrapped
 * collection's index 0, and any index outside the shifted range yields a limit point whose five
 * values are all MeasurementValue.InvalidValue. Count reports the maxIndex given at construction,
 * not the wrapped count, so enumeration runs from 0 to maxIndex - 1.
 */
using System.Collections;
using System.Collections.Generic;

namespace NorsaVex.Compass.DataModel
{
	public class CpbLimits : ILimits
	{
		private ILimits limits;
		private int cpbOffset;
		private int maxIndex;

		public CpbLimits(ILimits limits, int cpbOffset, int maxIndex)
		{
			this.limits = limits;
			this.cpbOffset = cpbOffset;
			this.maxIndex = maxIndex;
		}

		#region ILimits Members

		public ILimitPoint this[int index]
		{
			get
			{

				// Example: with offset 3 and 10 wrapped limits, indices 3 to 12 map to wrapped 0
				// to 9, while index 2 or 13 gives the invalid point.
				if (index < cpbOffset || index >= limits.Count + cpbOffset)
				{
					return new LimitPoint((float)MeasurementValue.InvalidValue, (float)MeasurementValue.InvalidValue, (float)MeasurementValue.InvalidValue, (float)MeasurementValue.InvalidValue, (float)MeasurementValue.InvalidValue);
				}
				if (index - cpbOffset >= 0 && index - cpbOffset <= limits.Count - 1)
				{
					return limits[index - cpbOffset];
				}
				return new LimitPoint((float) MeasurementValue.InvalidValue, (float) MeasurementValue.InvalidValue, (float) MeasurementValue.InvalidValue, (float) MeasurementValue.InvalidValue, (float) MeasurementValue.InvalidValue);
			}
		}

		public int Count
		{
			get { return maxIndex; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new LimitBaseClass.LimitEnumerator(this);
		}

		#endregion

		
	}
}
