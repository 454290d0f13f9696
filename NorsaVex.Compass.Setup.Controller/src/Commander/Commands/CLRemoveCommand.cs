/*
 * Three commands remove a task from a channel. Each one reads the matching task reference
 * parameter through CLTaskHandler. It throws when the channel lacks that parameter or the
 * parameter references no channel, then points NewTask at the referenced channel and calls the
 * base class's removal helper. Removing the main task first clears any aux and sec tasks.
 */
namespace NorsaVex.Compass.Setup.Controller.Commander.Commands {
    using System;
    using NorsaVex.Compass.Setup.DataModel;

    public class CLRemoveMainTaskCommand : CLRemoveTaskCommand {

        /// <summary>
        /// No new task is passed to the base constructor; Execute assigns NewTask before each
        /// removal.
        /// </summary>
        public CLRemoveMainTaskCommand(CLChannel channel) : base(channel, null) {
         
        }

        /// <summary>
        /// Returns -1 for a null channel. A missing parameter or an empty main reference throws
        /// before anything is removed.
        /// </summary>
        public override int Execute() {
            if (Channel==null)
                return -1;

            CLChannelTaskReferenceParameter mainTaskParameter = CLTaskHandler.GetMainChannelTaskParameter(Channel);

            if (mainTaskParameter==null)
                throw new Exception(string.Format("{0}: Channel {1} can't handle Main Tasks!", "RemoveMainTask()", Channel.FullName));
            if ((mainTaskParameter.Reference as CLChannel)==null)
                throw new Exception(string.Format("{0}: Channel {1} has no Main Task loaded!", "RemoveMainTask()", Channel.FullName));            
            
            CLChannelTaskReferenceParameter auxTaskParameter = CLTaskHandler.GetAuxChannelTaskParameter(Channel);
            
            // Aux is removed first, then sec, then main. NewTask is repointed just before each
            // helper call. The results of the aux and sec removals are discarded, and only the
            // main removal's result is returned.
            if (auxTaskParameter!=null && auxTaskParameter.Reference!=null) {
                NewTask = auxTaskParameter.Reference as CLChannel;
                RemoveAuxTask();
            }

            CLChannelTaskReferenceParameter secTaskParameter = CLTaskHandler.GetSecChannelTaskParameter(Channel);

            if (secTaskParameter!=null && secTaskParameter.Reference!=null) {
                NewTask = secTaskParameter.Reference as CLChannel;
                RemoveSecTask();
            }

            NewTask = mainTaskParameter.Reference as CLChannel;
            return RemoveMainTask();
        }
    }

    public class CLRemoveSecTaskCommand : CLRemoveTaskCommand {

        public CLRemoveSecTaskCommand(CLChannel channel) : base(channel, null) {
         
        }

        /// <summary>
        /// Returns -1 for a null channel, and throws when the sec parameter is absent or has no
        /// channel loaded.
        /// </summary>
        public override int Execute() {
            if (Channel==null)
                return -1;

            CLChannelTaskReferenceParameter parameter = CLTaskHandler.GetSecChannelTaskParameter(Channel);

            if (parameter==null)
                throw new Exception(string.Format("{0}: Channel {1} can't handle Sec Tasks!", "RemoveSecTask()", Channel.FullName));
            if ((parameter.Reference as CLChannel)==null)
                throw new Exception(string.Format("{0}: Channel {1} has no Sec Task loaded!", "RemoveSecTask()", Channel.FullName));

            NewTask = parameter.Reference as CLChannel;
            return RemoveSecTask();
        }
    }

    public class CLRemoveAuxTaskCommand : CLRemoveTaskCommand {

        public CLRemoveAuxTaskCommand(CLChannel channel) : base(channel, null) {
         
        }

        /// <summary>
        /// Returns -1 for a null channel, and throws when the aux parameter is absent or has no
        /// channel loaded.
        /// </summary>
        public override int Execute() {
            if (Channel==null)
                return -1;

            CLChannelTaskReferenceParameter parameter = CLTaskHandler.GetAuxChannelTaskParameter(Channel);

            if (parameter==null)
                throw new Exception(string.Format("{0}: Channel {1} can't handle Aux Tasks!", "RemoveAuxTask()", Channel.FullName));
            if ((parameter.Reference as CLChannel)==null)
                throw new Exception(string.Format("{0}: Channel {1} has no Aux Task loaded!", "RemoveAuxTask()", Channel.FullName));

            NewTask = parameter.Reference as CLChannel;
            return RemoveAuxTask();
        }
    }
} // namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
