/*
 * Refreshes the lookup item of a channel's secondary task parameter and leaves the linked task
 * alone. When no type is supplied, the default type of the task now in the sec slot is used.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLUpdateSecTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLUpdateSecTaskCommand(
			CLChannel					channel)
			: base(channel, null) {
		}

		public CLUpdateSecTaskCommand(
			CLChannel					channel,
			XLLookupItem				newType)
			: base(channel, null, newType) {
		}

		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 for a missing channel or an unresolved type, throws when the channel has no
		/// sec slot, and returns 0 otherwise.
		/// </summary>
		public override int Execute() {
			if(Channel == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter secPar = GetSecChannelTaskParameter(Channel);
			
			if(secPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept a Sec Task!", "UpdateSecTask()", Channel.FullName));
			}
			
			if(NewType == null) {
				// NewTask is filled only so that FindDefaultChannelType has a task to read; no
				// reference is reassigned.
				NewTask = GetSecChannelTask(Channel);
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			secPar.LookupItem = NewType;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
