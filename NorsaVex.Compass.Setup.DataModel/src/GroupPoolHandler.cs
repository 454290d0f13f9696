/*
 * Attaches pool measurements (filters and high or low dual monitors) to a real measurement and
 * detaches them, and offers static lookups into a measurement's parameters. Each assign command is
 * built with a real and a pool measurement, and its Execute writes the pool item into the real
 * measurement through inherited CLPoolHandler helpers. Each remove command is built with only the
 * real measurement; it resets related type or enable parameters to their defaults first, then
 * removes the reference. The static getters read typed entries from ParameterList and return null
 * when the element is null or the entry has another type; some also require a specific
 * ControlClassName.
 */
using System.Collections.Generic;
using System.Windows.Forms;
namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Static filter lookups shared by the filter assign and remove commands below.
    /// </summary>
    public abstract class CLFilterHandler :
        CLPoolHandler
    {
        #region Construction
        public CLFilterHandler()
        {
        }
        public CLFilterHandler(
            CLElementBase realMeas,
            CLElementBase poolMeas) :
            base(
                realMeas,
                poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Passes false as the last argument of findPoolElements, while FindAllFilters passes true
        /// for both filter pools.
        /// </summary>
        public static System.Collections.ArrayList FindISOFilters(
            CLElementBase elem)
        {
            return (findPoolElements(
                elem,
                "PoolISOFilters",
                false));
        }
		public static System.Collections.ArrayList FindVarFilters(
			CLElementBase elem)
		{
			return (findPoolElements(
                elem,
                "PoolVarFilters",
                false));
		}
        /// <summary>
        /// Merges both filter pools into one list. For example, if the ISO pool yields 2 items and
        /// the Var pool yields null, the result holds those 2 items. If both yield null or nothing,
        /// it returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public static System.Collections.ArrayList FindAllFilters(
            CLElementBase elem)
        {
            System.Collections.ArrayList isoFilterList = new System.Collections.ArrayList();
            System.Collections.ArrayList filterList = findPoolElements(
                elem,
                "PoolISOFilters",
                true);
            // Both a null and an empty result are skipped, so AddRange only ever sees a non-empty
            // list.
            if ((filterList != null) &&
                (filterList.Count > 0))
            {
                isoFilterList.AddRange(filterList);
            }
            
            filterList = findPoolElements(
                elem,
                "PoolVarFilters",
                true);
            if ((filterList != null) &&
                (filterList.Count > 0))
            {
                isoFilterList.AddRange(filterList);
            }

			filterList = null;
			
			// An empty merged list is turned into null to match the single-pool finders' null
			// case.
			if (isoFilterList.Count == 0)
            {
                return (null);
            }
            return (isoFilterList);
        }
        /// <summary>
        /// Uses the same base lookup as the dual-monitor finders, keyed by the FILTERNODETAB
        /// constant instead of their node tabs.
        /// </summary>
        public static CLPrimaryMeasurement FindFilterByIndex(
            CLElementBase elem,
            int index)
        {
            return (findMeasurementByIndex(
                elem,
                FILTERNODETAB,
                index));
        }
        /// <summary>
        /// The as-cast yields null when the FilterTask entry exists but is not an index-reference
        /// parameter.
        /// </summary>
        public static CLIndexReferenceParameter
            GetMoving_FilterParameter(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            return (elem.ParameterList[EPrimaryMeasurementParameterNames.FilterTask] as CLIndexReferenceParameter);
        }

        /// <summary>
        /// Follows element, then FilterTask parameter, then its Reference, and returns null at the
        /// first missing link or when the reference is not a CLPrimaryMeasurement.
        /// </summary>
        public static CLPrimaryMeasurement GetMoving_Filter(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            CLIndexReferenceParameter indexRef = GetMoving_FilterParameter(elem);
            if (indexRef == null)
            {
                return (null);
            }
            return (indexRef.Reference as CLPrimaryMeasurement);
        }
        /// <summary>
        /// Returns 0 when the element, the FilterTask parameter or its referenced measurement is
        /// missing. Otherwise it returns the referenced measurement's Name NodeTabs entry at the
        /// index reference's NodeTab.
        /// </summary>
        public static int GetMoving_FilterIndex(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (0);
            }
            CLIndexReferenceParameter indexRef = elem.ParameterList[EPrimaryMeasurementParameterNames.FilterTask] as CLIndexReferenceParameter;
            if (indexRef == null)
            {
                return (0);
            }
            if (indexRef.Reference == null)
            {
                return (0);
            }
            // Reads through the reference's Name parameter, so the referenced measurement must
            // carry that parameter.
            return (indexRef.Reference.ParameterList[EMeasurementParameterNames.Name].NodeTabs[indexRef.NodeTab]);
        }
        /// <summary>
        /// Returns the FilterType parameter only when its ControlClassName is exactly
        /// "CLSetFilterParamBlock". A FilterType driven by any other control block yields null,
        /// just as a missing one does.
        /// </summary>
        public static CLLookupParameter
            GetMoving_FilterType(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            CLLookupParameter param = (elem.ParameterList[EPrimaryMeasurementParameterNames.FilterType]) as CLLookupParameter;
            if ((param == null) || (param.ControlClassName != "CLSetFilterParamBlock"))
            {
                return (null);
            }
            return (param);
        }
		public static CLLookupParameter GetMoving_DetectorParameter(
			CLElementBase elem)
		{
			if (elem == null)
			{
				return (null);
			}
			// Reads the Detector entry; an entry of another type comes back as null through the
			// as-cast.
			CLLookupParameter param = 
                (elem.ParameterList[EMeasurementParameterNames.Detector]) 
                as CLLookupParameter;
			if (param == null)
			{
				return (null);
			}
			return (param);
		}
        #endregion
    }
    public class CLAssignFilterCommand :
        CLFilterHandler
    {
        #region Construction
        public CLAssignFilterCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas) :
            base(
                realMeas,
                poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns -1 only when either measurement is missing. It returns 0 in every other case,
        /// including when a filter type parameter is absent and nothing is changed.
        /// </summary>
        public override int Execute()
        {
            if ((PoolMeas == null) ||
                (RealMeas == null))
            {
                return (-1);
            }
            // A null here also covers a FilterType whose control block is not the filter block, so
            // such measurements are left untouched.
            CLLookupParameter realFilterType = GetMoving_FilterType(RealMeas);
            if (realFilterType == null)
            {
                return (0);
            }
            CLLookupParameter poolFilterType = PoolMeas.ParameterList[EPrimaryMeasurementParameterNames.FilterType] as CLLookupParameter;
            if (poolFilterType == null)
            {
                return (0);
            }
            // The selected lookup item is copied from the pool measurement before the references
            // and OPC tags are set. All three steps run only when both filter type parameters
            // exist.
            realFilterType.LookupItem = poolFilterType.LookupItem;
            setReferences(
                GetMoving_FilterParameter(RealMeas));
            
			// The "Filter" key selects which OPC tags the inherited helper assigns for this pool
			// kind.
			assignOPCTags("Filter");

            return (0);
        }
        #endregion
    }
    public class CLRemoveFilterCommand :
        CLFilterHandler
    {
        #region Construction
        /// <summary>
        /// Remove commands need no pool measurement, so the base receives null for it.
        /// </summary>
        public CLRemoveFilterCommand(
            CLElementBase realMeas) :
            base(
                realMeas,
                null)
        {
        }
        CLRemoveFilterCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets the filter type to its default, then removes the FilterTask reference, and
        /// returns the result of removePoolMeasurement unchanged.
        /// </summary>
        public override int Execute()
        {
            setParameterDefault(
                GetMoving_FilterType(RealMeas));
            return (removePoolMeasurement(
                GetMoving_FilterParameter(
                    RealMeas)));
        }
        #endregion
    }
    /// <summary>
    /// Static dual-monitor lookups shared by the high and low monitor commands below.
    /// </summary>
    public abstract class CLDualMonitorHandler :
        CLPoolHandler
    {
        #region Construction
        public CLDualMonitorHandler()
        {
        }
        public CLDualMonitorHandler(
            CLElementBase realMeas,
            CLElementBase poolMeas) :
            base(
                realMeas,
                poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Passes false as the last argument, while FindAllDualMonitors passes true for the same
        /// "PoolDualMonitors" pool.
        /// </summary>
        public static System.Collections.ArrayList FindFreeDualMonitors(
            CLElementBase elem)
        {
            return (findPoolElements(
                elem,
                "PoolDualMonitors",
                false));
        }
        public static System.Collections.ArrayList FindAllDualMonitors(
            CLElementBase elem)
        {
            return (findPoolElements(
                elem,
                "PoolDualMonitors",
                true));
        }
        /// <summary>
        /// Looks up by the DUALNODETAB constant, while FindDualMonitorTarget uses the same helper
        /// with MONITORNODETAB, so one index can resolve to different measurements.
        /// </summary>
        public static CLPrimaryMeasurement FindDualMonitorByIndex(
            CLElementBase elem,
            int index)
        {
            return (findMeasurementByIndex(
                elem,
                DUALNODETAB,
                index));
        }
        public static CLPrimaryMeasurement FindDualMonitorTarget(
            CLElementBase elem,
            int index)
        {
            return (findMeasurementByIndex(
                elem,
                MONITORNODETAB,
                index));
        }

        /// <summary>
        /// Returns the LimitType_High entry as a lookup parameter, or null for a null element or an
        /// entry of another type.
        /// </summary>
        public static CLLookupParameter 
            GetMoving_High_Direction(
                CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            return (elem.ParameterList[EMeasurementParameterNames.LimitType_High] as CLLookupParameter);
        }
        /// <summary>
        /// Mirrors GetMoving_High_Direction using the LimitType_Low entry.
        /// </summary>
        public static CLLookupParameter
            GetMoving_Low_Direction(
                CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            return (elem.ParameterList[EMeasurementParameterNames.LimitType_Low] as CLLookupParameter);
        }

        /// <summary>
        /// The Selector_High entry holds the reference that the high assign and remove commands
        /// operate on.
        /// </summary>
        public static CLIndexReferenceParameter
            GetMoving_High_Parameter(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            return (elem.ParameterList[EMeasurementParameterNames.Selector_High] as CLIndexReferenceParameter);
        }
        /// <summary>
        /// Resolves the high selector to its referenced measurement, or returns null if any link is
        /// missing or is not a CLPrimaryMeasurement.
        /// </summary>
        public static CLPrimaryMeasurement
            GetMoving_High_Monitor(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            CLIndexReferenceParameter indexRef = GetMoving_High_Parameter(elem);
            if (indexRef == null)
            {
                return (null);
            }
            return (indexRef.Reference as CLPrimaryMeasurement);
        }

        /// <summary>
        /// The Selector_Low entry holds the reference that the low assign and remove commands
        /// operate on.
        /// </summary>
        public static CLIndexReferenceParameter
            GetMoving_Low_Parameter(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            return (elem.ParameterList[EMeasurementParameterNames.Selector_Low] as CLIndexReferenceParameter);
        }
        /// <summary>
        /// Resolves the low selector to its referenced measurement in the same way as the high one.
        /// </summary>
        public static CLPrimaryMeasurement
            GetMoving_Low_Monitor(
            CLElementBase elem)
        {
            if (elem == null)
            {
                return (null);
            }
            CLIndexReferenceParameter indexRef = GetMoving_Low_Parameter(elem);
            if (indexRef == null)
            {
                return (null);
            }
            return (indexRef.Reference as CLPrimaryMeasurement);
        }

		/// <summary>
		/// DH_Enable and AH_Enable are accepted only under the "CLSetHighMonitorParamBlock" control
		/// class; otherwise null is returned.
		/// </summary>
		public static CLLookupParameter 
			GetMoving_DH_Enable(
				CLElementBase elem)
		{
			if (elem == null)
			{
				return (null);
			}
			CLLookupParameter param = (elem.ParameterList[EMeasurementParameterNames.DH_Enable]) as CLLookupParameter;
			if ((param == null) || (param.ControlClassName != "CLSetHighMonitorParamBlock"))
			{
				return (null);
			}
			return (param);
		}
		public static CLLookupParameter 
			GetMoving_AH_Enable(
				CLElementBase elem)
		{
			if (elem == null)
			{
				return (null);
			}
			CLLookupParameter param = (elem.ParameterList[EMeasurementParameterNames.AH_Enable]) as CLLookupParameter;
			if ((param == null) || (param.ControlClassName != "CLSetHighMonitorParamBlock"))
			{
				return (null);
			}
			return (param);
		}
		/// <summary>
		/// DL_Enable and AL_Enable are accepted only under the "CLSetLowMonitorParamBlock" control
		/// class; otherwise null is returned.
		/// </summary>
		public static CLLookupParameter
			GetMoving_DL_Enable(
				CLElementBase elem)
		{
			if (elem == null)
			{
				return (null);
			}
			CLLookupParameter param = (elem.ParameterList[EMeasurementParameterNames.DL_Enable]) as CLLookupParameter;
			if ((param == null) || (param.ControlClassName != "CLSetLowMonitorParamBlock"))
			{
				return (null);
			}
			return (param);
		}
		public static CLLookupParameter
			GetMoving_AL_Enable(
				CLElementBase elem)
		{
			if (elem == null)
			{
				return (null);
			}
			CLLookupParameter param = (elem.ParameterList[EMeasurementParameterNames.AL_Enable]) as CLLookupParameter;
			if ((param == null) || (param.ControlClassName != "CLSetLowMonitorParamBlock"))
			{
				return (null);
			}
			return (param);
		}

		#endregion
	}

    public class CLAssignMonitorHighCommand :
        CLDualMonitorHandler
    {
        #region Construction
        public CLAssignMonitorHighCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas) :
            base(
                realMeas,
                poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Passes the "MonitorHigh" key and the Selector_High reference to the inherited
        /// assignPoolMeasurement and returns its result. No lookup item is copied here, unlike the
        /// filter assign command.
        /// </summary>
        public override int Execute()
        {
            return (assignPoolMeasurement(
                "MonitorHigh",
                GetMoving_High_Parameter(
                    RealMeas)));
        }
        #endregion
    }
    public class CLRemoveMonitorHighCommand :
        CLDualMonitorHandler
    {
        #region Construction
        public CLRemoveMonitorHighCommand(
            CLElementBase realMeas) :
            base(
                realMeas,
                null)
        {
        }
        CLRemoveMonitorHighCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets both high enable parameters to their defaults before removing the Selector_High
        /// reference. An enable parameter under another control class comes back as null from its
        /// getter.
        /// </summary>
        public override int Execute()
        {
			setParameterDefault(
				GetMoving_DH_Enable(
					RealMeas));
			setParameterDefault(
				GetMoving_AH_Enable(
					RealMeas));
			return (removePoolMeasurement(
                GetMoving_High_Parameter(
                    RealMeas)));
        }
        #endregion
    }
    public class CLAssignMonitorLowCommand :
        CLDualMonitorHandler
    {
        #region Construction
        public CLAssignMonitorLowCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas) :
            base(
                realMeas,
                poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Same as the high assign command, but uses the "MonitorLow" key and the Selector_Low
        /// reference.
        /// </summary>
        public override int Execute()
        {
            return (assignPoolMeasurement(
                "MonitorLow",
                GetMoving_Low_Parameter(
                    RealMeas)));
        }
        #endregion
    }
    public class CLRemoveMonitorLowCommand :
        CLDualMonitorHandler
    {
        #region Construction
        public CLRemoveMonitorLowCommand(
            CLElementBase realMeas) :
            base(
                realMeas,
                null)
        {
        }
        CLRemoveMonitorLowCommand(
            CLElementBase realMeas,
            CLElementBase poolMeas)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets the DL and AL enable parameters, then removes the Selector_Low reference and
        /// returns the removal result.
        /// </summary>
        public override int Execute()
        {
			setParameterDefault(
				GetMoving_DL_Enable(
					RealMeas));
			setParameterDefault(
				GetMoving_AL_Enable(
					RealMeas));
			return (removePoolMeasurement(
                GetMoving_Low_Parameter(
                    RealMeas)));
        }
        #endregion
    }
}
