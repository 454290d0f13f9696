/*
 * Links a task channel into a channel's auxiliary slot. It checks that the channel has an aux task
 * parameter that is empty and that the task has a connected-channel parameter, then resolves a
 * type. It points the two parameters at each other and moves measurements at an offset chosen by
 * whether the channel has an Analog1 task ID. Finally it sets the task's template file aside.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLAssignAuxTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLAssignAuxTaskCommand(
			CLChannel					channel,
			CLChannel					newTask)
			: base(channel, newTask) {
		}

		public CLAssignAuxTaskCommand(
			CLChannel					channel,
			CLChannel					newTask,
			XLLookupItem				newType)
			: base(channel, newTask, newType) {
		}
		
		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 when the channel or task is missing or no type can be resolved, and 0 on
		/// success. It throws for a channel without an aux slot, an aux slot already in use, or a
		/// task without a connected-channel parameter.
		/// </summary>
		public override int Execute() {
			if(Channel == null || NewTask == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);
			
			if(auxPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept an Aux Task!", "AssignAuxTask()", Channel.FullName));
			}
			
			if(auxPar != null && auxPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} already has Aux Task {2}. Can't assign new Aux Task {3}!", "AssignAuxTask()", Channel.FullName, auxPar.Reference.FullName, NewTask.FullName));
			}
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "AssignAuxTask()", NewTask.FullName));
			}

			// A type passed to the constructor takes precedence; otherwise the task's default type
			// is looked up, and if that is null too the method returns before any parameter is
			// touched.
			if(NewType == null) {
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			auxPar.LookupItem = NewType;
			
			connPar.Reference = Channel;
			if(auxPar != null) {
				auxPar.Reference = NewTask;
			}
			
			// The index passed to MoveMeasurements depends on the Analog1_TaskID parameter: 3 when
			// the channel has it, 2 when it does not.
			if(Channel.ParameterList[EChannelParameterNames.Analog1_TaskID] != null) {
				MoveMeasurements(3);
			}
			else {
				MoveMeasurements(2);
			}
			
            // The template file is kept in OrgTemplateFile and then cleared; the remove command
            // restores it from there.
            NewTask.OrgTemplateFile = NewTask.TemplateFile;
            NewTask.TemplateFile = string.Empty;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
