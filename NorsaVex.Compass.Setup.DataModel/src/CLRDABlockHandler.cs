/*
 * Static helpers find RDA pool blocks, read a measurement's RDA selector and harmonic parameters,
 * and check whether a block is still in use. Searches go through the inherited
 * findPoolMeasurements and findMeasurementByIndex. FindRDABlockTarget matches a sibling
 * measurement by comparing its harmonic, read through GetMoving_RDAHarmonic. RDABlockHasReferrers
 * walks up the owner chain to the CLSMM, then checks the monitor enable flags and the channels it
 * finds there.
 */
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Base class for handling RDA blocks.
	/// </summary>
	public abstract class CLRDABlockHandler : CLPoolHandler
	{
		/// <summary>
		/// Empty constructor
		/// </summary>
		public CLRDABlockHandler()
			: base()
		{
		}

		/// <summary>
		/// Constructor taking measurement and monitor elements
		/// </summary>
		public CLRDABlockHandler( CLElementBase realMeas, CLElementBase poolMeas ) 
			: base ( realMeas, poolMeas )
		{
		}

		//=====================================================
		//	Begin of help functions for moving block interface
		//=====================================================
		public static CLElementBase FindFreeRDABlock( CLElementBase elem )
		{
			ArrayList rdaList;

			// A primary measurement is first swapped for the element its OriginalChannelTask
			// reference points to. If that reference is unset, it is swapped for its owner, so the
			// pool search starts from the owning element.
			if ( elem is CLPrimaryMeasurement ) 
			{
				CLReferenceParameter orgTask
					= elem.ParameterList[ EPrimaryMeasurementParameterNames.OriginalChannelTask ] as CLReferenceParameter;
				if ( orgTask != null && orgTask.Reference != null )
				{
					elem = orgTask.Reference;
				}
				else
				{
					elem = elem.Owner as CLElementBase;
				}
			}

			if ( elem == null )
			{
				return null;
			}

			// Only the first entry of the returned list is used. A null or empty list gives null.
			rdaList = findPoolMeasurements( elem, false );
			if ( rdaList == null || rdaList.Count == 0 )
			{
				return null;
			}

			return rdaList[ 0 ] as CLElementBase;
		}

		public static CLPrimaryMeasurement FindRDABlockByIndex( CLElementBase elem, int index )
		{
			return findMeasurementByIndex( elem, RDANODETAB, index );
		}

		public static CLPrimaryMeasurement FindRDABlockTarget( CLElementBase elem, string harmonic )
		{
			// A measurement is replaced by its owner, so the loop below searches the measurement
			// and its siblings.
			if ( elem is CLPrimaryMeasurement )
			{
				elem = elem.Owner as CLElementBase;
			}

			if ( elem == null )
			{
				return null;
			}

			// The first child whose type is not Unknown and whose harmonic string equals the
			// argument wins. A null harmonic also matches a child that has no RDA_Harmonic
			// parameter, because both values are then null.
			foreach(CLPrimaryMeasurement meas in elem.ElementList)
			{
				if ( meas != null 
					 && meas.MeasurementType != EPrimaryMeasurementType.Unknown
					 && GetMoving_RDAHarmonic( meas ) == harmonic )
				{
					return meas;
				}
			}

			return null;
		}

		public static CLIndexReferenceParameter GetMoving_RDABlock_Parameter( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EPrimaryMeasurementParameterNames.RDA_Selector ] as CLIndexReferenceParameter;
		}

		public static CLPrimaryMeasurement GetMoving_RDABlock( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLIndexReferenceParameter parm = GetMoving_RDABlock_Parameter( elem );
			if ( parm == null )
			{
				return null;
			}

			// Gives null when the selector points at something other than a CLPrimaryMeasurement.
			return parm.Reference as CLPrimaryMeasurement;
		}

		public static CLLookupParameter GetMoving_RDAHarmonic_Parameter( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			return elem.ParameterList[ EPrimaryMeasurementParameterNames.RDA_Harmonic ] as CLLookupParameter;
		}

		public static string GetMoving_RDAHarmonic( CLElementBase elem )
		{
			if ( elem == null )
			{
				return null;
			}

			CLLookupParameter parm = GetMoving_RDAHarmonic_Parameter( elem );
			if ( parm == null )
			{
				return null;
			}

			return parm.Val;
		}


		/// <summary>
		/// Counts referrers without excluding any channel and without checking the monitor enable
		/// flags.
		/// </summary>
		public static bool RDABlockHasReferrers( CLElementBase meas )
		{
			return RDABlockHasReferrers( meas, null );
		}

		/// <summary>
		/// Check if RDA block still has referrers; if it has none, it can be removed safely.
		/// </summary>
		public static bool RDABlockHasReferrers( CLElementBase meas, CLElementBase skip )
		{
			CLElementBase elem = meas;
			// Walks up the owners until it reaches a CLSMM. Running out of owners first means
			// there is no data manager to search, so the result is false.
			while( elem != null && !(elem is CLSMM) )
			{
				elem = elem.Owner as CLElementBase;
			}

			if ( elem == null )
			{
				return false;
			}

			// When skip is given, an enabled DH, AH, DL or AL flag on meas already counts as a
			// referrer.
			if ( skip != null )
			{
				// Handles special case when removing monitors or filters, in which case it's not really counted.
				CLParameterBase parm = null;

				parm = CLDualMonitorHandler.GetMoving_DH_Enable( meas );
				if ( parm != null && parm.B )
				{
					return true;
				}

				parm = CLDualMonitorHandler.GetMoving_AH_Enable( meas );
				if ( parm != null && parm.B )
				{
					return true;
				}

				parm = CLDualMonitorHandler.GetMoving_DL_Enable( meas );
				if ( parm != null && parm.B )
				{
					return true;
				}

				parm = CLDualMonitorHandler.GetMoving_AL_Enable( meas );
				if ( parm != null && parm.B )
				{
					return true;
				}
			}

			// Only HarmonicRefChan channels other than skip count, and only when their
			// ReferenceMeasurement points at this same meas object.
			foreach(CLChannel targetChan in elem.ElementList)
			{
				if ( targetChan != null && targetChan != skip && targetChan.ChannelType == EChannelType.HarmonicRefChan )
				{
					CLReferenceParameter parm = targetChan.ParameterList[ EChannelParameterNames.ReferenceMeasurement ] as CLReferenceParameter;
					if ( parm != null && parm.Reference == meas )
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
