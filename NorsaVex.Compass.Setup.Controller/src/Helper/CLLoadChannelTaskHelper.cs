/*
 * Replaces the main, secondary or auxiliary task linked to a channel by queuing remove and assign
 * commands and running them in order through the controller's commander. When the outgoing or
 * incoming task type has DBA capabilities, the channel's partner is taken to be the element right
 * after it in its owner's element list, and the change is mirrored onto that partner. The
 * partner's new type is found by matching database values. Removals are always run before
 * assignments, and when more than one command is run, the first is flagged Begin and the last End.
 */
using System;
using System.Collections;

using NorsaVex.Compass.Setup.Controller.Commander;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
    /// <summary>
    /// Holds no fields, so the three methods share no state between calls.
    /// </summary>
    public class CLLoadChannelTaskHelper
    {
        /// <summary>
        /// Makes newTask with newType the main task of channel, or only clears the current one when
        /// newTask is null. The current main task is read from the auxiliary-channel-task
        /// parameter. Secondary and aux-of-main links on channel and its DBA partner are dropped
        /// before the main task itself. A null channel does nothing.
        /// </summary>
        public void LoadMainChannelTask(CLChannel channel, CLChannel newTask, XLLookupItem newType)
        {
            if (channel == null)
                return;

            #region Loads flags

            bool flagNewTask = (newTask != null);

            // A missing parameter, or one of another type, gives null here, which leaves flagAux
            // false and auxType null.
            CLChannelTaskReferenceParameter parameterAux =
                channel.ParameterList[EChannelParameterNames.eAuxiliaryChannelTask] as CLChannelTaskReferenceParameter;

            CLChannel auxTask = (parameterAux != null) ? parameterAux.Reference as CLChannel : null;

            bool flagAux = auxTask != null;

            XLLookupItem auxType = (auxTask != null) ? parameterAux.LookupItem : null;

            CLChannelTaskReferenceParameter parameterSec =
                channel.ParameterList[EChannelParameterNames.eSecondaryChannelTask] as CLChannelTaskReferenceParameter;

            bool flagSec = (parameterSec != null) ?
                parameterSec.Reference as CLChannel != null :
                false;

            CLChannelTaskReferenceParameter parameterAuxOfMain =
                channel.ParameterList[EChannelParameterNames.eAuxiliaryChannelOfMainTask] as CLChannelTaskReferenceParameter;

            bool flagAuxOfMain = (parameterAuxOfMain != null) ?
                parameterAuxOfMain.Reference as CLChannel != null :
                false;

            CLChannel oldAuxOfMain = null;
            CLChannel newAuxOfMain = null;
            CLChannel oldTask = null;

            // Partner handling is needed when either the outgoing or the incoming type carries the
            // DBA flag, so either one pulls in the channel's partner.
            bool flagOldUnitHasDBA = CLChannel.ChannelFlags(auxType, EChannelFlags.eDBACapabilities);
            bool flagNewUnitHasDBA = CLChannel.ChannelFlags(newType, EChannelFlags.eDBACapabilities);
            if (flagOldUnitHasDBA || flagNewUnitHasDBA)
            {
                // The partner is the next element in the owner's list: a channel at Index 4 pairs
                // with the element at Index 5. If that element is not a CLChannel, the cast yields
                // null.
                oldAuxOfMain = (channel.Owner as CLElementBase).ElementList[channel.Index + 1] as CLChannel;
            }
            if (flagNewUnitHasDBA)
            {
                // Relies on newTask being non-null whenever newType carries the DBA flag.
                newAuxOfMain = (newTask.Owner as CLElementBase).ElementList[newTask.Index + 1] as CLChannel;
            }

            bool flagNewAuxOfMain = (newAuxOfMain != null);

            CLChannelTaskReferenceParameter oldAuxTaskParameter = null;
            // When the old type has DBA, the partner's old task is the outgoing task's own next
            // element. When only the new type has it, the old task is read from the partner's
            // auxiliary-task parameter instead.
            if (flagOldUnitHasDBA)
            {
                oldTask = (auxTask.Owner as CLElementBase).ElementList[auxTask.Index + 1] as CLChannel;
            }
            else if (flagNewUnitHasDBA)
            {
                oldAuxTaskParameter =
                oldAuxOfMain.ParameterList[EChannelParameterNames.eAuxiliaryChannelTask] as CLChannelTaskReferenceParameter;
                if (oldAuxTaskParameter != null)
                    oldTask = oldAuxTaskParameter.Reference as CLChannel;
            }

            bool flagOldTask = (oldTask != null);

            // The partner's secondary and aux-of-main links are checked so they can be removed
            // together with channel's own.
            CLChannelTaskReferenceParameter oldParameterSec =
                (oldAuxOfMain != null) ?
                oldAuxOfMain.ParameterList[EChannelParameterNames.eSecondaryChannelTask] as CLChannelTaskReferenceParameter :
                null;

            bool flagOldSec = (oldParameterSec != null) ?
                oldParameterSec.Reference as CLChannel != null :
                false;

            CLChannelTaskReferenceParameter oldParameterAuxOfMain =
                (oldAuxOfMain != null) ?
                oldAuxOfMain.ParameterList[EChannelParameterNames.eAuxiliaryChannelOfMainTask] as CLChannelTaskReferenceParameter :
                null;
            bool flagOldAuxOfMain = (oldParameterAuxOfMain != null) ?
                oldParameterAuxOfMain.Reference as CLChannel != null :
                false;
            XLLookupItem oldTypeDBA = null;
            // Searches the partner-to-be's type list for the item whose DatabaseValue equals
            // newType's. The partner is assigned that item.
            if (flagNewUnitHasDBA)
            {
                XLLookupList list = (newAuxOfMain.ParameterList[EChannelParameterNames.eType] as CLLookupParameter).LookupList;
                string value = newType.DatabaseValue;
                oldTypeDBA = list.GetItem(value, "DatabaseValue");
            }

            #endregion

            
            // Queue order: aux-of-main links, then secondary links, then main tasks, each for
            // channel before its partner. Assignments come last, so new links are made only after
            // old ones are cleared.
            ArrayList commands = new ArrayList();
            if (flagAuxOfMain)
            {
                commands.Add(new CLRemoveAuxTaskCommand(channel));
            }
            if (flagOldAuxOfMain)
            {
                commands.Add(new CLRemoveAuxTaskCommand(oldAuxOfMain));
            }

            if (flagSec)
            {
                commands.Add(new CLRemoveSecTaskCommand(channel));
            }
            if (flagOldSec)
            {
                commands.Add(new CLRemoveSecTaskCommand(oldAuxOfMain));
            }

            if (flagAux)
            {
                commands.Add(new CLRemoveMainTaskCommand(channel));
            }
            // The partner's main task is removed whenever an old partner task was found, even if
            // the partner's aux-of-main or secondary links were absent.
            if (flagOldTask)
            {
                commands.Add(new CLRemoveMainTaskCommand(oldAuxOfMain));
            }

            if (flagNewTask)
            {
                commands.Add(new CLAssignMainTaskCommand(
                    channel,
                    newTask,
                    newType));
            }
            // The partner receives newTask's partner, using the matched type, only when the new
            // type has DBA.
            if (flagNewAuxOfMain)
            {
                commands.Add(new CLAssignMainTaskCommand(
                    oldAuxOfMain,
                    newAuxOfMain,
                    oldTypeDBA));
            }

            
            // Nothing to run means no flags are set. A single command keeps its default flag.
            if (commands.Count == 0)
                return;
            // Example: replacing a non-DBA main task with another gives two commands, remove
            // flagged Begin and assign flagged End. Any middle commands keep their default flag.
            if (commands.Count > 1)
            {
                (commands[0] as CLCommandBase).Flag = ECommandFlag.Begin;
                (commands[commands.Count - 1] as CLCommandBase).Flag = ECommandFlag.End;
            }
            // Runs in list order, so every removal is issued before any assignment.
            for (int i = 0; i < commands.Count; i++)
            {
                CLController.Instance.Commander.ExecuteCommand(commands[i] as CLCommandBase);
            }
            commands.Clear();
        }

        /// <summary>
        /// Same scheme as LoadMainChannelTask, but applied to the secondary-channel-task parameter.
        /// It leaves aux-of-main links untouched and removes only secondary links before assigning.
        /// </summary>
        public void LoadSecChannelTask(CLChannel channel, CLChannel newTask, XLLookupItem newType)
        {
            if (channel == null)
                return;

            #region Loads flags

            bool flagNewTask = (newTask != null);

            CLChannelTaskReferenceParameter parameterSec =
                channel.ParameterList[EChannelParameterNames.eSecondaryChannelTask] as CLChannelTaskReferenceParameter;

            CLChannel secTask = (parameterSec != null) ? parameterSec.Reference as CLChannel : null;

            bool flagSec = secTask != null;

            XLLookupItem secType = (secTask != null) ? parameterSec.LookupItem : null;

            CLChannel oldAuxOfMain = null;
            CLChannel newAuxOfMain = null;
            CLChannel oldTask = null;

            bool flagOldUnitHasDBA = CLChannel.ChannelFlags(secType, EChannelFlags.eDBACapabilities);
            bool flagNewUnitHasDBA = CLChannel.ChannelFlags(newType, EChannelFlags.eDBACapabilities);
            if (flagOldUnitHasDBA || flagNewUnitHasDBA)
            {
                oldAuxOfMain = (channel.Owner as CLElementBase).ElementList[channel.Index + 1] as CLChannel;
            }

            if (flagNewUnitHasDBA)
            {
                newAuxOfMain = (newTask.Owner as CLElementBase).ElementList[newTask.Index + 1] as CLChannel;
            }

            bool flagNewAuxOfMain = (newAuxOfMain != null);

            if (flagOldUnitHasDBA)
            {
                // Same rule as for the main task: the outgoing secondary task's next element is
                // taken as the partner's old task.
                oldTask = (secTask.Owner as CLElementBase).ElementList[secTask.Index + 1] as CLChannel;
            }
            else if (flagNewUnitHasDBA)
            {
                // When only the new type has DBA, the partner's old task is its current secondary
                // reference.
                CLChannelTaskReferenceParameter oldTaskParameter =
                    oldAuxOfMain.ParameterList[EChannelParameterNames.eSecondaryChannelTask] as CLChannelTaskReferenceParameter;
                if (oldTaskParameter != null)
                    oldTask = oldTaskParameter.Reference as CLChannel;
            }

            bool flagOldTask = (oldTask != null);

            XLLookupItem oldTypeDBA = null;
            if (flagNewUnitHasDBA)
            {
                XLLookupList list = (newAuxOfMain.ParameterList[EChannelParameterNames.eType] as CLLookupParameter).LookupList;
                string value = newType.DatabaseValue;
                oldTypeDBA = list.GetItem(value, "DatabaseValue");
            }

            #endregion

            ArrayList commands = new ArrayList();

            if (flagSec)
            {
                commands.Add(new CLRemoveSecTaskCommand(channel));
            }
            // Clears the partner's secondary link whenever an old partner task was found.
            if (flagOldTask)
            {
                commands.Add(new CLRemoveSecTaskCommand(oldAuxOfMain));
            }


            if (flagNewTask)
            {
                commands.Add(new CLAssignSecTaskCommand(channel, newTask, newType));
            }
            if (flagNewAuxOfMain)
            {
                // Mirrors the assignment onto the partner with newTask's partner and the type
                // matched by database value.
                commands.Add(new CLAssignSecTaskCommand(
                    oldAuxOfMain,
                    newAuxOfMain,
                    oldTypeDBA));
            }
            
            if (commands.Count == 0)
                return;
            if (commands.Count > 1)
            {
                (commands[0] as CLCommandBase).Flag = ECommandFlag.Begin;
                (commands[commands.Count - 1] as CLCommandBase).Flag = ECommandFlag.End;
            }
            for (int i = 0; i < commands.Count; i++)
            {
                CLController.Instance.Commander.ExecuteCommand(commands[i] as CLCommandBase);
            }
            commands.Clear();
        }

        /// <summary>
        /// Sets or clears channel's auxiliary task, with no DBA partner handling. At most two
        /// commands run, each executed directly without a list.
        /// </summary>
        public void LoadAuxChannelTask(CLChannel channel, CLChannel newTask, XLLookupItem newType)
        {
            if (channel == null)
                return;

            #region Loads flags

            bool flagNewTask = (newTask != null);

            // Any non-null Reference counts as an existing link here, not only a CLChannel as in
            // the other two methods.
            CLReferenceParameter parameterAuxOfMain =
                channel.ParameterList[EChannelParameterNames.eAuxiliaryChannelOfMainTask] as CLReferenceParameter;
            bool flagOldAuxOfMain = (parameterAuxOfMain != null) && (parameterAuxOfMain.Reference != null);

            #endregion

            if (flagOldAuxOfMain)
            {
                CLRemoveAuxTaskCommand command = new CLRemoveAuxTaskCommand(channel);
                // Begin is set only when an assignment will follow. A lone removal keeps its
                // default flag.
                if (flagNewTask)
                {
                    command.Flag = ECommandFlag.Begin;
                }
                CLController.Instance.Commander.ExecuteCommand(command);
            }
            if (flagNewTask)
            {
                CLAssignAuxTaskCommand command = new CLAssignAuxTaskCommand(channel, newTask, newType);
                // End is set only when a removal came before. A lone assignment keeps its default
                // flag.
                if (flagOldAuxOfMain)
                {
                    command.Flag = ECommandFlag.End;
                }
                CLController.Instance.Commander.ExecuteCommand(command);
            }
        }
    }
}
