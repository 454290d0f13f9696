/*
 * Bundles a scalar data set with a maximum and a minimum range value, stored as given and exposed
 * read-only; the constructor takes the maximum before the minimum.
 */
namespace NorsaVex.Compass.DataModel
{
	public class ConstrainedData
	{
		IScalarData data;
		double rangeMax;
		double rangeMin;

		public ConstrainedData(IScalarData data, double rangeMax, double rangeMin)
		{
			this.data = data;
			this.rangeMax = rangeMax;
			this.rangeMin = rangeMin;
		}

		public IScalarData ScalarData
		{
			get { return data; }
		}

		public double RangeMax
		{
			get { return rangeMax; }
		}

		public double RangeMin
		{
			get { return rangeMin; }
		}
	}
}
