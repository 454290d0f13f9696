using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Assign TM1 monitor to it's measurement.
	/// </summary>
	public class CLAssignTM1MonitorCommand : CLSingleMonitorHandler
	{
		public CLAssignTM1MonitorCommand( CLElementBase realMeas, CLElementBase poolMeas ) 
			: base( realMeas, poolMeas )
		{
		}

		/// <summary>
		/// Executes assigning of the monitor block.
		/// </summary>
		public override int Execute()
		{
			// The pool name and the selector must belong to the same slot. The TM2 command pairs
			// "MonitorTM2" with the TM2 selector.
			return assignPoolMeasurement( "MonitorTM1", GetMoving_TM1_Parameter( RealMeas ) );
		}
	} // CLAssignTM1MonitorCommand

	/// <summary>
	/// Remove reference from measurement to TM1 monitor block.
	/// </summary>
	public class CLRemoveTM1MonitorCommand : CLSingleMonitorHandler
	{
		/// <summary>
		/// Constructor taking the measurement.
		/// </summary>
		public CLRemoveTM1MonitorCommand( CLElementBase realMeas ) 
			: base ( realMeas, null )
		{
		}

		private CLRemoveTM1MonitorCommand( CLElementBase realMeas, CLElementBase poolMeas )
		{
		}

		/// <summary>
		/// Executes remove TM1 monitor command.
		/// </summary>
		public override int Execute()
		{
			// The enable flag is set back to its default before the selector is cleared. It is
			// left alone when GetMoving_TM1_Enable yields null, which happens when the parameter
			// belongs to another control class.
			setParameterDefault( GetMoving_TM1_Enable( RealMeas ) );
			return removePoolMeasurement( GetMoving_TM1_Parameter( RealMeas ) );
		}
	} // CLRemoveTM1MonitorCommand

	//==========================
	//


	/// <summary>
	/// Assign TM2 monitor to it's measurement.
	/// </summary>
	public class CLAssignTM2MonitorCommand : CLSingleMonitorHandler
	{
		public CLAssignTM2MonitorCommand( CLElementBase realMeas, CLElementBase poolMeas ) 
			: base( realMeas, poolMeas )
		{
		}

		/// <summary>
		/// Executes assigning of the monitor block.
		/// </summary>
		public override int Execute()
		{
			// "MonitorTM2" must match the TM2 selector used here, in the same way as the TM1
			// command.
			return assignPoolMeasurement( "MonitorTM2", GetMoving_TM2_Parameter( RealMeas ) );
		}
	} // CLAssignTM2MonitorCommand

	/// <summary>
	/// Remove reference from measurement to TM2 monitor block.
	/// </summary>
	public class CLRemoveTM2MonitorCommand : CLSingleMonitorHandler
	{
		/// <summary>
		/// Constructor taking the measurement.
		/// </summary>
		public CLRemoveTM2MonitorCommand( CLElementBase realMeas ) 
			: base ( realMeas, null )
		{
		}

		private CLRemoveTM2MonitorCommand( CLElementBase realMeas, CLElementBase poolMeas )
		{
		}

		/// <summary>
		/// Executes remove TM2 monitor command.
		/// </summary>
		public override int Execute()
		{
			// The TM2 enable flag is reset first, under the same control class rule as TM1.
			setParameterDefault( GetMoving_TM2_Enable( RealMeas ) );
			return removePoolMeasurement( GetMoving_TM2_Parameter( RealMeas ) );
		}
	} // CLRemoveTM2MonitorCommand
} // Namespace
