using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// undo the measurement/contact-->`CLSingleMonitorHandler`-->`CLRemoveSingleMonitorCommand`...
    /// ...and restore the final result
    ///   for example remove by returning a primary parameter into pool
    ///   for example remove by returning a contact into pool
    /// </summary>
    public class CLRemoveSingleMonitorCommand : CLSingleMonitorHandler
    {
        /// <summary>
        /// Remove a <c>SingleMonitorParameter, i.e.</c> bring a pool measurement back
        /// </summary>
        /// <param name="poolMeas">the measurement in the measurement pool</param>
        public CLRemoveSingleMonitorCommand(CLElementBase poolMeas)
         : base(null, poolMeas)
        {
        }

        /// <summary>
        /// Overloaded Constructor for test case; suppress contact parameter update
        /// </summary>
        /// <param name="realMeas">no contact update for tests</param>
        /// <param name="poolMeas">the measurement in the measurement pool</param>
        private CLRemoveSingleMonitorCommand(CLElementBase realMeas, CLElementBase poolMeas)
        {
        }


        /*********************************************************************
        ** Public method and properties **************************************
        **********************************************************************/
        #region Public method and properties

        public override int Execute()
        {
            // Check if we have a monitor pool measurement; if not, nothing to do
            if (PoolMeas == null)
                return -1;

            // A pool entry with no connected measurement is treated as already free and returns 0.
            CLPrimaryMeasurement connectedMeasurement = CLPoolHandler.GetConnectedMeasurement( PoolMeas );
            if (connectedMeasurement == null) 
                return 0;
            // RealMeas must be set before the TM1 and TM2 getters, which read from it.
            RealMeas = connectedMeasurement;		// This is how the measurement get the referrers

            // The pool entry is compared by reference with TM1 first, then TM2; the matching
            // enable is reset before the parameter goes back to the pool.
            if( CLSingleMonitorHandler.GetMoving_TM1_Monitor(RealMeas) == PoolMeas)		// Monitor specific pool
            {
                setParameterDefault( CLSingleMonitorHandler.GetMoving_TM1_Enable(RealMeas) );		
                return removePoolMeasurement(CLSingleMonitorHandler.GetMoving_TM1_Parameter(RealMeas));
            }
            else if (CLSingleMonitorHandler.GetMoving_TM2_Monitor(RealMeas) == PoolMeas)		// Monitor specific pool
            {
                setParameterDefault( CLSingleMonitorHandler.GetMoving_TM2_Enable(RealMeas) );			
                return removePoolMeasurement(CLSingleMonitorHandler.GetMoving_TM2_Parameter(RealMeas));
            }


            // Reached only when the connected measurement uses this pool entry in neither TM1 nor
            // TM2.
            throw new Exception(
                            String.Format("{0}: Could not find Single Monitor {1} in {2}!",
                                          "CLRemoveSingleMonitorCommand", PoolMeas.FullName, RealMeas.FullName));
        }
        #endregion
    }
}
