/*
 * Refreshes the lookup item of a channel's main task parameter while leaving the linked task as it
 * is. Without an explicit type, the default type of the task currently in the main slot is used.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
	public class CLUpdateMainTaskCommand:CLTaskHandler {
		
		#region Constructors ***************************************************

		public CLUpdateMainTaskCommand(
			CLChannel					channel)
			: base(channel, null) {
		}

		public CLUpdateMainTaskCommand(
			CLChannel					channel,
			XLLookupItem				newType)
			: base(channel, null, newType) {
		}

		#endregion Constructors ************************************************

		#region Public Methods *************************************************
		
		/// <summary>
		/// Returns -1 for a missing channel or an unresolved type, throws when the channel has no
		/// main slot, and returns 0 otherwise.
		/// </summary>
		public override int Execute() {
			if(Channel == null) {
				return -1;
			}
			
			CLChannelTaskReferenceParameter mainPar = GetMainChannelTaskParameter(Channel);
			
			if(mainPar == null) {
				throw new Exception(string.Format("{0}: Channel {1} doesn't accept a Main Task!", "UpdateMainTask()", Channel.FullName));
			}
			
			if(NewType == null) {
				// NewTask serves only as the source of the default type here; the task and channel
				// links are not changed.
				NewTask = GetMainChannelTask(Channel);
				NewType = FindDefaultChannelType(NewTask);
			}
			
			if(NewType == null) {
				return -1;
			}
			
			mainPar.LookupItem = NewType;

			return 0;
		}
		
		#endregion Public Methods **********************************************
	}
}
