using System;
using System.Collections;
using log4net;

using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
/// <summary>
    /// Handles output of channel settings. MEASUREMENTS
    /// </summary>
	public class CLChannelHandler
	{
		#region Fields and Properties
		internal static readonly ILog TraceLogger = LogManager.GetLogger("CMMConfig");
        protected CLChannel _Channel;
        public CLChannelHandler( CLChannel member )
        {
            _Channel = member;
        }

        public CLChannelHandler()
        {
        }

        public CLChannel Channel {
            get { return _Channel; }
            set { _Channel = value; }
        }	
		/////////////////////////////////
		#endregion
		
		/// <summary>
		/// Outputs Register Table for this channel and all of its primary measurements
		/// </summary>
		/// <param name="stream"></param>
        public void OutputRegisterTable( CLCMMConfig stream )
        {
            // Only primary measurements that are active and visible in both views are written; the
            // same filter is used for processing sequences so the two tables match.
            foreach (object element in Channel.ElementList) 
            {
                //check to see if this is a primary measurement
                CLPrimaryMeasurement pm = element as CLPrimaryMeasurement;

                if (pm != null && pm.Active && pm.ResVisible && pm.HierVisible)
                {                    
                    CLPrimaryMeasurementHandler handler = new CLPrimaryMeasurementHandler( pm );
                    handler.OutputRegisterTable( stream );
                }
            }

            //output the machine states
            foreach (object element in Channel.MachineStateList) 
            {                
                // Machine states are written without an Active check, unlike in
                // OutputMachineStateApplications.
                CLMachineState state = element as CLMachineState;
                if (state != null)
                {
                    CLMachineStateHandler stateHandler = new CLMachineStateHandler( state );
                    stateHandler.OutputRegisterTable( stream );
                }
            }
        }
		
		/// <summary>
		/// Outputs Application table for the machine states of this channel
		/// </summary>
		/// <param name="stream"></param>
        public void OutputApplicationTable( CLCMMConfig stream )
        {
            foreach (object element in Channel.MachineStateList) 
            {
                //check to see if we have any alarming machine states to output
                CLMachineState state = element as CLMachineState;
                 // Only states that have a setup produce an application entry.
                 if (state != null && state.MachineStateSetup != null ) 
                {
                    CLMachineStateHandler stateHandler = new CLMachineStateHandler( state );
                    stateHandler.OutputApplicationTable( stream );                    
                }
            }
        }
		
		/// <summary>
		/// Outputs machine state applications for Channel and its primary measurements
		/// </summary>
		/// <param name="stream"></param>
        public void OutputMachineStateApplications(CLCMMConfig stream) 
        {

            //output the machine state applications
            OutputMachineStateApplication(stream);
            //now iterate through the alarming machine states for this channel
            foreach (object element in Channel.MachineStateList) 
            {
                //check to see if we have any alarming machine states to output
                CLMachineState state = element as CLMachineState;
                // Active is required here as well as a setup, so inactive states have table
                // entries but no application.
                if (state != null && state.MachineStateSetup != null && state.Active)
                {
                    CLMachineStateHandler stateHandler = new CLMachineStateHandler( state );
                    stateHandler.OutputMachineStateApplication( stream );
                }
            }
		}
		
		
        /// <summary>
        /// outputs the machine state application for the primary measurements of the channel
        /// </summary>       
        public void OutputMachineStateApplication( CLCMMConfig stream )
        {
            // A hidden or inactive channel gets no application, and none of its measurements are
            // written.
            if ( !Channel.Active || !Channel.Visible )
                return;

            // The channel must already have an ID in the stream.
            string ID = stream.FindIdOfObject( Channel ).ToString();
            Hashtable attributes = new Hashtable( 3 );
            attributes.Add( "ID", ID );
            // Numeric machine state code used by the output format, written unchanged.
            attributes.Add( "MachineState", 8);  
            attributes.Add( "Always", "true" );

            stream.StartTag( "MachineStateApplication", attributes );

            stream.AddTag( "Alias", String.Format( "for Primary Measurements of Channel '{0}'", Channel.NodeName ) );

            stream.StartTag( "ProcessingSequenceList" );

            foreach (object element in Channel.ElementList) 
            {
                //check to see if this is a primary measurement
                CLPrimaryMeasurement pm = element as CLPrimaryMeasurement;
                if (pm != null && pm.Active && pm.ResVisible && pm.HierVisible)
                {
                    CLPrimaryMeasurementHandler handler = new CLPrimaryMeasurementHandler( pm );
                    handler.OutputProcessingSequence( stream );
                }
            }

            // Each EndTag closes the most recent StartTag, so these two must stay in this order.
            stream.EndTag();	// Processing Sequence List

            stream.EndTag();	// MachineStateApplication
        }
		
	}
}
