using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Assign RDA block to it's measurement.
	/// </summary>
	public class CLAssignRDABlockCommand : CLRDABlockHandler
	{
		/// <summary>
		/// Constructor taking measurement and RDA block.
		/// </summary>
		public CLAssignRDABlockCommand( CLElementBase realMeas, CLElementBase poolMeas ) : base( realMeas, poolMeas )
		{
		}

		public override int Execute()
		{
			// "RDABlock" must match the RDA selector passed with it.
			return assignPoolMeasurement( "RDABlock", GetMoving_RDABlock_Parameter( RealMeas ) );
		}
	} // CLAssignRDABlockCommand

	/// <summary>
	/// Remove reference from measurement to RDA block.
	/// </summary>
	public class CLRemoveRDABlockCommand : CLRDABlockHandler
	{
		public CLRemoveRDABlockCommand( CLElementBase realMeas ) : base ( realMeas, null )
		{
		}

		public override int Execute()
		{
			// Unlike the TM1 and TM2 remove commands, this one resets no enable parameter. Only
			// the selector is cleared.
			return removePoolMeasurement( GetMoving_RDABlock_Parameter( RealMeas ) );
		}
	} // CLRemoveRDABlockCommand

	//==========================

	public class CLRemoveAllPoolBlocksCommand : CLPoolHandler
	{
		public CLRemoveAllPoolBlocksCommand( CLElementBase realMeas ) 
			: base ( realMeas, null )
		{
		}

		private CLRemoveAllPoolBlocksCommand( CLElementBase realMeas, CLElementBase poolMeas )
		{
		}

		/// <summary>
		/// Executes remove all filters and monitors command.
		/// </summary>
		public override int Execute()
		{
			// Returns -1 when there is no measurement. Otherwise it returns 0 once both helpers
			// have run.
			if ( RealMeas == null )
			{
				return -1;
			}

			// Filters are removed before monitors. The filters-only and monitors-only commands
			// each run just one of these steps.
			removeAllFilters( RealMeas );
			removeAllMonitors( RealMeas );

			return 0;
		}
	} // CLRemoveAllPoolBlocksCommand
	
	//==========================

	public class CLRemoveAllFiltersCommand : CLPoolHandler
	{
		public CLRemoveAllFiltersCommand( CLElementBase realMeas ) 
			: base ( realMeas, null )
		{
		}

		private CLRemoveAllFiltersCommand( CLElementBase realMeas, CLElementBase poolMeas )
		{
		}

		/// <summary>
		/// Executes remove all filters command.
		/// </summary>
		public override int Execute()
		{
			// Returns -1 without a measurement, and 0 otherwise.
			if ( RealMeas == null )
			{
				return -1;
			}

			removeAllFilters( RealMeas );

			return 0;
		}
	} // CLRemoveAllFiltersCommand

	//==========================

	public class CLRemoveAllMonitorsCommand : CLPoolHandler
	{
		public CLRemoveAllMonitorsCommand( CLElementBase realMeas ) 
			: base ( realMeas, null )
		{
		}

		private CLRemoveAllMonitorsCommand( CLElementBase realMeas, CLElementBase poolMeas )
		{
		}

		/// <summary>
		/// Executes remove all monitors command.
		/// </summary>
		public override int Execute()
		{
			// Returns -1 without a measurement, and 0 otherwise.
			if ( RealMeas == null )
			{
				return -1;
			}

			removeAllMonitors( RealMeas );

			return 0;
		}
	} // CLRemoveAllMonitorsCommand

} // Namespace
