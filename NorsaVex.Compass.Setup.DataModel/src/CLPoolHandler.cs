using System;
using System.Collections;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;


namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// The abstract class which is the base class of all pool commands.<br></br>
	///
	/// All pool commands are subclasses of this class.<br></br>
	/// </summary>
	public abstract class CLPoolHandler
	{
		/// <summary>
		/// Both stay null when the given elements are not primary measurements;
		/// assignPoolMeasurement then returns -1.
		/// </summary>
		protected CLPrimaryMeasurement RealMeas;	// the current measurement
		protected CLPrimaryMeasurement PoolMeas;	// the current pool element to handle

		#region constructors
		public CLPoolHandler()
		{ }

		public CLPoolHandler(CLElementBase realMeas, CLElementBase poolMeas)
		{
			this.RealMeas = realMeas as CLPrimaryMeasurement;
			this.PoolMeas = poolMeas as CLPrimaryMeasurement;
		} // constructor
		#endregion // constructors
		
		#region static access methods
		/// <summary>
		/// return the ConnectedChannel Parameter of a (PrimaryMeasurement) Element
		/// </summary>
		/// <param name="elem">the element</param>
		/// <returns>the parameter</returns>
		public static CLIndexReferenceParameter GetConnectedChannelParameter(CLElementBase elem)
		{
			if (elem == null)
			{
				return null;
			}
			return elem.ParameterList[EPrimaryMeasurementParameterNames.ConnectedChannel] as CLIndexReferenceParameter;
		}

		/// <summary>
		/// return the ConnectedChannel of a (PrimaryMeasurement) Element
		/// </summary>
		/// <param name="elem">the element</param>
		/// <returns>the referenced object</returns>
		public static CLChannel GetConnectedChannel(CLElementBase elem)
		{
			if (elem == null)
			{
				return null;
			}
			CLIndexReferenceParameter param = GetConnectedChannelParameter(elem);
			if (param == null)
			{
				return null;
			}
			return param.Reference as CLChannel;
		}

		/// <summary>
		/// return the ConnectedMeasurement Parameter of a (PrimaryMeasurement) Element
		/// </summary>
		/// <param name="elem">the element</param>
		/// <returns>the parameter</returns>
		public static CLIndexReferenceParameter GetConnectedMeasurementParameter(CLElementBase elem)
		{
			if (elem == null)
			{
				return null;
			}
			return elem.ParameterList[EPrimaryMeasurementParameterNames.ConnectedMeasurement] as CLIndexReferenceParameter;
		}

		/// <summary>
		/// return the ConnectedMeasurement of a (PrimaryMeasurement) Element
		/// </summary>
		/// <param name="elem">the element</param>
		/// <returns>the referenced object</returns>
		public static CLPrimaryMeasurement GetConnectedMeasurement(CLElementBase elem)
		{
			if (elem == null)
			{
				return null;
			}
			CLIndexReferenceParameter param = GetConnectedMeasurementParameter(elem);
			if (param == null)
			{
				return null;
			}
			return param.Reference as CLPrimaryMeasurement;
		}

		/// <summary>
		/// find all pool channels in current CLSMM
		/// </summary>
		/// <param name="elem">an element</param>
		/// <param name="find">the type</param>
		/// <param name="all">should all elements be found</param>
		/// <returns>list contains the found elements</returns>
		protected static ArrayList findPoolElements(CLElementBase elem, string find, bool all)
		{
			// Walks up the owners to the enclosing CLSMM. It returns null if there is none.
			while (elem != null && !(elem is CLSMM))
			{
				elem = elem.Owner as CLElementBase;
			}
			if (elem == null)
			{
				return null;
			}

			// find the pool channel 'filter'
			CLChannel poolChannel = null;
			// Only the first channel whose ChannelType lookup id equals the given value is used.
			foreach (CLChannel chan in elem.ElementList)
			{
				if (chan != null)
				{
					CLLookupParameter chanType = chan.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
					if (chanType != null && chanType.LookupId == find)
					{
						poolChannel = chan;
						break;
					}
				}
			}
			if (poolChannel == null)
			{
				return null;
			}
			return findPoolMeasurements(poolChannel, all);
		} // findPoolElements()

		/// <summary>
		/// With all false, only pool measurements whose ConnectedMeasurement is unset are returned,
		/// meaning the free ones. Measurements without that parameter are never returned.
		/// </summary>
		protected static ArrayList findPoolMeasurements(CLElementBase task, bool all)
		{
			if (!(task is CLChannel))
			{
				return null;
			}
			ArrayList elements = new ArrayList();
			foreach (CLPrimaryMeasurement poolmeas in task.ElementList)
			{
				if (poolmeas != null)
				{
					CLIndexReferenceParameter connmeas = GetConnectedMeasurementParameter(poolmeas);
					if (connmeas != null)
					{
						if (all || connmeas.Reference == null)
						{
							elements.Add(poolmeas);
						}
					}
				}
			}
			return elements;
		} // findPoolMeasurements()

		/// <summary>
		/// find element
		/// </summary>
		/// <param name="elem">current element</param>
		/// <param name="nodetab">nodetab</param>
		/// <param name="index">nodetab index</param>
		/// <returns>measurement</returns>
		protected static CLPrimaryMeasurement findMeasurementByIndex(CLElementBase elem, int nodetab, int index)
		{
			// The search runs over the whole enclosing CLSMM, so a node tab and index pair must be
			// unique within it.
			while (elem != null && !(elem is CLSMM))
			{
				elem = elem.Owner as CLElementBase;
			}
			if (elem == null)
			{
				return null;
			}
			// find the parameter of given nodetab by index
			CLParameterBase param = elem.FindParameterByLogicIndex(nodetab, index);
			if (param == null)
			{
				return null;
			}
			return param.Owner as CLPrimaryMeasurement;
		} // findMeasurementByIndex()
		#endregion // static access method

		#region references
		/// <summary>set references to pool and real measurement
		/// </summary>
		/// <param name="accRef">the reference parameter</param>
		protected void setReferences(CLIndexReferenceParameter accRef)
		{
			CLIndexReferenceParameter connchanref = GetConnectedChannelParameter(PoolMeas);
			CLIndexReferenceParameter connmeasref = GetConnectedMeasurementParameter(PoolMeas);

			if (accRef == null)
			{
				throw new Exception(string.Format("{0}: Measurement {1} doesn't contain a ReferenceParameter. Can't handle Pool Elements!",
						"PoolCommands.setReferences()", RealMeas.FullName));
			}
			if (connmeasref == null)
			{
				throw new Exception(string.Format("{0}: Measurement {1} doesn't contain a Measurement ReferenceParameter. Can't handle Pool Elements!",
						"PoolCommands.setReferences()", PoolMeas.FullName));
			}

			accRef.Reference = PoolMeas;
			connmeasref.Reference = RealMeas;
			if (connchanref != null)
			{
				connchanref.Reference = RealMeas.Owner as CLElementBase;
			}
		} // setReferences()

		/// <summary>
		/// clears references to pool and real measurement
		/// </summary>
		/// <param name="accRef">the reference parameter</param>
		protected void clearReferences(CLIndexReferenceParameter accRef)
		{
			CLIndexReferenceParameter connchanref = GetConnectedChannelParameter(PoolMeas);
			CLIndexReferenceParameter connmeasref = GetConnectedMeasurementParameter(PoolMeas);

			if (accRef == null)
			{
				throw new Exception(string.Format("{0}: Measurement {1} doesn't contain a ReferenceParameter. Can't handle Pool Elements!",
						"PoolCommands.clearReferences()", RealMeas.FullName));
			}
			if (connmeasref == null)
			{
				throw new Exception(string.Format("{0}: Measurement {1} doesn't contain a Measurement ReferenceParameter. Can't handle Pool Elements!",
						"PoolCommands.clearReferences()", PoolMeas.FullName));
			}

			accRef.Reference = null;
			connmeasref.Reference = null;
			if (connchanref != null)
			{
				connchanref.Reference = null;
			}
		} // clearReferences()
		#endregion // references

		#region OPC Tags
		/// <summary>
		/// assign all pool's OPC-Tags to the real measurement
		/// </summary>
		/// <param name="target">moving target key</param>
		/// <returns>0 on success, &lt;0 on error</returns>
		protected int assignOPCTags(string target)
		{
			foreach (CLParameterBase poolparam in PoolMeas.ParameterList)
			{
				if (poolparam != null && poolparam.MovableTargets != null && poolparam.MovableTargets.Count > 0)
				{
					// A set MovableTarget means the parameter is already lent to a real
					// measurement, so it may not be assigned twice.
					if (!string.IsNullOrEmpty(poolparam.MovableTarget))
					{
						throw new Exception(string.Format("{0}({1}): Parameter {2}\\{3} is already allocated!",
								"assignOPCTags", target, PoolMeas.FullName, poolparam.Name));
					}
					string paramtarget = poolparam.MovableTargets[target];
					bool hasOpcTag = poolparam.OPCUrl != null && poolparam.OPCUrl.Length > 0;
					bool hasNodeTabs = poolparam.NodeTabs != null && poolparam.NodeTabs.Count > 0;
					if (!string.IsNullOrEmpty(paramtarget))
					{
						CLParameterBase measparam = RealMeas.ParameterList[paramtarget];
						if (measparam != null)
						{
							bool hasRealOpcTag = measparam.OPCUrl != null && measparam.OPCUrl.Length > 0;
							bool hasRealNodeTabs = measparam.NodeTabs != null && measparam.NodeTabs.Count > 0;
							if (hasOpcTag && hasRealOpcTag)
							{
								throw new Exception(string.Format("{0}({1}): Target parameter {2}\\{3} already has an OPC Tag!",
										"assignOPCTags", target, RealMeas.FullName, measparam.Name));
							}
							if (hasNodeTabs && hasRealNodeTabs)
							{
								throw new Exception(string.Format("{0}({1}): Target parameter {2}\\{3} already has NodeTabs!",
										"assignOPCTags", target, RealMeas.FullName, measparam.Name));
							}
							poolparam.MovableTarget = target;
							if (hasOpcTag)
							{
								// Gets a copy of the pool tag, so later edits on either side stay
								// separate. The value moves to the real parameter and is taken off
								// the pool.
								measparam.OPCTag = new CLOPCTag(poolparam.OPCTag);
								if (poolparam.OPCVal != null && poolparam.OPCVal.Length > 0)
								{
									measparam.OPCVal = poolparam.OPCVal;
									poolparam.TransferOPCValue(false);
								}
							}
							if (hasNodeTabs)
							{
								measparam.NodeTabs.Copy(poolparam.NodeTabs);
							}
						}
					}
				}
			}
			return 0;
		} // assignOPCTags()

		/// <summary>
		/// remove all moved OPC-Tags from the real measurement and store them in the pool element
		/// </summary>
		/// <returns>0 on success, &lt;0 on error</returns>
		protected int removeOPCTags()
		{
			foreach (CLParameterBase poolparam in PoolMeas.ParameterList)
			{
				if (poolparam != null && poolparam.MovableTargets != null && poolparam.MovableTargets.Count > 0)
				{
					if (string.IsNullOrEmpty(poolparam.MovableTarget))
					{
						continue;	// not moved on assign, so nothing to move back
					}
					string target = poolparam.MovableTarget;
					bool hasOpcTag = (poolparam.OPCUrl != null && poolparam.OPCUrl.Length > 0);
					bool hasNodeTabs = (poolparam.NodeTabs != null && poolparam.NodeTabs.Count > 0);
					if (!string.IsNullOrEmpty(target))
					{
						// MovableTarget holds the key into MovableTargets, so it resolves to the
						// same real parameter name that assignOPCTags used.
						CLParameterBase measParam = RealMeas.ParameterList[poolparam.MovableTargets[target]];
						if (measParam != null)
						{
							if (hasNodeTabs)
							{   // nodetabs are always moved
								measParam.NodeTabs.Clear();		// since we are in this real elem, there are no more nodetabs
							}
							if (hasOpcTag)
							{   // opctags ARE absent in real elem
								if (measParam.OPCVal != null && measParam.OPCVal.Length > 0)
								{	// only move non-empty values since all opctags are allocated when a new elem is created
									poolparam.OPCVal = measParam.OPCVal;
									measParam.TransferOPCValue(false);
								}
								measParam.OPCTag = null;
							}
							poolparam.MovableTarget = null;
						}
					}
				}
			}
			return 0;
		} // removeOPCTags()
		#endregion // OPC Tags

		#region assign/remove pool measurement
		/// <summary>
		/// assign all referenced parameters from pool element to real element
		/// </summary>
		/// <param name="movingType">key to MovableTargets</param>
		/// <param name="poolRef">input variable</param>
		/// <returns>0 on success, &lt;0 on error</returns>
		protected int assignPoolMeasurement(string movingType, CLIndexReferenceParameter poolRef)
		{
			if (PoolMeas == null || RealMeas == null)
			{
				return -1;
			}
			if (poolRef == null)
			{
				return 0;		// nothing to do
			}
			// References are set before the tags move. If assignOPCTags throws, the references are
			// left in place.
			setReferences(poolRef);
			assignOPCTags(movingType);
			return 0;
		} // assignPoolMeasurement()

		/// <summary>
		/// remove all referenced parameters from real to pool element
		/// </summary>
		/// <param name="poolRef">input variable</param>
		/// <returns>0 on success, &lt;0 on error</returns>
		protected int removePoolMeasurement(CLIndexReferenceParameter poolRef)
		{
			if (RealMeas == null)
			{
				return -1;
			}
			if (poolRef == null)
			{
				return 0;		// nothing to do
			}
			// The pool element comes from the reference itself, so this works without the PoolMeas
			// given to the constructor.
			PoolMeas = poolRef.Reference as CLPrimaryMeasurement;	// also ok if -> null !
			if (PoolMeas == null)
			{
				return -1;
			}
			// Computed before clearReferences nulls the back-link. Tags are moved back only when
			// the pool element still pointed at this measurement, which leaves another owner's
			// tags untouched.
			bool isSameElement = (RealMeas == GetConnectedMeasurement(PoolMeas));
			clearReferences(poolRef);
			if (isSameElement)
			{
				removeOPCTags();
			}
			return 0;
		} // removePoolMeasurement()
		#endregion // assign/remove pool measurement

		#region Filter/Monitor helper
		/// <summary>
		/// set referenced elements to default values
		/// </summary>
		/// <param name="param">the parameter and its value to default</param>
		protected void setParameterDefault(CLLookupParameter param)
		{
			if (param == null)
				return;

			// Selects the lookup entry named "DefaultItem".
			param.LookupItem = param.LookupList.GetItem(null, "DefaultItem");
		} // setParameterDefault()
		
		/// <summary>
		/// remove all interpreted filter elements
		/// </summary>
		/// <param name="meas">measurement</param>
		protected void removeAllFilters(CLElementBase meas)
		{
			setParameterDefault(CLFilterHandler.GetMoving_FilterType(meas));
			removePoolMeasurement(CLFilterHandler.GetMoving_FilterParameter(meas));
		} // removeAllFilters()

		/// <summary>
		/// remove all interpreted monitor elements
		/// </summary>
		/// <param name="meas">measurement</param>
		protected void removeAllMonitors(CLElementBase meas)
		{
			setParameterDefault(CLDualMonitorHandler.GetMoving_DH_Enable(meas));
			setParameterDefault(CLDualMonitorHandler.GetMoving_AH_Enable(meas));
			removePoolMeasurement(CLDualMonitorHandler.GetMoving_High_Parameter(meas));
			setParameterDefault(CLDualMonitorHandler.GetMoving_DL_Enable(meas));
			setParameterDefault(CLDualMonitorHandler.GetMoving_AL_Enable(meas));
			removePoolMeasurement(CLDualMonitorHandler.GetMoving_Low_Parameter(meas));
			setParameterDefault(CLSingleMonitorHandler.GetMoving_TM1_Enable(meas));
			removePoolMeasurement(CLSingleMonitorHandler.GetMoving_TM1_Parameter(meas));
			setParameterDefault(CLSingleMonitorHandler.GetMoving_TM2_Enable(meas));
			removePoolMeasurement(CLSingleMonitorHandler.GetMoving_TM2_Parameter(meas));
			removePoolMeasurement(CLRDABlockHandler.GetMoving_RDABlock_Parameter(meas));
		} // removeAllMonitors()
		#endregion // Filter/Monitor helper

		#region pool command execute
		/// <summary>
		/// empty virtual execute for generic CLPoolCommand element
		/// </summary>
		public virtual int Execute()
		{
			// -1 signals that the base handler does nothing; subclasses override it.
			return -1;
		} // Execute()

		protected static readonly int FILTERNODETAB = 3;
		protected static readonly int MONITORNODETAB = 4;
		protected static readonly int DUALNODETAB = 93;
		protected static readonly int TMNODETAB = 94;
		protected static readonly int RDANODETAB = 95;
		#endregion // pool command execute
	} // CLPoolHandler

} // namespace NorsaVex.Compass.Setup.DataModel
