/*
 * Copies and sets the links of an SMM's database channels: main, secondary and auxiliary tasks for
 * each channel, and for each primary measurement a filter, high and low dual monitors, an RDA
 * block and TM1/TM2 single monitors. Each Set* pair has an index overload that resolves indices
 * within the target's SMM and an object overload that does the work in three phases: it drops
 * current links that differ from the request, frees each requested element from whatever holds it,
 * and then assigns. CopySMMChannelTaskAssignments drives this whole chain for an SMM-to-SMM copy.
 * It reads saved reference indices from the source and applies them to the destination channel
 * with the same Index. Task changes go through CLController.Instance.Commander, while filter and
 * monitor commands run through their own Execute.
 */
using System;
using System.Linq;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
    /// <summary>
    /// Holds only static methods and no fields, so all state lives in the channel and measurement
    /// objects and in the handler classes it queries.
    /// </summary>
    public class CLDBChannelTaskHelper
    {
        /// <summary>
        ///
        /// Tries to find tasks in SMM by given index and calls SetDBTaskAssignments
        ///
        /// </summary>
        public static void SetDBTaskAssignments(CLChannel channel, int mainIndex, int secIndex, int auxIndex)
        {
            // Nothing happens unless the channel exists, is owned by an SMM and carries
            // IdentifyMainSensorTask. The object overload repeats these checks, so a call that
            // passes here also passes there.
            if (channel == null)
            {
                return;
            }

            CLSMM smm = channel.Owner as CLSMM;

            if (smm == null)
            {
                return;
            }

            if (!channel.ChannelFlags(EChannelFlags.IdentifyMainSensorTask))
            {
                return;
            }

            // Indices are resolved against the channel's own SMM, so during a copy a source index
            // picks the task with that index in the destination SMM. Each index is looked up on
            // its own, and the result goes straight to the object overload, where null means leave
            // that slot empty.
            CLChannel mainTask = CLTaskHandler.FindChannelTaskByIndex(smm, mainIndex);
            CLChannel secTask = CLTaskHandler.FindChannelTaskByIndex(smm, secIndex);
            CLChannel auxTask = CLTaskHandler.FindChannelTaskByIndex(smm, auxIndex);

            SetDBTaskAssignments(channel, mainTask, secTask, auxTask);
        }

        /// <summary>
        ///
        /// Described what tasks are assigned to the given db channel.
        /// Takes care of all requirements to assign the tasks.
        ///
        /// </summary>
        public static void SetDBTaskAssignments(CLChannel channel, CLChannel newMainTask, CLChannel newSecTask, CLChannel newAuxTask)
        {
            if (channel == null)
            {
                return;
            }

            // Unlike the index overload, this one only type-tests the owner, because the SMM
            // itself is not needed below.
            if (!(channel.Owner is CLSMM))
            {
                return;
            }

            if (!channel.ChannelFlags(EChannelFlags.IdentifyMainSensorTask))
            {
                return;
            }

            // Current assignments are read before anything changes; these locals then track which
            // removals are still needed.
            CLChannel mainChannel = CLTaskHandler.GetMainChannelTask(channel);
            CLChannel secChannel = CLTaskHandler.GetSecChannelTask(channel);
            CLChannel auxChannel = CLTaskHandler.GetAuxChannelTask(channel);


            // remove existing tasks first

            if (mainChannel != null)
            {
                // The main task is removed through the owning channel, whereas secondary and
                // auxiliary removals below are built on the task channel itself.
                CLRemoveMainTaskCommand mainCmd = new CLRemoveMainTaskCommand(channel);
                CLController.Instance.Commander.ExecuteCommand(mainCmd);

                // Once the main-task removal has run, sec and aux are cleared here, so no separate
                // removal commands are issued for them.
                secChannel = null;
                auxChannel = null;
            }

            // Reached with a non-null value only when there was no main task. For example, with
            // main null, sec S and aux A, two CLRemoveTaskCommand calls run, one for S and one for
            // A.
            if (secChannel != null)
            {
                CLRemoveTaskCommand secCmd = new CLRemoveTaskCommand(secChannel);
                CLController.Instance.Commander.ExecuteCommand(secCmd);
                secChannel = null;
            }
            if (auxChannel != null)
            {
                CLRemoveTaskCommand auxCmd = new CLRemoveTaskCommand(auxChannel);
                CLController.Instance.Commander.ExecuteCommand(auxCmd);
                auxChannel = null;
            }

            // prepare new tasks


            ReleaseTask(newMainTask);
            // Together with the call before it, this frees each requested task from any other
            // channel that holds it, so the assign commands below start from unconnected tasks. A
            // null task returns at once inside ReleaseTask.
            ReleaseTask(newSecTask);
            ReleaseTask(newAuxTask);

            // Assignments run in the order main, secondary, auxiliary. A null new task leaves its
            // slot empty after the removals above, so passing all nulls only clears the channel's
            // tasks.
            if (newMainTask != null)
            {
                CLAssignMainTaskCommand assignTaskCmd = new CLAssignMainTaskCommand(channel, newMainTask);
                CLController.Instance.Commander.ExecuteCommand(assignTaskCmd);
            }

            if (newSecTask != null)
            {
                CLAssignSecTaskCommand assignTaskCmd = new CLAssignSecTaskCommand(channel,newSecTask);
                CLController.Instance.Commander.ExecuteCommand(assignTaskCmd);
            }

            if (newAuxTask != null)
            {
                CLAssignAuxTaskCommand assignTaskCmd = new CLAssignAuxTaskCommand(channel,newAuxTask);
                CLController.Instance.Commander.ExecuteCommand(assignTaskCmd);
            }
       }

        /// <summary>
        /// Detaches a task from the channel it is connected to. When it is that channel's main
        /// task, CLRemoveMainTaskCommand is built on the channel, the same way SetDBTaskAssignments
        /// removes a main task; otherwise CLRemoveTaskCommand is built on the task.
        /// </summary>
        private static void ReleaseTask(CLChannel task)
        {
            if (task == null)
            {
                return;
            }

            // A task with no connected channel needs no command.
            CLChannel connectedChannel = CLTaskHandler.GetConnectedChannel(task);
            if (connectedChannel == null)
            {
                return;
            }

            if (CLTaskHandler.GetMainChannelTask(connectedChannel) == task)
            {
                CLRemoveMainTaskCommand removeTaskCmd = new CLRemoveMainTaskCommand(connectedChannel);
                CLController.Instance.Commander.ExecuteCommand(removeTaskCmd);
            }
            else
            {
                CLRemoveTaskCommand removeTaskCmd = new CLRemoveTaskCommand(task);
                CLController.Instance.Commander.ExecuteCommand(removeTaskCmd);
            }
        }

        /// <summary>
        ///
        /// Copy the task assignments from source smm to destination
        /// smm
        ///
        /// </summary>
        public static void CopySMMChannelTaskAssignments(CLSMM src, CLSMM dst)
        {
            // If either SMM is null, the copy does nothing.
            if (src == null || dst == null)
            {
                return;
            }

            // Channels are paired by Index: the source channel with Index 3 is copied onto the
            // destination element at position 3. A pair is skipped when either side is missing or
            // lacks IdentifyMainSensorTask.
            foreach (CLChannel srcChannel in src.ElementList)
            {
                if (srcChannel != null && srcChannel.ChannelFlags(EChannelFlags.IdentifyMainSensorTask))
                {
                    CLChannel dstChannel = dst.ElementList[srcChannel.Index] as CLChannel;

                    if (dstChannel != null && dstChannel.ChannelFlags(EChannelFlags.IdentifyMainSensorTask))
                    {
                        // Indices are copied instead of task objects, because the tasks belong to
                        // the source SMM; the index overload resolves them again inside the
                        // destination SMM.
                        int mainTaskIndex = CLTaskHandler.GetMainChannelTaskIndex(srcChannel);
                        int secTaskIndex = CLTaskHandler.GetSecChannelTaskIndex(srcChannel);
                        int auxTaskIndex = CLTaskHandler.GetAuxChannelTaskIndex(srcChannel);

                        SetDBTaskAssignments(dstChannel, mainTaskIndex, secTaskIndex, auxTaskIndex);
                        // Lookup ids and per-measurement links are copied after the tasks are set.
                        // The three channel-type updates then run on the destination once both are
                        // in place.
                        PrepareChannel(srcChannel, dstChannel);

                        dstChannel.UpdateMainChannelType();
                        dstChannel.UpdateAuxChannelType();
                        dstChannel.UpdateSecChannelType();
                    }
                }
            }

            // The startup-monitor channel selection is copied only for the two application ids
            // tested here, and the second selection parameter only for the first of them. The
            // saved reference index is written to the destination as its decimal string through
            // SetDBValue. If either SMM lacks the parameter, or has it as some type other than
            // CLIndexReferenceParameter, that value is left alone.
            if (src.ApplicationId == "SM-610-A05" || src.ApplicationId == "SM-610-A07")
            {
                CLIndexReferenceParameter SrcChSelectStartupMonitorValuesParam = src.ParameterList[ESMMParameterNames.ChSelectStartupMonitorValue] as CLIndexReferenceParameter;
                CLIndexReferenceParameter DestChSelectStartupMonitorValuesParam = dst.ParameterList[ESMMParameterNames.ChSelectStartupMonitorValue] as CLIndexReferenceParameter;

                if (SrcChSelectStartupMonitorValuesParam != null && DestChSelectStartupMonitorValuesParam != null)
                {
                   DestChSelectStartupMonitorValuesParam.SetDBValue(SrcChSelectStartupMonitorValuesParam.GetSavedReferenceIndex().ToString());

                }

               if (src.ApplicationId == "SM-610-A05")
               {
                 // The same two locals are reused for the second parameter, and the null check
                 // below guards this pair separately from the first.
                 SrcChSelectStartupMonitorValuesParam = src.ParameterList[ESMMParameterNames.ChSelectStartupMonitorValue2] as CLIndexReferenceParameter;
                 DestChSelectStartupMonitorValuesParam = dst.ParameterList[ESMMParameterNames.ChSelectStartupMonitorValue2] as CLIndexReferenceParameter;

                 if (SrcChSelectStartupMonitorValuesParam != null && DestChSelectStartupMonitorValuesParam != null)
                 {
                     DestChSelectStartupMonitorValuesParam.SetDBValue(SrcChSelectStartupMonitorValuesParam.GetSavedReferenceIndex().ToString());
                 }                
               }

            }
        }

        /// <summary>
        ///
        /// Copy measurement data from source channel to destination channel
        ///
        /// </summary>
        private static void PrepareChannel(CLChannel srcChannel, CLChannel dstChannel)
        {
            // Copies lookup ids, not values. The channel's pairing types are copied, and then the
            // measurement type and formula type only for the primary measurements at element
            // positions 0 and 2. Any pair where a side is absent is skipped, and
            // PrepareMeasurements then carries over the per-measurement links.
            TransferChannelParameter(srcChannel, dstChannel, EChannelParameterNames.ChannelPairingTypes);

            TransferMeasurementParameter(srcChannel, dstChannel, EPrimaryMeasurementParameterNames.MeasurementType, 0);
            TransferMeasurementParameter(srcChannel, dstChannel, EPrimaryMeasurementParameterNames.MeasurementType, 2);
            TransferMeasurementParameter(srcChannel, dstChannel, EMeasurementParameterNames.FormulaType, 0);
            TransferMeasurementParameter(srcChannel, dstChannel, EMeasurementParameterNames.FormulaType, 2);

            PrepareMeasurements(srcChannel, dstChannel);

        }


        private static void PrepareMeasurements(CLChannel srcChannel, CLChannel dstChannel)
        {
            // Walks every element of the source channel but acts only on primary measurements,
            // matching each to the destination element at the same Index.
            foreach(object xNode in srcChannel.ElementList)
            {
                CLPrimaryMeasurement srcMeas = xNode as CLPrimaryMeasurement;
                if (srcMeas != null)
                {
                    CLPrimaryMeasurement dstMeas = dstChannel.ElementList[srcMeas.Index] as CLPrimaryMeasurement;
                    if (dstMeas == null)
                    {
                        // A missing destination measurement is only reported at debug level. The
                        // loop carries on, and each Set* call below returns at once for a null
                        // measurement, so nothing is assigned for it.
                        ErrorHandler.GetInstance().Debug(new BaseException(string.Format("Destination channel {0} was expected to have a primary measurement at index {1}", dstChannel.NodeName, srcMeas.Index)));
                    }


                    // Each index starts at 0 and is overwritten by the read below. That read also
                    // yields 0 when the source parameter is missing, so 0 reaches the Find lookups
                    // like any real index.
                    int meas_filter = 0;
                    int meas_mon_high = 0;
                    int meas_mon_low = 0;
                    int meas_rda = 0;
                    int meas_tm1_mon = 0;
                    int meas_tm2_mon = 0;

                    // Reads the saved reference index of each link on the source measurement:
                    // filter, dual-monitor high and low, TM1 and TM2, and the formula parameter,
                    // whose index is later applied as the RDA block.
                    meas_filter = TransferMeasurementParameter(srcChannel, srcMeas.Index, EPrimaryMeasurementParameterNames.Filters);

                    meas_mon_high = TransferMeasurementParameter(srcChannel, srcMeas.Index, EMeasurementParameterNames.Monitor_High);
                    meas_mon_low = TransferMeasurementParameter(srcChannel, srcMeas.Index, EMeasurementParameterNames.Monitor_Low);

                    meas_tm1_mon = TransferMeasurementParameter(srcChannel, srcMeas.Index, EMeasurementParameterNames.TM1_Monitor);
                    meas_tm2_mon = TransferMeasurementParameter(srcChannel, srcMeas.Index, EMeasurementParameterNames.TM2_Monitor);

                    meas_rda = TransferMeasurementParameter(srcChannel, srcMeas.Index, EPrimaryMeasurementParameterNames.Formula);

                    // Applied in the order filter, dual monitors with RDA, single monitors. Each
                    // call checks its own flag on the destination measurement and may leave its
                    // links untouched.
                    SetFilterAssignments(dstMeas, meas_filter);
                    SetDualMonitorAssignments(dstMeas, meas_mon_high, meas_mon_low, meas_rda);
                    SetSingleMonitorAssignments(dstMeas, meas_tm1_mon, meas_tm2_mon);
                }
            }
        }



        /// <summary>
        ///
        /// Reads the saved reference index of a measurement parameter.
        ///
        /// </summary>
        private static int TransferMeasurementParameter(CLChannel channel, int measurementIndex, System.Enum parameterName)
        {
            // Only reads and writes nothing. It returns the saved reference index of the named
            // parameter on the measurement at measurementIndex, or 0 if that element is not a
            // primary measurement or the parameter is not a CLIndexReferenceParameter.
            CLPrimaryMeasurement srcMeas = channel.ElementList[measurementIndex] as CLPrimaryMeasurement;
            if (srcMeas != null)
            {
                CLIndexReferenceParameter srcParam = srcMeas.ParameterList[parameterName] as CLIndexReferenceParameter;

                if (srcParam != null)
                {
                    return srcParam.GetSavedReferenceIndex();
                }
            }
            return 0;
        }

        private static void TransferChannelParameter(CLChannel srcChannel, CLChannel dstChannel, System.Enum parameterName)
        {
            // The parameter is copied only when both channels hold it as a CLLookupParameter.
            CLLookupParameter srcParam = srcChannel.ParameterList[parameterName] as CLLookupParameter;
            CLLookupParameter dstParam = dstChannel.ParameterList[parameterName] as CLLookupParameter;

            if (dstParam != null && srcParam != null)
            {
                TransferLookupParameter(srcParam, dstParam);
            }
        }

        /// <summary>
        ///
        /// Transfers value of measurement parameter.
        ///
        /// </summary>
        private static void TransferMeasurementParameter(CLChannel srcChannel, CLChannel dstChannel, System.Enum parameterName, int measurementIndex)
        {
            // Uses the same element position on both channels and copies nothing if either is not
            // a primary measurement. A missing parameter on either side is caught in
            // TransferLookupParameter.
            CLPrimaryMeasurement srcMeas = srcChannel.ElementList[measurementIndex] as CLPrimaryMeasurement;
            CLPrimaryMeasurement dstMeas = dstChannel.ElementList[measurementIndex] as CLPrimaryMeasurement;

            if (srcMeas != null && dstMeas != null)
            {

                CLLookupParameter srcParam = srcMeas.ParameterList[parameterName] as CLLookupParameter;
                CLLookupParameter dstParam = dstMeas.ParameterList[parameterName] as CLLookupParameter;

                TransferLookupParameter(srcParam, dstParam);
            }
        }

        


        /// <summary>
        ///
        /// Copy the lookup id from given source
        /// parameter to destination parameter.
        ///
        /// </summary>
        private static void TransferLookupParameter(CLLookupParameter paramSrc, CLLookupParameter paramDst)
        {
            if (paramSrc != null && paramDst != null)
            {
                // Only the lookup id is copied; no other parameter state is touched.
                paramDst.LookupId = paramSrc.LookupId;
            }
        }


        /// <summary>
        ///
        /// Assign the filter with given index.
        ///
        /// </summary>
        public static void SetFilterAssignments(CLPrimaryMeasurement meas, int index)
        {
            // Requires the measurement's owner's owner to be an SMM; otherwise no filter lookup
            // happens.
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }

            // The filter is found relative to the measurement. The object overload treats a null
            // result as a request to drop the current filter.
            CLPrimaryMeasurement newFilter = CLFilterHandler.FindFilterByIndex(meas, index);
            SetFilterAssignments(meas, newFilter);
        }


        /// <summary>
        ///
        /// Assign the given the filter to the measurement.
        /// The filter parameter can also be null.
        /// In this case filter assignment will be removed
        /// for the given measurement.
        ///
        /// </summary>
        public static void SetFilterAssignments(CLPrimaryMeasurement meas, CLPrimaryMeasurement newFilter)
        {
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }

            CLSMM smm = meas.Owner.Owner as CLSMM;
            if (smm == null)
            {
                return;
            }

            // Only measurements flagged IdentifySingle take filters. Any other measurement returns
            // unchanged, even when newFilter is null.
            if (!meas.MeasurementFlags(EMeasurementFlags.IdentifySingle))
            {
                return;
            }

            // Worked cases: with current F and new F, nothing changes. With current F and new G, F
            // is removed, G is freed from the measurement it is connected to, and then G is
            // assigned. With current F and new null, F is only removed.
            CLPrimaryMeasurement filter = CLFilterHandler.GetMoving_Filter(meas);

            // check existing filter

            if (filter != null && (filter != newFilter))
            {
                // This removal is built on the filter element, and filter is then cleared so the
                // later checks see the slot as empty.
                CLRemoveFilterCommand removeCmd = new CLRemoveFilterCommand(filter);
                removeCmd.Execute();

                filter = null;
            }


            // check new filter

            if (newFilter != null && (filter != newFilter))
            {

                // Before the assign, the new filter is detached from its current measurement. This
                // removal is built on that measurement, unlike the one above, which is built on
                // the filter.
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(newFilter);
                if (connectedMeas != null)
                {
                    CLRemoveFilterCommand removeCmd = new CLRemoveFilterCommand(connectedMeas);
                    removeCmd.Execute();
                }
            }


            // assign new filter


            if (newFilter != null && filter != newFilter)
            {
                // Uses the same condition as the freeing step, so a filter is assigned only after
                // any earlier connection has been removed.
                CLAssignFilterCommand assignCmd = new CLAssignFilterCommand(meas, newFilter);
                assignCmd.Execute();
            }

        }

        /// <summary>
        ///
        /// Assign the monitors on index with given index
        ///
        /// </summary>
        public static void SetDualMonitorAssignments (CLPrimaryMeasurement meas, int highIndex, int lowIndex, int rdaIndex)
        {
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }


            // Each index is resolved on its own: high and low through the dual-monitor handler,
            // rda through the RDA block handler. A null result tells the object overload to clear
            // that slot.
            CLPrimaryMeasurement highMonitor = CLDualMonitorHandler.FindDualMonitorByIndex(meas, highIndex);
            CLPrimaryMeasurement lowMonitor = CLDualMonitorHandler.FindDualMonitorByIndex(meas, lowIndex);
            CLPrimaryMeasurement rdaBlock = CLRDABlockHandler.FindRDABlockByIndex(meas, rdaIndex);

            SetDualMonitorAssignments(meas, highMonitor, lowMonitor, rdaBlock);
        }


        /// <summary>
        ///
        /// Assign the monitor on index highIndex to dual monitor high and
        /// the monitor on lowIndex to dual monitor low
        ///
        /// </summary>
        public static void SetDualMonitorAssignments(CLPrimaryMeasurement meas, CLPrimaryMeasurement highMonitor, CLPrimaryMeasurement lowMonitor, CLPrimaryMeasurement rdaBlock)
        {
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }


            CLSMM smm = meas.Owner.Owner as CLSMM;
            if (smm == null)
            {
                return;
            }

            // Dual-monitor and RDA links are set only on measurements carrying
            // IgnoresApplicationRules, and the single-monitor method uses the same gate.
            if (!meas.MeasurementFlags(EMeasurementFlags.IgnoresApplicationRules))
            {
                return;
            }

            // The filter method's three phases run here for three slots at once. Every differing
            // current link is removed first, then the requested elements are freed from other
            // measurements, and only then are they assigned.
            CLPrimaryMeasurement currentHighMonitor = CLDualMonitorHandler.GetMoving_High_Monitor(meas);
            CLPrimaryMeasurement currentLowMonitor = CLDualMonitorHandler.GetMoving_Low_Monitor(meas);
            CLPrimaryMeasurement currentRDABlock = CLRDABlockHandler.GetMoving_RDABlock(meas);

            // check existing monitors

            if (currentHighMonitor != null && (currentHighMonitor != highMonitor))
            {
                // Removal of a current link is built on the monitor element. Freeing a requested
                // monitor further down builds the command on its connected measurement instead.
                CLRemoveMonitorHighCommand removeCmd = new CLRemoveMonitorHighCommand(currentHighMonitor);
                removeCmd.Execute();

                currentHighMonitor = null;
            }

            if (currentLowMonitor != null && (currentLowMonitor != lowMonitor))
            {
                CLRemoveMonitorLowCommand removeCmd = new CLRemoveMonitorLowCommand(currentLowMonitor);
                removeCmd.Execute();

                currentLowMonitor = null;
            }
            if (currentRDABlock != null && (currentRDABlock != rdaBlock))
            {
                CLRemoveRDABlockCommand removeCmd = new CLRemoveRDABlockCommand(currentRDABlock);
                removeCmd.Execute();

                currentRDABlock = null;
            }


            if (highMonitor != null && (currentHighMonitor != highMonitor))
            {
                // A requested monitor may sit in either slot of its current measurement, so both
                // slots are checked. For example, if highMonitor is the low monitor of another
                // measurement, CLRemoveMonitorLowCommand runs on that measurement. If it is in
                // neither slot, nothing is removed.
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(highMonitor);
                if (connectedMeas != null)
                {
                    if (highMonitor == CLDualMonitorHandler.GetMoving_High_Monitor(connectedMeas))
                    {
                        CLRemoveMonitorHighCommand removeCmd = new CLRemoveMonitorHighCommand(connectedMeas);
                        removeCmd.Execute();
                    }
                    else if (highMonitor == CLDualMonitorHandler.GetMoving_Low_Monitor(connectedMeas))
                    {
                        CLRemoveMonitorLowCommand removeCmd = new CLRemoveMonitorLowCommand(connectedMeas);
                        removeCmd.Execute();
                    }
                }
            }

            if (lowMonitor != null && (currentLowMonitor != lowMonitor))
            {
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(lowMonitor);
                if (connectedMeas != null)
                {
                    if (lowMonitor == CLDualMonitorHandler.GetMoving_High_Monitor(connectedMeas))
                    {
                        CLRemoveMonitorHighCommand removeCmd = new CLRemoveMonitorHighCommand(connectedMeas);
                        removeCmd.Execute();
                    }
                    else if (lowMonitor == CLDualMonitorHandler.GetMoving_Low_Monitor(connectedMeas))
                    {
                        CLRemoveMonitorLowCommand removeCmd = new CLRemoveMonitorLowCommand(connectedMeas);
                        removeCmd.Execute();
                    }
                }
            }

            if (rdaBlock != null && (currentRDABlock != rdaBlock))
            {
                // An RDA block has a single slot, so it is removed from its connected measurement
                // without further checks.
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(rdaBlock);
                if (connectedMeas != null)
                {                  
                        CLRemoveRDABlockCommand removeCmd = new CLRemoveRDABlockCommand(connectedMeas);
                        removeCmd.Execute();   
                }
            }


            // Assignments come last, after every requested element has been freed. An unchanged
            // slot skips its assign because the current link equals the request.
            if (highMonitor != null && (currentHighMonitor != highMonitor))
            {
                CLAssignMonitorHighCommand assignCmd = new CLAssignMonitorHighCommand(meas, highMonitor);
                assignCmd.Execute();
            }

            if (lowMonitor != null && (currentLowMonitor != lowMonitor))
            {
                CLAssignMonitorLowCommand assignCmd = new CLAssignMonitorLowCommand(meas, lowMonitor);
                assignCmd.Execute();
            }

            if (rdaBlock != null && (currentRDABlock!= rdaBlock))
            {
                CLAssignRDABlockCommand assignCmd = new CLAssignRDABlockCommand(meas, rdaBlock);
                assignCmd.Execute();
            }


        }

        /// <summary>
        ///
        /// Assign the monitors on index with given index
        ///
        /// </summary>
        public static void SetSingleMonitorAssignments (CLPrimaryMeasurement meas, int tm1Index, int tm2Index)
        {
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }


            // Both TM indices resolve through the single-monitor handler, and a null result tells
            // the object overload to clear that slot.
            CLPrimaryMeasurement TmMonitor1 = CLSingleMonitorHandler.FindSingleMonitorByIndex(meas, tm1Index);
            CLPrimaryMeasurement TmMonitor2 = CLSingleMonitorHandler.FindSingleMonitorByIndex(meas, tm2Index);

            SetSingleMonitorAssignments(meas, TmMonitor1, TmMonitor2);
        }


        /// <summary>
        ///
        /// Assign the monitor tm1Monitor to TM1 monitor and
        /// the monitor tm2Monitor to TM2 monitor
        ///
        /// </summary>
        public static void SetSingleMonitorAssignments(CLPrimaryMeasurement meas, CLPrimaryMeasurement tm1Monitor, CLPrimaryMeasurement tm2Monitor)
        {
            if (meas == null || meas.Owner == null || !(meas.Owner.Owner is CLSMM))
            {
                return;
            }


            CLSMM smm = meas.Owner.Owner as CLSMM;
            if (smm == null)
            {
                return;
            }

            if (!meas.MeasurementFlags(EMeasurementFlags.IgnoresApplicationRules))
            {
                return;
            }

            // Runs the same remove, free and assign sequence as the dual-monitor method, for the
            // TM1 and TM2 slots.
            CLPrimaryMeasurement currentTM1Monitor = CLSingleMonitorHandler.GetMoving_TM1_Monitor(meas);
            CLPrimaryMeasurement currentTM2Monitor = CLSingleMonitorHandler.GetMoving_TM2_Monitor(meas);

            // check existing monitors

            if ((currentTM1Monitor != null) && (currentTM1Monitor != tm1Monitor))
            {
                CLRemoveTM1MonitorCommand removeCmd = new CLRemoveTM1MonitorCommand(currentTM1Monitor);
                removeCmd.Execute();

                currentTM1Monitor = null;
            }

            if ((currentTM2Monitor != null) && (currentTM2Monitor != tm2Monitor))
            {
                CLRemoveTM2MonitorCommand removeCmd = new CLRemoveTM2MonitorCommand(currentTM2Monitor);
                removeCmd.Execute();

                currentTM2Monitor = null;
            }



            // When a requested monitor is connected to some measurement, the remove command here
            // is built on the monitor itself; connectedMeas serves only as the test.
            if ((tm1Monitor != null) && (currentTM1Monitor != tm1Monitor))
            {
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(tm1Monitor);
                if (connectedMeas != null)
                {
                    CLRemoveTM1MonitorCommand removeCmd = new CLRemoveTM1MonitorCommand(tm1Monitor);
                    removeCmd.Execute();
                }
            }

            if ((tm2Monitor != null) && (currentTM2Monitor != tm2Monitor))
            {
                CLPrimaryMeasurement connectedMeas = CLPoolHandler.GetConnectedMeasurement(tm2Monitor);
                if (connectedMeas != null)
                {
                    CLRemoveTM2MonitorCommand removeCmd = new CLRemoveTM2MonitorCommand(tm2Monitor);
                    removeCmd.Execute();
                }
            }


            // Runs for a slot only when the current monitor differs from the request, so an
            // unchanged TM1 or TM2 monitor is not assigned again.
            if ((tm1Monitor != null) && (currentTM1Monitor != tm1Monitor))
            {
                CLAssignTM1MonitorCommand assignCmd = new CLAssignTM1MonitorCommand(meas, tm1Monitor);
                assignCmd.Execute();
            }

            if ((tm2Monitor != null) && (currentTM2Monitor != tm2Monitor))
            {
                CLAssignTM2MonitorCommand assignCmd = new CLAssignTM2MonitorCommand(meas, tm2Monitor);
                assignCmd.Execute();
            }


        }

    }
    
}
