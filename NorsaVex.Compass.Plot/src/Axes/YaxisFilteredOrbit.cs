/*
 * Orbit y axis that takes the given range as is, without the outward rounding of its base class:
 * CalculateSize stores it as user-defined and returns Size.
 */
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;


namespace NorsaVex.Compass.Plot.Axes
{
    public sealed class YaxisFilteredOrbit : YaxisDC
	{
		protected override ScaleSize CalculateSize( ScaleSize scaleSize )
		{
			SetUserDefinedSize(scaleSize);
			return Size;
        }

    }
}
