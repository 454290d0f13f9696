/*
 * CLControlSingleMonitorCommand switches the TM1 or TM2 single monitor of the measurement given to
 * its constructor on or off. With val true and no monitor assigned yet, a method takes the first
 * free single monitor and runs the matching assign command. With val false and a monitor assigned,
 * it runs the matching remove command. Unlike the dual-monitor control, no enable flags are read
 * before acting. The only failure is finding no free monitor; the method then returns false and
 * Message holds a localized text.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// A Command to control MonitorParameters via the measurement MemberInfo.
    /// </summary>
    public class CLControlSingleMonitorCommand : CLSingleMonitorHandler
    {
        #region fields
        /// <summary>
        /// Set only when no free single monitor is found and never reset, so it keeps the last
        /// failure text.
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
        public CLControlSingleMonitorCommand(CLElementBase realMeas)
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
        /// Assign the monitor 1.
        /// </summary>
        /// <param name="val">true for activating/false for deactivating</param>
        /// <returns>true, if command succeeded</returns>
        public bool SetTM1Monitor(bool val)
        {
            // Stays true when no action is needed, e.g. activating an already assigned monitor or
            // deactivating one that is not assigned.
            bool retVal = true;

            CLSingleMonitorHandler.GetMoving_TM1_Parameter(RealMeas);
            CLPrimaryMeasurement monitor = CLSingleMonitorHandler.GetMoving_TM1_Monitor(RealMeas);

            // Activating is a no-op when TM1 already has a monitor; no second monitor is assigned.
            if (val == true)
            {
                // assign parameter
                if (monitor == null)
                {
                    // set the monitor
                    ArrayList monitors = CLSingleMonitorHandler.FindFreeSingleMonitors(RealMeas);
                    // A null or empty list means no monitor is free, and nothing is assigned.
                    if ((monitors == null) || (monitors.Count == 0))
                    {
                        this._Message = CLTextRepository.Instance.GetText("FlexibleApps.NoSingleMonitors");
                        retVal = false;
                    }
                    else
                    {
                        // The first entry of the free list is always used.
                        CLPrimaryMeasurement pe = monitors[0] as CLPrimaryMeasurement;
                        CLAssignTM1MonitorCommand mcmd = new CLAssignTM1MonitorCommand(RealMeas, pe);
                        mcmd.Execute();
                    }
                }
            }
            else
            {
                // Removal runs only if a TM1 monitor is currently assigned; otherwise deactivating
                // does nothing and returns true.
                if (monitor != null)
                {
                    string itemName = CLSingleMonitorHandler.GetMoving_TM1_Parameter(RealMeas).Val;
                    // remove monitor parameter
                    CLRemoveTM1MonitorCommand remNEC = new CLRemoveTM1MonitorCommand(RealMeas);
                    remNEC.Execute();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Assign the monitor 2.
        /// </summary>
        /// <param name="val">true for activating/false for deactivating</param>
        /// <returns>true, if command succeeded</returns>
        public bool SetTM2Monitor(bool val)
        {
            bool retVal = true;

            CLSingleMonitorHandler.GetMoving_TM2_Parameter(RealMeas);
            CLPrimaryMeasurement monitor = CLSingleMonitorHandler.GetMoving_TM2_Monitor(RealMeas);

            // Same flow as SetTM1Monitor, using the TM2 monitor and the TM2 assign and remove
            // commands.
            if (val == true)
            {
                // assign parameter
                if (monitor == null)
                {
                    // set the monitor
                    ArrayList monitors = CLSingleMonitorHandler.FindFreeSingleMonitors(RealMeas);
                    if ((monitors == null) || (monitors.Count == 0))
                    {
                        this._Message = CLTextRepository.Instance.GetText("FlexibleApps.NoSingleMonitors");
                        retVal = false;
                    }
                    else
                    {
                        // The first free single monitor is taken, the same pool search as for TM1.
                        CLPrimaryMeasurement pe = monitors[0] as CLPrimaryMeasurement;
                        CLAssignTM2MonitorCommand mcmd = new CLAssignTM2MonitorCommand(RealMeas, pe);
                        mcmd.Execute();
                    }
                }
            }
            else
            {
                if (monitor != null)
                {
                    string itemName = CLSingleMonitorHandler.GetMoving_TM2_Parameter(RealMeas).Val;
                    // remove monitor parameter
                    CLRemoveTM2MonitorCommand remNEC = new CLRemoveTM2MonitorCommand(RealMeas);
                    remNEC.Execute();
                }
            }
            // False only when no free single monitor was found.
            return retVal;
        }
        #endregion
    }
}
