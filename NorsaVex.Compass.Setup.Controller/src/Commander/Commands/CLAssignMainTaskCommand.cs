/*
 * Assigns a task channel as a channel's main task and then reconfigures the channel's secondary
 * and auxiliary slots to suit the task's type. Assignment is refused unless the main slot is free
 * and the sec and aux slots are empty, so a main task has to be in place before either of the
 * others. After the two-way link is set, measurements are moved and the channel is told it
 * changed. The filter of element 0 is then loaded from an explicit filter or from the type, and
 * the sec and aux parameters are enabled or disabled by the type's flags.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLAssignMainTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLAssignMainTaskCommand(
			CLChannel					channel,
			CLChannel					newTask)
			: base(channel, newTask) {
		}

		public CLAssignMainTaskCommand(
			CLChannel					channel,
			CLChannel					newTask,
			XLLookupItem				newType)
			: base(channel, newTask, newType) {
		}
		
		public CLAssignMainTaskCommand(
			CLChannel					channel,
			CLChannel					newTask,
			CLPrimaryMeasurement		newFilter)
			: base(channel, newTask, newFilter) {
		}
		
		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Assigning the task that is already in the main slot returns 0 and changes nothing.
		/// Otherwise the results follow the other assign commands: -1 for a missing channel or task
		/// or an unresolved type, and exceptions for a missing or occupied slot or an invalid task.
		/// </summary>
		public override int Execute() {
			if(Channel == null || NewTask == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter mainPar = GetMainChannelTaskParameter(Channel);
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);
			
			if(mainPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept a Main Task!", "AssignMainTask()", Channel.FullName));
			}
			
			if(mainPar.Reference == NewTask) {
				return 0;
			}
			
			if(mainPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} already has Main Task {2}. Can't assign new Main Task {3}!", "AssignMainTask()", Channel.FullName, mainPar.Reference.FullName, NewTask.FullName));
			}
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "AssignMainTask()", NewTask.FullName));
			}
			
			// Sec and aux must be empty here because their lookup lists and enabled state are
			// recomputed below from the new main type.
			if(secPar != null && secPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} has Sec Task {2}. Can't assign new Main Task {3}!", "AssignMainTask()", Channel.FullName, secPar.Reference.FullName, NewTask.FullName));
			}
			
			if(auxPar != null && auxPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} has Aux Task {2}. Can't assign new Main Task {3}!", "AssignMainTask()", Channel.FullName, auxPar.Reference.FullName, NewTask.FullName));
			}

			if(NewType == null) {
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			mainPar.LookupItem = NewType;
			
			connPar.Reference = Channel;
			mainPar.Reference = NewTask;
			
			MoveMeasurements(0);
			
			// Raised once the references and measurements are in place and before the filter is
			// loaded into element 0.
			Channel.TriggerOnChanged();

			
			// Element 0 holds the main measurement; if it is not a CLPrimaryMeasurement no filter
			// is loaded. A filter given to the constructor wins over the filter derived from the
			// type.
			CLPrimaryMeasurement mainMeas = Channel.ElementList[0] as CLPrimaryMeasurement;
			
			if(mainMeas != null) {
				if(NewFilter != null) {
					LoadFilterMeasurement(mainMeas, NewFilter);
				}
				else {
					LoadFilterMeasurement(mainMeas, NewType);
				}
			}
			
			// When the type has the SecondaryAllowed flag, the sec parameter gets the lookup list
			// for that type and becomes editable in both layouts. Otherwise it gets the empty list
			// and is disabled everywhere.
			if(secPar != null) {
				if(CLChannel.ChannelFlags(NewType, EChannelFlags.SecondaryAllowed)) {
					secPar.LookupName = FindSecTaskLookupList(NewType);
					secPar.IsEnabled = true;
					secPar.SMMLayout.ValueEnabled = true;
					secPar.PropertyLayout.ValueEnabled = true;
				}
				else {
					secPar.LookupName = FindEmptySecTaskLookupList();
					secPar.IsEnabled = false;
					secPar.SMMLayout.ValueEnabled = false;
					secPar.PropertyLayout.ValueEnabled = false;
				}
			}
			
			// The same rule applies to the aux parameter, driven by the AuxAllowed flag.
			if(auxPar != null) {
				if(CLChannel.ChannelFlags(NewType, EChannelFlags.AuxAllowed)) {
					auxPar.LookupName = FindAuxTaskLookupList(NewType);
					auxPar.IsEnabled = true;
					auxPar.SMMLayout.ValueEnabled = true;
					auxPar.PropertyLayout.ValueEnabled = true;
				}
				else {
					auxPar.LookupName = FindEmptyAuxTaskLookupList();
					auxPar.IsEnabled = false;
					auxPar.SMMLayout.ValueEnabled = false;
					auxPar.PropertyLayout.ValueEnabled = false;
				}
			}

            // The template file is stashed in OrgTemplateFile so that removing the task can put it
            // back.
            NewTask.OrgTemplateFile = NewTask.TemplateFile;
            NewTask.TemplateFile = string.Empty;
			
			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
