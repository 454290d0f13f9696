/*
 * Wraps one scalar data set as the enabled reference of a spectrum limit setup: the constructor
 * stamps the reference with the data's time and a resolution of 0, and fills its reference values
 * with the YLast of each point.
 */
namespace NorsaVex.Compass.DataModel
{
    using System.Collections;
    using NorsaVex.Compass.Setup.CompassSimulator;


    public class ArrayLimitSetup
    {
        private IScalarData reference;
        private SpectrumLimitSetup limit = new SpectrumLimitSetup();

        /// <summary>
        /// The reference field is assigned first because Getreference reads it to fill
        /// ReferenceData.
        /// </summary>
        public ArrayLimitSetup( IScalarData refdata )
        {
            reference = refdata;
            limit.Reference.Enable = true;
            limit.Reference.UnixTimeStamp = CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime( refdata.TimeStamp );
            limit.Reference.Resolution = 0;
            limit.Reference.ReferenceData = Getreference();
        }

        public float[] Getreference()
        {
            ArrayList floatIntenArr = new ArrayList();

            foreach( IScalarPoint scalarpoint in reference )
            {
                floatIntenArr.Add( scalarpoint.YLast );
            }
			return (float[])floatIntenArr.ToArray( typeof( float ) );
        }

    }
}
