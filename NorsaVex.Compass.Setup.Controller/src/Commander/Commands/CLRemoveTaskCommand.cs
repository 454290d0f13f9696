/*
 * Undoes an assignment made by the assign commands. Execute finds the host channel through the
 * task's connected-channel parameter, replacing any channel given to the constructor. It then
 * checks which of the main, sec or aux slots points at the task and runs the matching removal.
 * Each removal verifies that the task's link still names this channel, clears both directions of
 * the link, and removes measurements. It then resets the slot's lookup item to DefaultItem and
 * restores the template file saved at assignment. Main removal is refused while sec or aux is
 * occupied.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLRemoveTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLRemoveTaskCommand(
			CLChannel					newTask)
			: base(null, newTask) {
		}
		
		public CLRemoveTaskCommand(
			CLChannel					channel,
			CLChannel					newTask)
			: base(channel, newTask) {
		}

		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 when the task is null, is linked to no channel, or sits in none of the three
		/// slots. Slots are tested in the order main, sec, aux, and only the first match is
		/// removed.
		/// </summary>
		public override int Execute() {
			if(NewTask == null) {
				return -1;
			}

			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "RemoveTask()", NewTask.FullName));
			}
			
			Channel = connPar.Reference as CLChannel;
			
			if(Channel == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter mainPar = GetMainChannelTaskParameter(Channel);
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);

			if(mainPar != null && mainPar.Reference == NewTask) {
				return RemoveMainTask();
			}
			
			if(secPar != null && secPar.Reference == NewTask) {
				return RemoveSecTask();
			}
			
			if(auxPar != null && auxPar.Reference == NewTask) {
				return RemoveAuxTask();
			}
			
			return -1;
		}

		/// <summary>
		/// Sec and aux must already be empty, the reverse of the assign order, since removing main
		/// also locks those two slots again.
		/// </summary>
		protected int RemoveMainTask() {
			if(Channel == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter mainPar = GetMainChannelTaskParameter(Channel);
			
			NewTask = mainPar.Reference as CLChannel;
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "RemoveMainTask()", NewTask.FullName));
			}
			
			// A mismatch means the task's own link names a different channel. This is reported as
			// an error and nothing is cleared.
			if(connPar.Reference != Channel) {
				throw new Exception(string.Format("{0}: Task {1} is loaded in {2}. Can't remove from {3}!", "RemoveMainTask()", NewTask.FullName, connPar.Reference.FullName, Channel.FullName));
			}
			
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);
			
			if(secPar != null && secPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} has Sec Task {2}. Can't remove Main Task!", "RemoveMainTask()", Channel.FullName, secPar.Reference.FullName));
			}
			
			if(auxPar != null && auxPar.Reference != null) {
				throw new Exception(string.Format("{0}: Channel {1} has Aux Task {2}. Can't remove Main Task!", "RemoveMainTask()", Channel.FullName, auxPar.Reference.FullName));
			}
			
			// A moving filter on the main measurement is removed with its own command while
			// element 0 is still present, before the references are cleared and the measurements
			// removed.
			CLPrimaryMeasurement mainMeas = Channel.ElementList[0] as CLPrimaryMeasurement;
			
			if(mainMeas != null && CLFilterHandler.GetMoving_FilterParameter(mainMeas) != null) {
				new CLRemoveFilterCommand(mainMeas).Execute();
			}

			connPar.Reference = null;
			mainPar.Reference = null;
			
			// The Analog1 scaling reference is cleared together with the main task, if the channel
			// has that parameter.
			CLReferenceParameter scalingPar = Channel.ParameterList[EChannelParameterNames.Analog1_Scaling] as CLReferenceParameter;
			
			if(scalingPar != null) {
				scalingPar.Reference = null;
			}
			
			RemoveMeasurements();
			
			Channel.TriggerOnChanged();
			
			// The main slot returns to its DefaultItem and stays editable. Sec and aux get the
			// empty lookup lists and stay disabled until a new main task enables them.
			mainPar.LookupItem = mainPar.LookupList.GetItem(null, "DefaultItem");
			
			mainPar.IsEnabled = true;
			mainPar.SMMLayout.ValueEnabled = true;
			mainPar.PropertyLayout.ValueEnabled = true;
			
			if(secPar != null) {
				secPar.LookupName = FindEmptySecTaskLookupList();

				secPar.IsEnabled = false;
				secPar.SMMLayout.ValueEnabled = false;
				secPar.PropertyLayout.ValueEnabled = false;
			}
			
			if(auxPar != null) {
				auxPar.LookupName = FindEmptyAuxTaskLookupList();

				auxPar.IsEnabled = false;
				auxPar.SMMLayout.ValueEnabled = false;
				auxPar.PropertyLayout.ValueEnabled = false;
			}
            // Puts back the template file that the assign command moved into OrgTemplateFile and
            // clears the stash.
            NewTask.TemplateFile = NewTask.OrgTemplateFile;
            NewTask.OrgTemplateFile = string.Empty;

			return 0;
		}
		
		/// <summary>
		/// Uses the same link check and moving-filter removal as the main case, applied to element
		/// 2. The main and aux parameters are left unchanged.
		/// </summary>
		protected int RemoveSecTask() {
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "RemoveSecTask()", NewTask.FullName));
			}
			
			if(connPar.Reference != Channel) {
				throw new Exception(string.Format("{0}: Task {1} is loaded in {2}. Can't remove from {3}!", "RemoveSecTask()", NewTask.FullName, connPar.Reference.FullName, Channel.FullName));
			}
			
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);

			CLPrimaryMeasurement secMeas = Channel.ElementList[2] as CLPrimaryMeasurement;
			
			if(secMeas != null && CLFilterHandler.GetMoving_FilterParameter(secMeas) != null) {
				new CLRemoveFilterCommand(secMeas).Execute();
			}

			connPar.Reference = null;
			secPar.Reference = null;
			
			RemoveMeasurements();
			
			secPar.LookupItem = secPar.LookupList.GetItem(null, "DefaultItem");

            NewTask.TemplateFile = NewTask.OrgTemplateFile;
            NewTask.OrgTemplateFile = string.Empty;

			return 0;
		}

		
		/// <summary>
		/// There is no filter step for aux, in line with the aux assign, which loads no filter.
		/// Otherwise this matches the sec removal.
		/// </summary>
		protected int RemoveAuxTask() {
			
			CLReferenceParameter connPar = GetConnectedChannelParameter(NewTask);
			
			if(connPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} is not a valid Channel Task!", "RemoveAuxTask()", NewTask.FullName));
			}
			
			if(connPar.Reference != Channel) {
				throw new Exception(string.Format("{0}: Task {1} is loaded in {2}. Can't remove from {3}!", "RemoveAuxTask()", NewTask.FullName, connPar.Reference.FullName, Channel.FullName));
			}
			
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);
			
			connPar.Reference = null;
			auxPar.Reference = null;

			RemoveMeasurements();
			
			auxPar.LookupItem = auxPar.LookupList.GetItem(null, "DefaultItem");

            NewTask.TemplateFile = NewTask.OrgTemplateFile;
            NewTask.OrgTemplateFile = string.Empty;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
