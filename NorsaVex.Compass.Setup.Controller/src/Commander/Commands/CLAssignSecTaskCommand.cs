/*
 * Assigns a task channel to a channel's secondary slot after checking that the slot exists and is
 * empty and that the task has a connected-channel parameter. Once channel and task reference each
 * other, measurements are moved with index 2. A filter is then loaded into element 2 from an
 * explicit filter or the resolved type, and the task's template file is stashed.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLAssignSecTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLAssignSecTaskCommand(
			CLChannel					channel,
			CLChannel					newTask)
			: base(channel, newTask) {
		}

		public CLAssignSecTaskCommand(
			CLChannel					channel,
			CLChannel					newTask,
			XLLookupItem				newType)
			: base(channel, newTask, newType) {
		}
		
		public CLAssignSecTaskCommand(
			CLChannel					channel,
			CLChannel					newTask,
			CLPrimaryMeasurement		newFilter)
			: base(channel, newTask, newFilter) {
		}
		
		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 for a missing channel or task or when no type resolves. Unlike the main
		/// command, assigning the task that already occupies the sec slot throws instead of
		/// returning 0.
		/// </summary>
		public override int Execute() {
			if(Channel == null || NewTask == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);
			
			if(secPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept a Sec Task!", "AssignSecTask()", Channel.FullName));
			}
			
			if(secPar != null && secPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} already has Sec Task {2}. Can't assign new Sec Task {3}!", "AssignSecTask()", Channel.FullName, secPar.Reference.FullName, NewTask.FullName));
			}
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "AssignSecTask()", NewTask.FullName));
			}

			if(NewType == null) {
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			secPar.LookupItem = NewType;
			
			connPar.Reference = Channel;
			if(secPar != null) {
				secPar.Reference = NewTask;
			}
			
			MoveMeasurements(2);
			
			// Element 2 is read after MoveMeasurements(2); if it is not a CLPrimaryMeasurement,
			// filter loading is skipped. An explicit filter takes precedence over the type's
			// filter.
			CLPrimaryMeasurement secMeas = Channel.ElementList[2] as CLPrimaryMeasurement;
			
			if(secMeas != null) {
				if(NewFilter != null) {
					LoadFilterMeasurement(secMeas, NewFilter);
				}
				else {
					LoadFilterMeasurement(secMeas, NewType);
				}
			}
			
            NewTask.OrgTemplateFile = NewTask.TemplateFile;
            NewTask.TemplateFile = string.Empty;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
