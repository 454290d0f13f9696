using System;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// undo the measurement/contact-->`CLDualMonitorHandler`-->`CLRemoveDualMonitorCommand`...
    /// ...and restore the final result
    ///   for example remove by returning a primary parameter into pool
    ///   for example remove by returning a contact into pool
    /// </summary>
    public class CLRemoveDualMonitorCommand : CLDualMonitorHandler
    {
        /// <summary>
        /// Remove a <c>DualMonitorParameter, i.e.</c> bring a pool measurement back
        /// </summary>
        /// <param name="poolMeas">the measurement in the measurement pool</param>
        public CLRemoveDualMonitorCommand(CLElementBase poolMeas)
         : base(null, poolMeas)
        {
        }

        /// <summary>
        /// Overloaded Constructor for test case; suppress contact parameter update
        /// </summary>
        /// <param name="realMeas">no contact update for tests</param>
        /// <param name="poolMeas">the measurement in the measurement pool</param>
        private CLRemoveDualMonitorCommand(CLElementBase realMeas, CLElementBase poolMeas)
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

            // The pool measurement only knows the real measurement it is connected to; a pool
            // entry that is not connected returns 0 and nothing is reset.
            CLPrimaryMeasurement connectedMeasurement = CLPoolHandler.GetConnectedMeasurement(PoolMeas);
            if (connectedMeasurement == null) 
                return 0;
            // RealMeas must be set before the getters below, because they all read the monitor and
            // enable parameters from it.
            RealMeas = connectedMeasurement;		// This is how the measurement get the referrers

        	// The pool entry is matched by reference against the high slot first, then the low
        	// slot; the enable flags of that slot are reset to default before the parameter is
        	// returned to the pool.
        	if (CLDualMonitorHandler.GetMoving_High_Monitor(RealMeas) == PoolMeas)		// Monitor specific pool
            {
				setParameterDefault( CLDualMonitorHandler.GetMoving_DH_Enable(RealMeas) );	
				setParameterDefault( CLDualMonitorHandler.GetMoving_AH_Enable(RealMeas) );	
                // Returns the result of removePoolMeasurement for the high parameter; the low slot
                // is not touched.
                return removePoolMeasurement(CLDualMonitorHandler.GetMoving_High_Parameter(RealMeas));
            }
			else if (CLDualMonitorHandler.GetMoving_Low_Monitor(RealMeas) == PoolMeas)	// Monitor specific pool
            {
                setParameterDefault( CLDualMonitorHandler.GetMoving_DL_Enable(RealMeas) );	
				setParameterDefault( CLDualMonitorHandler.GetMoving_AL_Enable(RealMeas) );
                return removePoolMeasurement(CLDualMonitorHandler.GetMoving_Low_Parameter(RealMeas));
            }

            // Reached only when the connected measurement holds this pool entry in neither slot,
            // which means the links between pool and measurement disagree.
            throw new System.Exception(
                            String.Format("{0}: Could not find Dual Monitor {1} in {2}!",
                                          "CLRemoveDualMonitorCommand", PoolMeas.FullName, RealMeas.FullName));
        }
        #endregion
    }
}
