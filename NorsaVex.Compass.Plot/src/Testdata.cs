/*
 * Builds a fixed 400-point spectrum for testing, with amplitudes taken from a scaled sine
 * expression.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Summary description for Testdata.
	/// </summary>
	public class TestData
	{
		public static IScalarData GetSpectrumData()
		{
            ArrayList plist = new ArrayList();
			for(int i=1;i<401;i++)
			{
				float amp;
				amp=Convert.ToSingle(0.005f*Math.Abs(Math.Sin(2.0*Math.PI*(400-i)/400.0)/2.0*Math.PI*(400-i)/400.0));
				// Amplitudes are floored at 0.001, which covers i=400 where the sine term is zero.
				// The x position uses integer division, so i=7 lands at 9, and the same amplitude
				// fills all three values.
				if(amp<0.001)
				{
					amp=0.001f;
				}
                IScalarPoint p = new DefaultScalarPoint(i + (i / 3), new MeasurementValue(amp), new MeasurementValue(amp), new MeasurementValue(amp));
				plist.Add(p);
			}
		    return new ScalarDataWrapper(null) {List = plist};
		}
	}
}
