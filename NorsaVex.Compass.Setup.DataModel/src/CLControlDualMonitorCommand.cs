/*
 * CLControlDualMonitorCommand switches the high or low dual monitor of the measurement given to
 * its constructor on or off; the base handler gets a null pool measurement. SetHighMonitor and
 * SetLowMonitor first read that side's two enable flags (A and D), its current monitor and, for a
 * measurement with the RDA flag, its RDA block. They then either assign the first free dual
 * monitor, plus a free RDA block if one is needed, or remove the monitor and release the block
 * once nothing else uses it. Each change is carried out by running a separate assign or remove
 * command object. When no free monitor or block is found, the method returns false and Message
 * holds a localized text.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// A Command to control MonitorParameters via the measurement MemberInfo.
    /// </summary>
    public class CLControlDualMonitorCommand : CLDualMonitorHandler
    {
        #region fields
        /// <summary>
        /// Starts empty and is written only when a search fails, never reset, so after a later
        /// success it still holds the last failure text.
        /// </summary>
        protected string _Message = String.Empty;
        #endregion

        #region construction
        /// <summary>
        /// Init the command.
        ///
        /// Normal ctor
        /// </summary>
        /// <param name="realMeas">the control object receives the pool measurement</param>
        public CLControlDualMonitorCommand(CLElementBase realMeas)
            : base(realMeas, null)
        {
        }
        #endregion

        #region accessors
        public string Message
        {
            get { return _Message; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Assign the monitors.
        /// </summary>
        /// <param name="val">true for activating</param>
        public bool SetHighMonitor(bool val)
        {
            // Stays true whenever nothing needs doing, for example when val is true but a high
            // monitor is already assigned.
            bool retVal = true;

            // These reads use .B directly, while the removal branch below checks the same kind of
            // enable parameter for null first.
            bool activateHigh = CLDualMonitorHandler.GetMoving_AH_Enable(RealMeas).B;
            bool activateDiff = CLDualMonitorHandler.GetMoving_DH_Enable(RealMeas).B;
            CLPrimaryMeasurement monitorHigh = CLDualMonitorHandler.GetMoving_High_Monitor(RealMeas);

            // Evaluate, which RDA-Blocks we need to process
            bool isRda = this.RealMeas.MeasurementFlags(EMeasurementFlags.RDA);
            // rdaBlock is null both for a measurement without the RDA flag and for an RDA
            // measurement without a block yet, so later checks pair it with isRda to tell the two
            // cases apart.
            CLPrimaryMeasurement rdaBlock = isRda ? CLRDABlockHandler.GetMoving_RDABlock(RealMeas) : null;

            // Assignment needs both high enables off and val true; if either enable is already on
            // and val is true, the else-if below does not match either, so nothing changes and
            // true is returned.
            if (((activateHigh == false) && (activateDiff == false))
                && (val == true))
            {
                // assign parameters
                if (monitorHigh == null)
                {
                    // set the monitors
                    ArrayList monitors = CLDualMonitorHandler.FindFreeDualMonitors(this.RealMeas);
                    CLElementBase rdaBlockHandler = null;

                    // A null or empty result stops the assignment, and because retVal is now false
                    // the RDA block search below is skipped too.
                    if ((monitors == null) || (monitors.Count == 0))
                    {
                        _Message = CLTextRepository.Instance.GetText("FlexibleApps.NoDualMonitors");
                        retVal = false;
                    }
                    
                    // A block is searched for only when monitors were found, the measurement is
                    // RDA and it has no block yet.
                    if ((retVal) && (isRda) && (rdaBlock == null))  // no  RDA measurement -> no block needed
                    {
                        rdaBlockHandler = CLRDABlockHandler.FindFreeRDABlock(this.RealMeas);

                        if (rdaBlockHandler == null)
                        {
                            _Message = CLTextRepository.Instance.GetText("FlexibleApps.NoRDABlocks");
                            retVal = false;
                        }
                    }
                    
                    // Both resources are found before any command runs, so a failed search leaves
                    // the measurement without a new monitor or block.
                    if (retVal)
                    {
                        // The first free monitor in the list is always the one taken.
                        CLPrimaryMeasurement pe = monitors[0] as CLPrimaryMeasurement;
                        CLAssignMonitorHighCommand tmcmd = new CLAssignMonitorHighCommand(RealMeas, pe);
                        tmcmd.Execute();

                        // The block is assigned after the monitor; rdaBlockHandler cannot be null
                        // here, because a failed block search would have set retVal to false.
                        if ((isRda) && (rdaBlock == null))
                        {
                            CLAssignRDABlockCommand cmd = new CLAssignRDABlockCommand(RealMeas, rdaBlockHandler);
                            cmd.Execute();
                        }
                    }
                }
            }
            else if (((activateHigh != activateDiff) && (val == false)) && (monitorHigh != null))
            {
                // remove monitor parameter
                CLRemoveMonitorHighCommand remNEC = new CLRemoveMonitorHighCommand(this.RealMeas);
                // Reached only when val is false, a high monitor is assigned and exactly one of
                // the two high enables is on; with both on or both off nothing is removed and true
                // is returned.
                remNEC.Execute();

                if ((isRda) && (rdaBlock != null))
                {
                    bool hasDual = false;

                    // After the high monitor is gone, the low-side enables decide whether the RDA
                    // block is still needed; a missing parameter counts as off.
                    CLParameterBase cl_act = CLDualMonitorHandler.GetMoving_DL_Enable(this.RealMeas);
                    if ((cl_act != null) && (cl_act.B))
                    {
                        hasDual = true;
                    }

                    cl_act = CLDualMonitorHandler.GetMoving_AL_Enable(this.RealMeas);
                    if ((cl_act != null) && (cl_act.B))
                    {
                        hasDual = true;
                    }

                    // The block is removed only if neither low enable is on and
                    // RDABlockHasReferrers reports no referrers.
                    if ((!hasDual) && (!CLRDABlockHandler.RDABlockHasReferrers(RealMeas)))
                    {
                        CLRemoveRDABlockCommand cmd = new CLRemoveRDABlockCommand(this.RealMeas);
                        cmd.Execute();
                    }
                }
            }
            // False comes only from a failed search on the assignment path; the removal path
            // always returns true.
            return retVal;
        }

        /// <summary>
        /// Assign the monitors.
        /// </summary>
        /// <param name="val">true for activating</param>
        public bool SetLowMonitor(bool val)
        {
            // Same flow as SetHighMonitor, using the low enables, the low monitor and the low
            // assign and remove commands.
            bool retVal = true;

            bool activateLow = CLDualMonitorHandler.GetMoving_AL_Enable(RealMeas).B;
            bool activateDiff = CLDualMonitorHandler.GetMoving_DL_Enable(RealMeas).B;
            CLPrimaryMeasurement monitorLow = CLDualMonitorHandler.GetMoving_Low_Monitor(RealMeas);

            // Evaluate, which RDA-Blocks we need to process
            bool isRda = this.RealMeas.MeasurementFlags(EMeasurementFlags.RDA);
            CLPrimaryMeasurement rdaBlock = isRda ? CLRDABlockHandler.GetMoving_RDABlock(RealMeas) : null;


            // With either low enable already on and val true, neither branch matches and true is
            // returned without changes.
            if (((activateLow == false) && (activateDiff == false))
                && (val == true))
            {
                // assign parameters
                if (monitorLow == null)
                {
                    // set the monitors
                    ArrayList monitors = CLDualMonitorHandler.FindFreeDualMonitors(RealMeas);
                    CLElementBase rdaBlockHandler = null;

                    if ((monitors == null) || (monitors.Count == 0))
                    {
                        _Message = CLTextRepository.Instance.GetText("FlexibleApps.NoDualMonitors");
                        retVal = false;
                    }

                    if ((retVal) && (isRda) && (rdaBlock == null))  // no  RDA measurement -> no block needed
                    {
                        rdaBlockHandler = CLRDABlockHandler.FindFreeRDABlock(RealMeas);

                        if (rdaBlockHandler == null)
                        {
                            _Message = CLTextRepository.Instance.GetText("FlexibleApps.NoRDABlocks");
                            retVal = false;
                        }
                    }

                    if (retVal)
                    {
                        // The first free monitor is taken; the searches above ran before this, so
                        // a failure in either one assigns nothing.
                        CLPrimaryMeasurement pe = monitors[0] as CLPrimaryMeasurement;

                        CLAssignMonitorLowCommand tmcmd = new CLAssignMonitorLowCommand(RealMeas, pe);
                        tmcmd.Execute();

                        // rdaBlockHandler is non-null here for the same reason as in
                        // SetHighMonitor.
                        if ((isRda) && (rdaBlock == null))
                        {
                            CLAssignRDABlockCommand cmd = new CLAssignRDABlockCommand(RealMeas, rdaBlockHandler);
                            cmd.Execute();
                        }
                    }
                }
            }
            else if (((activateLow != activateDiff) && (val == false)) && (monitorLow != null))
            {
                // remove monitor parameter
                CLRemoveMonitorLowCommand remNEC = new CLRemoveMonitorLowCommand(RealMeas);
                remNEC.Execute();

                // The block is kept if a high enable is still on after removal or other referrers
                // remain.
                if ((isRda) && (rdaBlock != null))
                {
                    bool hasDual = false;

                    // A missing high enable parameter counts as off.
                    CLParameterBase cl_act = CLDualMonitorHandler.GetMoving_DH_Enable(this.RealMeas);
                    if ((cl_act != null) && (cl_act.B))
                    {
                        hasDual = true;
                    }

                    cl_act = CLDualMonitorHandler.GetMoving_AH_Enable(this.RealMeas);
                    if ((cl_act != null) && (cl_act.B))
                    {
                        hasDual = true;
                    }

                    if ((!hasDual) && (!CLRDABlockHandler.RDABlockHasReferrers(RealMeas)))
                    {
                        CLRemoveRDABlockCommand cmd = new CLRemoveRDABlockCommand(this.RealMeas);
                        cmd.Execute();
                    }
                }
            }
            // Removal always returns true; only a failed search on the assignment path gives
            // false.
            return retVal;
        }
        #endregion
    }
}
