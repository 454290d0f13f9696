/*
 * Refreshes the lookup item of a channel's auxiliary task parameter without changing which task is
 * linked. With no type given, the type defaults from the task currently in the aux slot.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLUpdateAuxTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLUpdateAuxTaskCommand(
			CLChannel					channel)
			: base(channel, null) {
		}

		public CLUpdateAuxTaskCommand(
			CLChannel					channel,
			XLLookupItem				newType)
			: base(channel, null, newType) {
		}

		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 for a missing channel or an unresolved type, throws when the channel has no
		/// aux slot, and returns 0 otherwise.
		/// </summary>
		public override int Execute() {
			if(Channel == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter auxPar = GetAuxChannelTaskParameter(Channel);
			
			if(auxPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept an Aux Task!", "UpdateAuxTask()", Channel.FullName));
			}
			
			if(NewType == null) {
				// NewTask is set here only to derive the default type; no reference parameter is
				// written.
				NewTask = GetAuxChannelTask(Channel);
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			auxPar.LookupItem = NewType;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
