/*
 * Reconciles the channels of one SMM module with the task, filter, monitor, DC output and trigger
 * settings staged as OPC values, by working out what changed and executing command objects. The
 * constructor stores the module, and each public instance method scans its ElementList.
 * SetDeviceTaskAssignments collects what each task channel will feed and what each device channel
 * holds now. It then decides the main, secondary and aux slots and sends all removals before all
 * assignments through the controller's commander. The static helpers GetFirstTaskMeasurement and
 * GetEffectiveNewChannel resolve a task's measurement and its target channel, and the other
 * methods execute commands directly or push staged channel types into the model.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.Controller.Commander;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	/// <summary>
	/// Every instance method walks the channels in SMM.ElementList; most return -1 when SMM is
	/// null, while ClearAllMonitorAssignments and TransferTriggerToMeasurements return 0 instead.
	/// </summary>
	public class CLDeviceChannelTaskHelper
	{
		/// <summary>
		/// Module whose ElementList supplies every channel scanned here; it may be null, which
		/// makes each method return early.
		/// </summary>
		private CLSMM SMM;

		#region constructors / destructors

		public CLDeviceChannelTaskHelper(CLSMM smm)
		{
			SMM = smm;
		}

		#endregion
		#region data structures

		/// <summary>
		/// Snapshot of one task-to-channel assignment, holding the flags used both to order the
		/// main and secondary slots and to tell whether a current assignment differs from a new
		/// one.
		/// </summary>
		private class ChannelTaskDetails
		{
			/// <summary>
			/// Task is the task channel and Target the device channel it feeds; Filter stays null
			/// when no filter is resolved.
			/// </summary>
			public CLChannel Task;
			public CLChannel Target;
			public CLPrimaryMeasurement Filter;

			public bool IsVib;
			public bool IsCase;
			public bool IsDual;
			public bool IsISO;

			public ChannelTaskDetails(CLChannel task, CLChannel target)
			{
				Task = task;
				Target = target;
			}

			/// <summary>
			/// Marks the assignment as case type for four channel types; a null or other value
			/// leaves IsCase unchanged, so this can only turn it true.
			/// </summary>
			public void FindCase(string val)
			{
				if (val != null)
				{
					if (val == "Accelerometer" || val == "Velocity (Linear)" || val == "Velocity (fo=8Hz)" || val == "Velocity (fo=15Hz)")
					{
						IsCase = true;
					}
				}
			}

			/// <summary>
			/// Sets IsDual for four combined-axis measurement types; a dual task wins the main slot
			/// in the second precedence rule of SetDeviceTaskAssignments.
			/// </summary>
			public void FindDual(string val)
			{
				if (val != null)
				{
					if (val == "Smax" || val == "Max (X,Y) rms" || val == "Max (X,Y) Pk" || val == "Max (X,Y) PP")
					{
						IsDual = true;
					}
				}
			}

			/// <summary>
			/// Any filter type id starting with ISO marks the assignment; StartsWith is
			/// case-sensitive here, so a lower-case prefix does not match.
			/// </summary>
			public void FindISO(string val)
			{
				if (val != null)
				{
					if (val.StartsWith("ISO"))
					{
						IsISO = true;
					}
				}
			}

			/// <summary>
			/// Equality test only: returns 0 when Task, Filter and all four flags match and 1
			/// otherwise, never a negative value, so it cannot order records. Target is not
			/// compared, so the same task on another channel still counts as equal.
			/// </summary>
			public int CompareTo(ChannelTaskDetails that)
			{
				if (this.Task != that.Task ||
					this.Filter != that.Filter ||
					this.IsVib != that.IsVib ||
					this.IsCase != that.IsCase ||
					this.IsDual != that.IsDual ||
					this.IsISO != that.IsISO)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Per-device-channel record pairing the assignments the channel holds now (Old fields,
		/// from current Val values) with those computed from staged task settings (New fields); a
		/// null slot means nothing is assigned there.
		/// </summary>
		private class ChannelDetails
		{
			public CLChannel Channel;
			public bool IsAChannel;
			public bool IsCase;

			public ChannelTaskDetails OldMain;
			public ChannelTaskDetails OldSec;
			public ChannelTaskDetails OldAux;
			public ChannelTaskDetails NewMain;
			public ChannelTaskDetails NewSec;
			public ChannelTaskDetails NewAux;

			public ChannelDetails(CLChannel channel)
			{
				Channel = channel;
			}

			/// <summary>
			/// Same four channel types as ChannelTaskDetails.FindCase, but the caller passes the
			/// channel's current Val rather than its staged OPCVal.
			/// </summary>
			public void FindCase(string val)
			{
				if (val != null)
				{
					if (val == "Accelerometer" || val == "Velocity (Linear)" || val == "Velocity (fo=8Hz)" || val == "Velocity (fo=15Hz)")
					{
						IsCase = true;
					}
				}
			}

			/// <summary>
			/// True when exactly one side is null or CompareTo reports a difference; two nulls
			/// count as equal, so a slot that stays empty produces no command.
			/// </summary>
			public static bool DifferentTasks(ChannelTaskDetails one, ChannelTaskDetails two)
			{
				if (one == null && two == null)
				{
					return false;
				}

				if (one == null || two == null)
				{
					return true;
				}

				if (one.CompareTo(two) != 0)
				{
					return true;
				}

				return false;
			}		

			/// <summary>
			/// Only the New fields move; the Old fields keep describing the current state, so later
			/// comparisons still see what must be removed.
			/// </summary>
			public void SwapNewMainAndSec()
			{
				ChannelTaskDetails temp = NewSec;
				NewSec = NewMain;
				NewMain = temp;
			}
		}

		#endregion
		#region task / channel assignments

		/// <summary>
		/// Returns -1 without an SMM and 0 otherwise, whether or not any commands ran. A
		/// GetFirstTaskMeasurement failure throws out of this method before any command is
		/// executed.
		/// </summary>
		public int SetDeviceTaskAssignments()
		{
			if (SMM == null)
			{
				return -1;
			}

			ArrayList taskSet = new ArrayList();
			ArrayList chanSet = new ArrayList();

			// Find all task channel assignments
			foreach (CLChannel task in SMM.ElementList)
			{
				// Only task channels are collected; null entries and VTM-flagged tasks are
				// skipped.
				if (task == null || !task.ChannelFlags(EChannelFlags.IsTaskChannel) || task.ChannelFlags(EChannelFlags.VTM))
				{
					continue;
				}

				// A task whose target cannot be resolved contributes nothing, so a channel it fed
				// before loses that old assignment in the removal pass.
				CLChannel target = GetEffectiveNewChannel(task);
				if (target == null)
				{
					continue;
				}

				ChannelTaskDetails ctd = new ChannelTaskDetails(task, target);

				// Channel Info
				CLLookupParameter caseParm = target.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
				// The channel type comes from the target's staged OPCVal, unlike the device pass
				// below, which reads the current Val.
				if (caseParm != null)
				{
					ctd.FindCase(caseParm.OPCVal);
				}

				// A MeasurementType parameter marks the task as vibration, and its staged OPCVal
				// decides whether it is dual.
				CLPrimaryMeasurement PM = GetFirstTaskMeasurement(task);
				if (PM != null)
				{
					// Basic Info
					CLLookupParameter typeParm = PM.ParameterList[EMeasurementParameterNames.MeasurementType] as CLLookupParameter;
					if (typeParm != null)
					{
						ctd.IsVib = true;
						ctd.FindDual(typeParm.OPCVal);
					}

					// Filter + ISO Info
					CLIndexReferenceParameter filterParm = CLFilterHandler.GetMoving_FilterParameter(PM);
					// The filter is found from the staged index through FindFilterByIndex, and ISO
					// is tested on the filter type's LookupId rather than its value.
					if (filterParm != null)
					{
						CLPrimaryMeasurement filter = CLFilterHandler.FindFilterByIndex(PM, filterParm.OPCIndex);
						if (filter != null)
						{
							ctd.Filter = filter;
							CLLookupParameter isoParm = filter.ParameterList[EPrimaryMeasurementParameterNames.FilterType] as CLLookupParameter;
							if (isoParm != null)
							{
								ctd.FindISO(isoParm.LookupId);
							}
						}
					}
				}
				taskSet.Add(ctd);
			}

			// Find all device task assignments
			foreach (CLChannel dev in SMM.ElementList)
			{
				// Device records are built only for channels ready for configuration; a task whose
				// target is not among them is dropped when matching.
				if (dev == null || !dev.ChannelFlags(EChannelFlags.ReadyForConfiguration))
				{
					continue;
				}

				ChannelDetails cd = new ChannelDetails(dev);

				// Channel Info
				cd.IsAChannel = dev.ChannelFlags(EChannelFlags.AChannel);
				CLLookupParameter caseParm = dev.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
				if (caseParm != null)
				{
					cd.FindCase(caseParm.Val);
				}

				// Old Main Info
				CLChannel oldMain = CLTaskHandler.GetMainChannelTask(dev);
				if (oldMain != null)
				{
					// The main task's measurement sits at ElementList index 0 and the secondary
					// one at index 2, the same layout GetFirstTaskMeasurement reads.
					CLPrimaryMeasurement PM = dev.ElementList[0] as CLPrimaryMeasurement;
					if (PM != null)
					{
						ChannelTaskDetails ctd = new ChannelTaskDetails(oldMain, dev);

						// Basic Info
						CLLookupParameter typeParm = CLFilterHandler.GetMoving_DetectorParameter(PM);
						if (typeParm != null)
						{
							ctd.IsVib = true;
							ctd.FindDual(typeParm.Val);
						}

						// Filter + ISO Info
						CLPrimaryMeasurement filter = CLFilterHandler.GetMoving_Filter(PM);
						ctd.Filter = filter;
						CLLookupParameter isoParm = CLFilterHandler.GetMoving_FilterType(PM);
						if (isoParm != null)
						{
							ctd.FindISO(isoParm.LookupId);
						}

						// The case flag is copied from the device channel so old and new records
						// compare on the same basis.
						ctd.IsCase = cd.IsCase;
						cd.OldMain = ctd;
					}
				}

				// Old Sec Info
				CLChannel oldSec = CLTaskHandler.GetSecChannelTask(dev);
				if (oldSec != null)
				{
					CLPrimaryMeasurement PM = dev.ElementList[2] as CLPrimaryMeasurement;
					if (PM != null)
					{
						ChannelTaskDetails ctd = new ChannelTaskDetails(oldSec, dev);

						// Basic Info
						CLLookupParameter typeParm = CLFilterHandler.GetMoving_DetectorParameter(PM);
						if (typeParm != null)
						{
							ctd.IsVib = true;
							ctd.FindDual(typeParm.Val);
						}

						// Filter + ISO Info
						CLPrimaryMeasurement filter = CLFilterHandler.GetMoving_Filter(PM);
						ctd.Filter = filter;
						CLLookupParameter isoParm = CLFilterHandler.GetMoving_FilterType(PM);
						if (isoParm != null)
						{
							ctd.FindISO(isoParm.LookupId);
						}

						ctd.IsCase = cd.IsCase;
						cd.OldSec = ctd;
					}
				}

				// Old Aux Info
				CLChannel oldAux = CLTaskHandler.GetAuxChannelTask(dev);
				if (oldAux != null)
				{
					// Aux records read no measurement: they carry only the task, the channel's
					// case flag and IsVib set to true.
					ChannelTaskDetails ctd = new ChannelTaskDetails(oldAux, dev);

					ctd.IsCase = cd.IsCase;
					ctd.IsVib = true;

					cd.OldAux = ctd;
				}

				// chanSet keeps SMM ElementList order, which the A channel pass relies on when it
				// pairs each record with the next one.
				chanSet.Add(cd);
			}

			// Fill in the new task assignments
			foreach (ChannelTaskDetails ctd in taskSet)
			{
				// Linear search for the device record whose channel is the task's target.
				ChannelDetails match = null;

				foreach (ChannelDetails cd in chanSet)
				{
					if (cd.Channel == ctd.Target)
					{
						match = cd;
						break;
					}
				}

				if (match != null)
				{
					// UCatCase tasks go to aux. Otherwise the first task seen for a channel takes
					// main and every later one overwrites secondary, so with three such tasks the
					// last one processed ends up in secondary.
					if (ctd.Task.ChannelFlags(EChannelFlags.UCatCase))
					{
						match.NewAux = ctd;
					}
					else if (match.NewMain == null)
					{
						match.NewMain = ctd;
					}
					else
					{
						match.NewSec = ctd;
					}
				}
			}

			// Swap main + sec if needed - 1st Precedence - target index
			foreach (ChannelDetails cd in chanSet)
			{
				// Reordering needs both new slots filled with real tasks.
				if (cd.Channel == null || cd.NewMain == null || cd.NewMain.Task == null || cd.NewSec == null || cd.NewSec.Task == null)
				{
					continue;
				}

				CLStringParameter targetParm = cd.Channel.ParameterList[EChannelParameterNames.Configuration] as CLStringParameter;
				// A staged Configuration string that splits into three numbers overrides every
				// other rule: the first number names the main task's index. Example: a split of 5,
				// 6, 0 with NewMain index 6 swaps the slots. If the split fails, nothing is
				// swapped and the later rules are not tried.
				if (targetParm != null && targetParm.OPCVal != null && targetParm.OPCVal.Length > 0)
				{
					int one = 0;
					int two = 0;
					int three = 0;
					if (CLChannel.SplitChannelConfiguration(targetParm.OPCVal, out one, out two, out three))
					{
						if (cd.NewMain.Task.Index != one)
						{
							cd.SwapNewMainAndSec();
						}
					}
				}
				else
				{
					// Swap main + sec if needed - 2nd Precedence - Dual First
					if (!cd.NewMain.IsDual && cd.NewSec.IsDual)
					{
						// Without a configuration string the rules run in order: dual beats
						// non-dual, then ISO beats non-ISO when the dual flags tie, then the lower
						// task index wins when both flags tie.
						cd.SwapNewMainAndSec();
					}
					// Swap main + sec if needed - 3rd Precedence - ISO Definitions
					else if (cd.NewMain.IsDual == cd.NewSec.IsDual && !cd.NewMain.IsISO && cd.NewSec.IsISO)
					{
						cd.SwapNewMainAndSec();
					}
					// Swap main + sec if needed - 4th Precedence - Index determines main
					else if (cd.NewMain.IsDual == cd.NewSec.IsDual && cd.NewMain.IsISO == cd.NewSec.IsISO && cd.NewMain.Task.Index > cd.NewSec.Task.Index)
					{
						// Example: both slots non-dual and non-ISO, main index 7 and secondary
						// index 4, so they swap and the index 4 task becomes main.
						cd.SwapNewMainAndSec();
					}
				}
			}			

			// Swap A Channel Sec if Needed
			for (int i = 0; i < chanSet.Count - 1; i++)
			{
				// Pairs consecutive records; the bound stops one short of the end so i + 1 stays
				// in range. When an A channel's main task is dual and the element after that task
				// in its owner's list is the next record's secondary, the next record swaps so
				// that task becomes its main.
				ChannelDetails cd = chanSet[i] as ChannelDetails;
				if (!cd.IsAChannel || cd.NewMain == null || !cd.NewMain.IsDual || cd.NewSec == null || cd.NewSec.Task == null)
				{
					continue;
				}

				ChannelDetails cd2 = chanSet[i + 1] as ChannelDetails;
				CLChannel altSec = ((cd.NewMain.Task.Owner as CLElementBase).ElementList)[cd.NewMain.Task.Index + 1] as CLChannel;
				if (cd2 != null && cd2.NewSec != null && cd2.NewSec.Task != null && altSec != null && altSec == cd2.NewSec.Task)
				{
					cd2.SwapNewMainAndSec();
				}
			}

			// Find Task Commands
			ArrayList taskCommands = new ArrayList();
			// Removal pass. It must finish for all channels before any assignment is queued, so
			// every slot is cleared before a task is placed in it.
			foreach (ChannelDetails cd in chanSet)
			{
				if (cd.OldMain != null && cd.OldMain.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldMain, cd.NewMain))
					{
						// Removing the main task also drops the Old secondary and aux records, so
						// no separate remove commands are queued for them, and the second pass
						// reassigns every new slot on that channel.
						taskCommands.Add(new CLRemoveMainTaskCommand(cd.Channel));
						cd.OldMain = null;
						cd.OldSec = null;
						cd.OldAux = null;
					}
				}

				if (cd.OldSec != null && cd.OldSec.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldSec, cd.NewSec))
					{
						taskCommands.Add(new CLRemoveSecTaskCommand(cd.Channel));
						cd.OldSec = null;
					}
				}

				if (cd.OldAux != null && cd.OldAux.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldAux, cd.NewAux))
					{
						taskCommands.Add(new CLRemoveAuxTaskCommand(cd.Channel));
						cd.OldAux = null;
					}
				}
			}

			// Second Pass to Find remaining task commands - must be done here to support aux tasks assigned to non-aux channel.
			foreach (ChannelDetails cd in chanSet)
			{
				// After removals the matching Old record is null, so DifferentTasks returns true
				// and each new slot gets an assign command. A slot whose old and new records match
				// gets none.
				if (cd.NewMain != null && cd.NewMain.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldMain, cd.NewMain))
					{
						taskCommands.Add(new CLAssignMainTaskCommand(cd.Channel, cd.NewMain.Task, cd.NewMain.Filter));
					}
				}

				if (cd.NewSec != null && cd.NewSec.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldSec, cd.NewSec))
					{
						taskCommands.Add(new CLAssignSecTaskCommand(cd.Channel, cd.NewSec.Task, cd.NewSec.Filter));
					}
				}

				if (cd.NewAux != null && cd.NewAux.Task != null)
				{
					if (ChannelDetails.DifferentTasks(cd.OldAux, cd.NewAux))
					{
						// Aux assignments pass only the task; no filter is handed on even when one
						// was resolved.
						taskCommands.Add(new CLAssignAuxTaskCommand(cd.Channel, cd.NewAux.Task));
					}
				}
			}

			// Execute Task Commands
			if (taskCommands.Count == 0)
			{
				return 0;
			}

			// With one command its flag is left as it is; with two or more, only the first is
			// marked Begin and the last End.
			if (taskCommands.Count > 1)
			{
				((CLCommandBase)taskCommands[0]).Flag = ECommandFlag.Begin;
				((CLCommandBase)taskCommands[taskCommands.Count - 1]).Flag = ECommandFlag.End;
			}

			foreach (CLCommandBase cmd in taskCommands)
			{
				// Commands are executed in list order, so removals reach the commander before
				// assignments.
				CLController.Instance.Commander.ExecuteCommand(cmd);
			}

			return 0;
		}

        /// <summary>
        /// Finds the one measurement on a channel task.
        /// If the channel task does not have one measurement (for example a channel capable of sideways connection), 
        /// then this function finds the measurement on the channel referred to in the given task's connected channel parameter.
        /// </summary>
        /// <param name="task">The task whose primary measurement is required</param>
        /// <returns>The task (or its referenced channel's) primary measurement.</returns>
        public static CLPrimaryMeasurement GetFirstTaskMeasurement(CLChannel task)
        {
            // Required in case the task connects to another
            CLIndexReferenceParameter parm = CLTaskHandler.GetConnectedChannelParameter(task);
            // Without a connected-channel parameter no measurement is resolved and callers treat
            // the task as having none.
            if (null == parm)
            {
                return null;
            }

            // The reference is the channel this task is connected to; when it is null the task's
            // own first element is used.
            CLChannel refedChannel = parm.Reference as CLChannel;
            CLPrimaryMeasurement result = null;

            if (null == refedChannel)
            {
                // normal case: get the only measurement on the task
                result = task.ElementList[0] as CLPrimaryMeasurement;
            }
            else if (CLTaskHandler.GetMainChannelTask(refedChannel) == task)
            {
                // We must be in the case where this channel doesn't have its own tasks and
                // instead is configured to use the main task from another channel.
                result = refedChannel.ElementList[0] as CLPrimaryMeasurement;
            }
            else if (CLTaskHandler.GetSecChannelTask(refedChannel) == task)
            {
                // We must be in the case where this channel doesn't have its own tasks and
                // instead is configured to use the secondary task from another channel.
                result = parm.Reference.ElementList[2] as CLPrimaryMeasurement;
            }
            else if (CLTaskHandler.GetAuxChannelTask(refedChannel) == task)
            {
                // We must be in the case where this channel doesn't have its own tasks and
                // instead is configured to use the auxiliary task from another channel.
                // Note that a further axuiliary measurement is on the AIDS board, so we have to decide which one it is.
                if (refedChannel.ParameterList[EChannelParameterNames.AuxChannelType] != null)
                {
                    // With an AuxChannelType parameter present the aux measurement sits at index
                    // 4, otherwise at index 3; UpdateChannelTypes uses the same rule.
                    result = parm.Reference.ElementList[4] as CLPrimaryMeasurement;
                }
                else
                {
                    result = parm.Reference.ElementList[3] as CLPrimaryMeasurement;
                }
            }
            else
            {
                // A connected channel whose main, secondary and aux tasks are all different from
                // this task is treated as an error and throws, which also stops
                // GetEffectiveNewChannel and SetDeviceTaskAssignments.
                throw new Exception(String.Format("{0}: Could not find measurement for task {1}!", "GetFirstTaskMeasurement()", task.FullName));
            }

            return result;
        }

        /// <summary>
        /// Resolves the channel a task will feed from staged values. Normally this is the channel
        /// at the connected parameter's OPCIndex, but special digital inputs follow their filter's
        /// connection, and Smax limit tasks in Slave mode go to element 1 of the owning module.
        /// Returns null without a connected parameter.
        /// </summary>
        public static CLChannel GetEffectiveNewChannel(CLChannel task)
		{
			CLIndexReferenceParameter parm = CLTaskHandler.GetConnectedChannelParameter(task);
			if (parm == null)
			{
				return null;
			}            
            CLPrimaryMeasurement firstTaskMeasurement = GetFirstTaskMeasurement(task);
			if (firstTaskMeasurement != null)
			{
				// For a special digital input, the staged filter index selects a filter and that
				// filter's pool connection replaces parm. If the filter lookup fails, the task's
				// own parameter is kept.
				if (firstTaskMeasurement.MeasurementType == EPrimaryMeasurementType.SpecialDigitalInput)
				{
					CLIndexReferenceParameter filterParm = CLFilterHandler.GetMoving_FilterParameter(firstTaskMeasurement);
					if (filterParm != null)
					{
						CLPrimaryMeasurement filter = CLFilterHandler.FindFilterByIndex(task, filterParm.OPCIndex);
						if (filter != null)
						{
							parm = CLPoolHandler.GetConnectedChannelParameter(filter);
						}
					}
				}
				else if (firstTaskMeasurement.MeasurementType == EPrimaryMeasurementType.SpecialSmaxLimits)
				{
					CLLookupParameter limitParm = firstTaskMeasurement.ParameterList[EChannelParameterNames.SmaxLimitCheckChannel] as CLLookupParameter;
					if (limitParm != null && limitParm.OPCVal == "Slave")
					{
						// Limits must be on the same module (of course), and have to be on the "other" channel.  The limits don't have their own SMM parameter.
						return ((task.Owner as CLElementBase).Module.ElementList[1] as CLChannel);
					}
				}
			}

			// parm can be null here only when the filter's pool lookup returned none, which makes
			// the method return null.
			if (parm != null)
			{
				return CLTaskHandler.FindChannelByIndex(task, parm.OPCIndex);
			}

			return null;
		}        

		/// <summary>
		/// Two phases. During the scan each ready measurement whose staged filter differs from its
		/// current filter reference has the old filter removed at once. New pairs are collected and
		/// assigned only after the whole scan.
		/// </summary>
		public int SetFilterAssignments()
		{
			if (SMM == null)
			{
				return -1;
			}

			Hashtable newFilters = new Hashtable();

			// Find all needed filter assignment changes
			foreach (CLChannel ch in SMM.ElementList)
			{
				if (ch == null || !ch.ChannelFlags(EChannelFlags.ReadyForConfiguration))
				{
					continue;
				}

				foreach (CLPrimaryMeasurement pm in (ch as CLElementBase).ElementList)
				{
					if (pm == null || !pm.MeasurementFlags(EMeasurementFlags.ReadyForConfiguration))
					{
						continue;
					}

					CLIndexReferenceParameter parm = CLFilterHandler.GetMoving_FilterParameter(pm as CLElementBase);
					if (parm != null)
					{
						CLPrimaryMeasurement existing = (parm as CLReferenceParameter).Reference as CLPrimaryMeasurement;
						int newIndex = parm.OPCIndex;
						CLPrimaryMeasurement theNewOne = CLFilterHandler.FindFilterByIndex(pm as CLElementBase, newIndex);
						
						// Removal also happens when the staged index resolves to no filter, which
						// leaves the measurement without one.
						if (existing != null && existing != theNewOne)
						{
							(new CLRemoveFilterCommand(pm as CLElementBase)).Execute();
						}

						if (theNewOne != null && existing != theNewOne)
						{
							// Keyed by measurement, and Hashtable.Add throws on a duplicate key.
							// Hashtable enumeration order is not defined, so the order of the
							// later assignments is arbitrary.
							newFilters.Add(pm, theNewOne);
						}
					}
				}
			}

			// Actually appropriate the filter changes
			foreach (DictionaryEntry de in newFilters)
			{
				CLPrimaryMeasurement datMeasurement = de.Key as CLPrimaryMeasurement;
				CLPrimaryMeasurement datFilter = de.Value as CLPrimaryMeasurement;

				(new CLAssignFilterCommand(datMeasurement, datFilter)).Execute();
			}

			return 0;
		}

		/// <summary>
		/// Runs only for modules flagged IsIc4x and returns 0 otherwise, including when SMM is
		/// null. It removes all monitors from every measurement flagged HasMonitors on ready
		/// channels.
		/// </summary>
		public int ClearAllMonitorAssignments()
		{
			if (SMM == null || !SMM.ModuleFlags(EModuleFlags.IsIc4x))
			{
				return 0;
			}

			foreach (CLChannel ch in SMM.ElementList)
			{
				if (ch == null || !ch.ChannelFlags(EChannelFlags.ReadyForConfiguration))
				{
					continue;
				}

				foreach (CLPrimaryMeasurement pm in (ch as CLElementBase).ElementList)
				{
					if (pm == null || !pm.MeasurementFlags(EMeasurementFlags.HasMonitors))
					{
						continue;
					}

					(new CLRemoveAllMonitorsCommand(pm as CLElementBase)).Execute();				
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns 0 when the handler finds no monitor list.
		/// </summary>
		public int SetDualMonitorAssignments()
		{
			if (SMM == null)
			{
				return -1;
			}

			ArrayList monitorList = CLDualMonitorHandler.FindAllDualMonitors(SMM as CLElementBase);
			if (monitorList == null)
			{
				return 0;
			}

			foreach (CLPrimaryMeasurement pm in monitorList)
			{
				if (pm == null)
				{
					continue;
				}
                CLIndexReferenceParameter parmC = CLPoolHandler.GetConnectedMeasurementParameter(pm as CLElementBase);
                if (parmC != null)
                {
                    // Limit Direction
                    string limitDir = (CLDualMonitorHandler.GetMoving_High_Direction(pm as CLElementBase)).OPCVal;
                    // Limit Target
                    int targetIndex = parmC.OPCIndex;
                    // The target is found by the staged connected-measurement index. When the
                    // target tracks another measurement, an RDA block chosen from the owner's
                    // TrackingReference and the active measurement type is assigned to the monitor
                    // first. The target is then looked up again, so the limit goes to whatever the
                    // index resolves to after that assignment.
                    CLPrimaryMeasurement monitorTarget = CLDualMonitorHandler.FindDualMonitorTarget(SMM as CLElementBase, targetIndex);

					if (monitorTarget != null && monitorTarget.MeasurementFlags(EMeasurementFlags.TracksAMeasurement))
					{
						CLReferenceParameter parmR = (monitorTarget.Owner as CLElementBase).ParameterList[EChannelParameterNames.TrackingReference] as CLReferenceParameter;
						string newACTypeOPC = monitorTarget.ParameterList[EPrimaryMeasurementParameterNames.ActiveMeasurementType].OPCVal;

						(new CLAssignRDABlockCommand(CLRDABlockHandler.FindRDABlockTarget(parmR.Reference, newACTypeOPC), pm)).Execute();
						monitorTarget = CLDualMonitorHandler.FindDualMonitorTarget(SMM as CLElementBase, targetIndex);
					}

                    // The direction is read before this check, but only a found target leads to an
                    // assignment or an exception.
                    if (monitorTarget != null)
                    {
                        // Assign High Limit 
                        if (limitDir == "Above")
                        {
                            (new CLAssignMonitorHighCommand(monitorTarget as CLElementBase, pm as CLElementBase)).Execute();
                        }
                        // Assign Low Limit
                        else if (limitDir == "Below")
                        {
                            (new CLAssignMonitorLowCommand(monitorTarget as CLElementBase, pm as CLElementBase)).Execute();
                        }
                        else
                        {
                            // Any direction other than Above or Below throws, and monitors later
                            // in the list are not processed.
                            throw new Exception(String.Format("{0}: Could not determine new Limit Direction from '{1}'!",
                                "DeviceChannelTaskHelper.SetDualMonitorAssignments()", limitDir));
                        }
                    }
                }
			}

			return 0;
		}

		/// <summary>
		/// Same pattern as SetDualMonitorAssignments without the RDA step; after each assignment
		/// the matching Tm1Enabled or Tm2Enabled flag on the target is set to true.
		/// </summary>
		public int SetSingleMonitorAssignments()
		{
			if (SMM == null)
			{
				return -1;
			}

			ArrayList monitorList = CLSingleMonitorHandler.FindAllSingleMonitors(SMM as CLElementBase);
			if (monitorList == null)
			{
				return 0;
			}

			foreach (CLPrimaryMeasurement pm in monitorList)
			{
				if (pm == null)
				{
					continue;
				}

                CLIndexReferenceParameter parmC = CLPoolHandler.GetConnectedMeasurementParameter(pm as CLElementBase);
				if (parmC != null)
				{
					// Limit Target
					CLPrimaryMeasurement monitorTarget = CLSingleMonitorHandler.FindSingleMonitorTarget(SMM as CLElementBase, parmC.OPCIndex);
                    
					// Limit Direction
                    string limitDir = (CLSingleMonitorHandler.GetMoving_TM1_Direction(pm as CLElementBase)).OPCVal;
                    if (monitorTarget != null)
					{
						// Assign High Limit
						if (limitDir == "Above")
						{
							(new CLAssignTM1MonitorCommand(monitorTarget as CLElementBase, pm as CLElementBase)).Execute();
                            // Above maps to TM1 and Below to TM2; the enable flag is set only
                            // after the assign command has run.
                            monitorTarget.ParameterList[EMeasurementParameterNames.Tm1Enabled].B = true;
						}
						// Assign Low Limit
						else if (limitDir == "Below")
						{
							(new CLAssignTM2MonitorCommand(monitorTarget as CLElementBase, pm as CLElementBase)).Execute();
                            monitorTarget.ParameterList[EMeasurementParameterNames.Tm2Enabled].B = true;
                        }
						else
						{
							throw new Exception(String.Format("{0}: Could not determine new Limit Direction from '{1}'!",
								"DeviceChannelTaskHelper.SetSingleMonitorAssignments()", limitDir));
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// For each DC output channel, the staged InputSource index is resolved with the
		/// dual-monitor target lookup. Only tracking targets get an RDA block assigned; nothing
		/// else changes.
		/// </summary>
		public int SetDCOutputAssignments()
		{
			if (SMM == null)
			{
				return -1;
			}

			foreach (CLChannel ch in SMM.ElementList)
			{
				if (ch == null || ch.ChannelType != EChannelType.DCOutput)
				{
					continue;
				}

				CLIndexReferenceParameter parmDC = ch.ParameterList[EChannelParameterNames.InputSource] as CLIndexReferenceParameter;
				if (parmDC != null)
				{
					int targetIndex = parmDC.OPCIndex;
					CLPrimaryMeasurement monitorTarget = CLDualMonitorHandler.FindDualMonitorTarget(SMM as CLElementBase, targetIndex);
					if (monitorTarget != null)
					{
						if (monitorTarget.MeasurementFlags(EMeasurementFlags.TracksAMeasurement))
						{
							CLReferenceParameter parmR = (monitorTarget.Owner as CLElementBase).ParameterList[EChannelParameterNames.TrackingReference] as CLReferenceParameter;
							string newACTypeOPC = monitorTarget.ParameterList[EPrimaryMeasurementParameterNames.ActiveMeasurementType].OPCVal;
							(new CLAssignRDABlockCommand(CLRDABlockHandler.FindRDABlockTarget(parmR.Reference, newACTypeOPC), monitorTarget)).Execute();
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns 0 even when SMM is null. Parameters whose owner has no TriggerSource index
		/// reference are skipped.
		/// </summary>
		public int TransferTriggerToMeasurements(ArrayList Parameters)
		{
			if (SMM == null)
			{
				return 0;
			}

			foreach (CLParameterBase parm in Parameters)
			{
				// Only TriggerBlock parameters with a non-empty value are handled; the block id is
				// read as an integer.
				if (parm == null || parm.Name != "TriggerBlock" || parm.Val.Length == 0)
				{
					continue;
				}

				int trigBlockID = parm.I;
				CLIndexReferenceParameter measParm = (parm.Owner as CLElementBase).ParameterList["TriggerSource"] as CLIndexReferenceParameter;
				if (measParm != null)
				{
					// Block 0 clears the source. Any other id points it at the first ready channel
					// whose own TriggerBlock has the same integer value, and leaves it unchanged
					// when none matches.
					if (trigBlockID == 0)
					{
						measParm.Reference = null;
					}
					else
					{
						foreach (CLChannel tsk in SMM.ElementList)
						{
							if (tsk == null || !tsk.ChannelFlags(EChannelFlags.ReadyForConfiguration))
							{
								continue;
							}

							CLParameterBase tskParm = (tsk as CLElementBase).ParameterList["TriggerBlock"] as CLParameterBase;
							if (tskParm != null && tskParm.I == trigBlockID)
							{
								measParm.Reference = tskParm.Owner as CLElementBase;
								break;
							}
						}
					}
				}
			}

			return 0;
		}

		#endregion

        /// <summary>
        /// For each ready channel, staged values are transferred into the model, the
        /// Update*ChannelType methods run, and the staged values captured earlier are written back.
        /// Returns -1 without an SMM.
        /// </summary>
        public int UpdateChannelTypes() 
        {
            if (SMM == null)
            {
                return -1;
            }

		    // Update Device Setting based on measurement types and other
		    foreach (CLChannel dev in SMM.ElementList)
		    {
			    if (dev == null || !dev.ChannelFlags(EChannelFlags.ReadyForConfiguration))
			    {
				    continue;
			    }

			    CLParameterBase caseParm = null;
			    CLParameterBase mainParm = null;
			    CLParameterBase secParm = null;
			    CLParameterBase auxTypeParm = null;

			    string caseVal = null;
				string mainVal = null;
				string secVal = null;
				string auxVal = null;

				caseParm = dev.ParameterList[EChannelParameterNames.ChannelType];
				if (caseParm != null)
				{
					// The channel type's staged value is captured before its transfer; the other
					// three are captured after theirs, through GetOPCValue.
					caseVal = caseParm.OPCVal;
					caseParm.TransferOPCValue(true);
				}

				mainParm = dev.ParameterList[EChannelParameterNames.AChannelMainType];
				if (mainParm != null)
				{
					mainParm.TransferOPCValue(true);
					mainVal = mainParm.GetOPCValue();
				}

				CLPrimaryMeasurement pm = dev.ElementList[0] as CLPrimaryMeasurement;
				if (pm != null)
				{
				    secParm = pm.ParameterList[EMeasurementParameterNames.MeasurementType];
				    if (secParm != null)
				    {
					    secParm.TransferOPCValue(true);
					    secVal = secParm.GetOPCValue();
				    }
				    // Main channel has to be done first
				    dev.UpdateMainChannelType();
				}

				pm = dev.ElementList[2] as CLPrimaryMeasurement;
				if (pm != null) 
				{
				    auxTypeParm = pm.ParameterList[EMeasurementParameterNames.MeasurementType];
				    if (auxTypeParm != null)
				    {
					    auxTypeParm.TransferOPCValue(true);
					    auxVal = auxTypeParm.GetOPCValue();
				    }
				    // The type parameter of the measurement at index 2 is stored in auxTypeParm,
				    // and the secondary channel type is updated from it.
				    dev.UpdateSecChannelType();
				}

			    // The same index rule as GetFirstTaskMeasurement selects the aux measurement: 4
			    // when AuxChannelType exists, otherwise 3.
			    if ((dev as CLElementBase).ParameterList[EChannelParameterNames.AuxChannelType] != null)
			    {
				    pm = dev.ElementList[4] as CLPrimaryMeasurement;
			    }
			    else
			    {
				    pm = dev.ElementList[3] as CLPrimaryMeasurement;
			    }

			    if (pm != null)
				{
					dev.UpdateAuxChannelType();
				}

				// The captured values are written back with SetOPCValue only after all three
				// updates have run. A parameter whose captured value is null is left untouched.
				if (caseParm != null && caseVal != null) 
				{
					caseParm.SetOPCValue(null, caseVal);
				}
				if (mainParm != null && mainVal != null)
				{
					mainParm.SetOPCValue(null, mainVal);
				}
				if (secParm != null && secVal != null)
				{
					secParm.SetOPCValue(null, secVal);
				}
				if (auxTypeParm != null && auxVal != null) 
				{
					auxTypeParm.SetOPCValue(null, auxVal);
				}
		    }

	        return 0;
        }
	}
}
