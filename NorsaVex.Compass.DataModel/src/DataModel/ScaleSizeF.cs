/*
 * Two plain min/max range pairs, one in double and one in float; only the float form is marked
 * serializable.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
	public struct ScaleSize
	{
		public double Min;
		public double Max;
		public ScaleSize( double min, double max)
		{
			this.Min = min;
			this.Max = max;
		}
	}

	[Serializable]
	public struct ScaleSizeF
	{
		public float Min;
		public float Max;
		public ScaleSizeF( float min, float max)
		{
			this.Min = min;
			this.Max = max;
		}
	}
}
