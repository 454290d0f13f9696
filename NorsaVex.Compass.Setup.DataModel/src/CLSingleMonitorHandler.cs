using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Base class for handling single monitor blocks.
	/// </summary>
	public abstract class CLSingleMonitorHandler : CLPoolHandler
	{
		/// <summary>
		/// Empty constructor
		/// </summary>
		public CLSingleMonitorHandler()
			: base()
		{
		}

		/// <summary>
		/// Constructor taking measurement and monitor elements
		/// </summary>
		public CLSingleMonitorHandler( CLElementBase realMeas, CLElementBase poolMeas ) 
			: base( realMeas, poolMeas )
		{
		}

		//=====================================================
		//	Begin of help functions for moving block interface
		//=====================================================

		/// <summary>
		/// Find all single monitor pool blocks associated with the data manager
		/// </summary>
		/// <param name="elem">Should be data manager (CLSMM)</param>
		/// <returns>List of all found pool measurements (or NULL)</returns>
		public static ArrayList FindAllSingleMonitors( CLElementBase elem )
		{
			// Only the final flag differs from FindFreeSingleMonitors, which passes false; both
			// search the "PoolSingleMonitors" pool.
			return findPoolElements( elem, "PoolSingleMonitors", true );
		}

		/// <summary>
		/// Find the single monitor pool blocks in the data manager, which are not assigned to a measurement
		/// </summary>
		/// <param name="elem">Data manager</param>
		/// <returns>List of all found pool measurements (or NULL)</returns>
		public static ArrayList FindFreeSingleMonitors( CLElementBase elem )
		{
			return findPoolElements( elem, "PoolSingleMonitors", false );
		}

		/// <summary>
		/// Finds the pool measurement block in the data manager with the specified index (1...Count).
		/// </summary>
		/// <param name="elem">CLSMM (data manager).</param>
		/// <returns>PrimaryMeasurement corresponding to a Single Monitor block OR NULL</returns>
		public static CLPrimaryMeasurement FindSingleMonitorByIndex( CLElementBase elem, int index )
		{
			return findMeasurementByIndex( elem, TMNODETAB, index );
		}

		/// <summary>
		/// Same lookup as FindSingleMonitorByIndex, but it searches MONITORNODETAB instead of
		/// TMNODETAB.
		/// </summary>
		public static CLPrimaryMeasurement FindSingleMonitorTarget( CLElementBase elem, int index )
		{
			return findMeasurementByIndex( elem, MONITORNODETAB, index );
		}

		/// <summary>
		/// The limit type parameter serves as the direction. Returns null when elem is null, the
		/// parameter is missing, or it is not a lookup parameter.
		/// </summary>
		public static CLLookupParameter GetMoving_TM1_Direction( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EMeasurementParameterNames.TM1_LimitType ] as CLLookupParameter;
		}
		public static CLLookupParameter GetMoving_TM2_Direction( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EMeasurementParameterNames.TM2_LimitType ] as CLLookupParameter;
		}

		public static CLIndexReferenceParameter GetMoving_TM1_Parameter( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EMeasurementParameterNames.TM1_Selector ] as CLIndexReferenceParameter;
		}

		/// <summary>
		/// Follows the TM1 selector to the block it references. Returns null if elem, the selector
		/// or the reference is missing, or if the reference is not a primary measurement.
		/// </summary>
		public static CLPrimaryMeasurement GetMoving_TM1_Monitor( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLIndexReferenceParameter parm = GetMoving_TM1_Parameter( elem );
			if ( parm == null )
			{
				return null;
			}

			return parm.Reference as CLPrimaryMeasurement;
		}

		public static CLIndexReferenceParameter GetMoving_TM2_Parameter( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EMeasurementParameterNames.TM2_Selector ] as CLIndexReferenceParameter;
		}

		public static CLPrimaryMeasurement GetMoving_TM2_Monitor( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLIndexReferenceParameter parm = GetMoving_TM2_Parameter( elem );
			if ( parm == null )
			{
				return null;
			}

			return parm.Reference as CLPrimaryMeasurement;
		}

		/// <summary>
		/// The enable parameter is returned only when its control class is
		/// CLSetTM1MonitorParamBlock, so one owned by another control counts as absent and the
		/// remove command receives null.
		/// </summary>
		public static CLLookupParameter GetMoving_TM1_Enable( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLLookupParameter parm = elem.ParameterList[ EMeasurementParameterNames.TM1_Enable ] as CLLookupParameter;
			if ( parm != null && parm.ControlClassName == "CLSetTM1MonitorParamBlock" )
			{
				return parm;
			}

			return null;
		}
		/// <summary>
		/// Same control class rule as TM1, checked against CLSetTM2MonitorParamBlock.
		/// </summary>
		public static CLLookupParameter GetMoving_TM2_Enable( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLLookupParameter parm = elem.ParameterList[ EMeasurementParameterNames.TM2_Enable ] as CLLookupParameter;
			if ( parm != null && parm.ControlClassName == "CLSetTM2MonitorParamBlock" )
			{
				return parm;
			}

			return null;
		}
	}// CLSingleMonitorHandler
}
