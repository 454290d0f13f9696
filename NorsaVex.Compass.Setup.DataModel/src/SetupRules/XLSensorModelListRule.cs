/*
 * Keeps a channel's SensorModel lookup list in step with the task chosen in MainChannelTask and
 * with whether the Rackbench010_01_xx parameter on the owning element is transferred. ActivateRule
 * finds the parameters on the channel and on its owner, runs ExecuteRule once to apply the current
 * state, and then subscribes TriggerRule to their change events. DeactivateRule removes those same
 * handlers before handing over to the base class. ExecuteRule picks a list name for each task id,
 * taking the "TS" variant of a list when Rackbench010_01_xx is transferred, and sets whether
 * SensorModel and SensorType are displayed.
 */
using System;
using System.Collections.Generic;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLSensorModelListRule : XLChannelUnitRules
    {
        /// <summary>
        /// Looked up under the name HardwareVersion on the owner of _Owner; it is only subscribed
        /// to and is never read in ExecuteRule.
        /// </summary>
        CLLookupParameter Rackbench;
        /// <summary>
        /// Only its IsTransferred flag is read; it chooses between a list and its "TS" variant.
        /// </summary>
        CLParameterBase Rackbench_10_01;
        CLChannelTaskReferenceParameter MainChannelTask;
        CLLookupParameter SensorModel;
        CLLookupParameter SensorType;

        public XLSensorModelListRule()
        {
            ID = "SensorModel List Rule";
            Description = "Set SetupModel LookupList depending on the MainChannelTask LookupId.";
        }

        /// <summary>
        /// Returns early when already active so handlers are never added twice, and again after
        /// base activation in case the base class left the rule inactive.
        /// </summary>
        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            base.ActivateRule();

            if (!_IsActive)
                return;

            Rackbench = GetLookupParameter(_Owner.Owner as CLElementBase, "HardwareVersion");
            Rackbench_10_01 = GetParameterBase(_Owner.Owner as CLElementBase, "Rackbench010_01_xx");
            MainChannelTask = GetParameterBase("MainChannelTask") as CLChannelTaskReferenceParameter;
            SensorModel = GetLookupParameter("SensorModel");
            SensorType = GetLookupParameter("SensorType");

            // Rackbench is not part of this check, so a missing HardwareVersion still activates
            // the rule; it is only subscribed below when present.
            if ((MainChannelTask == null) || (SensorModel == null) || (SensorType == null) || (Rackbench_10_01 == null))
            {
                _IsActive = false;
                return;
            }

            // Runs once before subscribing so the lists match the current values; with a null
            // sender the empty-reference branch cannot be taken.
            ExecuteRule(null, new EventArgs());

            if (Rackbench != null)
                Rackbench.ValueChanged += TriggerRule;
            MainChannelTask.ValueChanged += TriggerRule;
            SensorModel.ValueChanged += TriggerRule;
            // SensorModel is watched through both its ValueChanged and Changed events, and both
            // are removed again in DeactivateRule.
            SensorModel.Changed += TriggerRule;
            SensorType.ValueChanged += TriggerRule;
        }

        /// <summary>
        /// Each unsubscribe is null-checked because activation can stop partway, after some of
        /// these fields have already been assigned.
        /// </summary>
        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;

            if (MainChannelTask != null)
                MainChannelTask.ValueChanged -= TriggerRule;

            if (SensorModel != null)
            {
                SensorModel.ValueChanged -= TriggerRule;
                SensorModel.Changed -= TriggerRule;
            }

            if (SensorType != null)
                SensorType.ValueChanged -= TriggerRule;

            if (Rackbench != null)
                Rackbench.ValueChanged -= TriggerRule;

            base.DeactivateRule();
        }

        /// <summary>
        /// Nothing is changed when the base check fails, and false is passed back to the caller.
        /// </summary>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;

            // A SensorModel that is not transferred is forced to "Generic" and hidden, whatever
            // task is selected.
            if (!SensorModel.IsTransferred)
            {
                SensorModel.LookupId = "Generic";
                SensorModel.IsDisplayed = false;
                SensorType.IsDisplayed = true;
            }
            else if ((sender == MainChannelTask) && (MainChannelTask.Reference == null))
            {
                // Reached only when the event came from MainChannelTask itself and it has no
                // Reference; this call passes "Generic" as its last argument, whereas the switch
                // below passes a bool.
                string MainChannelTaskName = "Empty Channel";

                ShowProgress(string.Format("Setting SensorModelList for {0}.", MainChannelTaskName));
                SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Vibration TS" : "SensorModel Vibration", "Generic");
                SensorModel.IsDisplayed = true;
                SensorType.IsDisplayed = true;
            }
            else
            {
                // Example: LookupId "Dual_Case_Var_A" with Rackbench010_01_xx transferred selects
                // "SensorModel Acc TS", and when it is not transferred it selects "SensorModel
                // Acc".
                ShowProgress(string.Format("Setting SensorModelList for {0}.", MainChannelTask.LookupId));

                switch (MainChannelTask.LookupId)
                {
                    case "EmptyChannel":
                        SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Vibration TS" : "SensorModel Vibration", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "GenericDC":
                        SetLookupParameter(this.SensorModel, "SensorModel GenericDC", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "AxialPosition":
                    case "RelativeExpansionA":
                    case "RelativeExpansionB":
                    case "CyclicVib":
                        SetLookupParameter(this.SensorModel, "SensorModel Displacement", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "ProcessVariable":
                        // Process channels pass false and keep SensorModel hidden, while
                        // SensorType stays visible.
                        SetLookupParameter(this.SensorModel, "SensorModel Process", false);
                        SensorModel.IsDisplayed = false;
                        SensorType.IsDisplayed = true;
                        break;
                    case "GenericVibrationA":
                    case "GenericVibrationB":
                        SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Vibration TS" : "SensorModel Vibration", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "RadialVibrationA":
                    case "RadialVibrationB":
                    case "CaseVibration":
                        SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Vibration TS" : "SensorModel Vibration", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;

                    case "Single_Case_ISO":
                    case "Dual_Case_ISO_A":
                    case "Dual_Case_ISO_B":
                        SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Acc-Vel TS" : "SensorModel Acc-Vel", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "Single_Shaft_ISO":
                    case "Dual_Shaft_ISO_A":
                    case "Dual_Shaft_ISO_B":
                    case "Single_Shaft_Var":
                    case "Dual_Shaft_Var_A":
                    case "Dual_Shaft_Var_B":
                        SetLookupParameter(this.SensorModel, "SensorModel Displacement", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    case "Single_Case_Var":
                    case "Dual_Case_Var_A":
                    case "Dual_Case_Var_B":
                        SetLookupParameter(this.SensorModel, Rackbench_10_01.IsTransferred ? "SensorModel Acc TS" : "SensorModel Acc", true);
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                    // The tacho tasks set the display flags before the list, and they share
                    // "SensorModel Tacho", which XLSensorModelRule checks when enabling
                    // SensorType.
                    case "TachoInput":
                    case "TachoVariable":
                    case "TachoVariableSL":
                    case "TachoVariableMS":
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        SetLookupParameter(this.SensorModel, "SensorModel Tacho", true);
                        break;
                    // Unknown task ids leave the SensorModel list as it was and only make both
                    // parameters visible.
                    default:
                        SensorModel.IsDisplayed = true;
                        SensorType.IsDisplayed = true;
                        break;
                }
            }

            ShowCallbackEnded();
            return true;
        }
    }
}
