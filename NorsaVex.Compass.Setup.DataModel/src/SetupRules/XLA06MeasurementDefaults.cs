/*
 * There are two rules here for SM-610-A06 vibration measurements. The vibration-default rule
 * mirrors the A04 one: it picks the main or secondary task by the owner's index and applies
 * A04-keyed sets through SetOctoLimitDefaults. The FollowingMachine rule keeps a FollowingMachine
 * parameter in step with the channel's MachineName and with the machine that name resolves to. It
 * subscribes to MachineName, to the machine's Changed event and to its ControllingSM parameter,
 * and recomputes on any of them. ActivateRule and DeactivateRule must pair, because they add and
 * remove those handlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA06VibrationMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA06VibrationMeasurementDefaultRule()
			: base()
		{
			ID = "A06 Vibration Measurement Defaults";
			Description = "Sets Defaults in Vibration Measurements of Vibration Channels in SM-610-A06";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			int index = _Owner.Index;
			if (sender != null && ((index == 0 && sender != MainChannelTask) || (index == 2 && sender != SecChannelTask)))
			{
				ShowCallbackTerminated("No relevant change, ignored");
				return false;
			}
			string taskString = string.Empty;
			if (index == 0)
				taskString = GetTaskString(MainChannelTask);
			else if (index == 2)
				taskString = GetTaskString(SecChannelTask);
			else
			{
				ShowCallbackTerminated("Change ignored, inapplicable index");
				return false;
			}
			ShowProgress("Finding Task " + taskString);

			// The task-to-key mapping and the ResVisible values match the A04 rule, but every set
			// goes through SetOctoLimitDefaults. Single_Case also has no unit-dependent default
			// variant.
			switch (taskString)
			{
				case "":
					SetOctoLimitDefaults("A04:EmptyVibration");
					SetParameterPhysical("MeasTime", null, 1.0);
					break;
				case "SingleVibration":
				case "GenericVibrationA":
				case "GenericVibrationB":
					SetOctoLimitDefaults("A04:GenericVibration");
					break;
				case "Dual_Shaft_ISO_A":
				case "Dual_Shaft_Var_A":
					SetOctoLimitDefaults("A04:Dual_Shaft_A");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Shaft_ISO_B":
				case "Dual_Shaft_Var_B":
					SetOctoLimitDefaults("A04:Dual_Shaft_B");
					(_Owner as CLPrimaryMeasurement).ResVisible = false;
					break;
				case "Single_Shaft_ISO":
				case "Single_Shaft_Var":
					SetOctoLimitDefaults("A04:Single_Shaft");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Case_ISO_A":
				case "Dual_Case_Var_A":
					SetOctoLimitDefaults("A04:Dual_Case_A");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Case_ISO_B":
				case "Dual_Case_Var_B":
					SetOctoLimitDefaults("A04:Dual_Case_B");
					(_Owner as CLPrimaryMeasurement).ResVisible = false;
					break;
				case "Single_Case_ISO":
				case "Single_Case_Var":
					SetOctoLimitDefaults("A04:Single_Case");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				default:
					ShowCallbackTerminated("ChannelTask change ignored, unknown Task " + taskString);
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA06FollowingMachineRule : XLBusinessRule
	{
		/// <summary>
		/// These are filled on activation and kept while the rule is active: the two parameters,
		/// the machine currently resolved from MachineName, and that machine's ControllingSM
		/// reference.
		/// </summary>
		private CLParameterBase FollowingMachine;
		private CLParameterBase ChannelMachineName;
		private CLMachine Machine;
		private CLPlantReferenceParameter MachineControllingSM;

		public XLA06FollowingMachineRule()
			: base()
		{
			ID = "A06 FollowingMachine Rule";
			Description = "Updates the FollowingMachine Parameter in an A06 Vibration Measurement.";
		}

		public override void ActivateRule()
		{
			// The early return stops a second activation from running the rule again and
			// subscribing TriggerRule to MachineName twice.
			if (_IsActive)
				return;

			base.ActivateRule();
			if (!_IsActive)
				return;

			FollowingMachine = GetParameterBase("FollowingMachine");
			// FollowingMachine is looked up on this rule's owner, and MachineName on the owner's
			// owner. If either is missing, the rule stays inactive and nothing is subscribed.
			ChannelMachineName = GetParameterBase(_Owner.Owner as CLElementBase, "MachineName");
			if (FollowingMachine == null || ChannelMachineName == null)
			{
				ShowActivateTerminated("Mandatory Parameter not accessible");
				_IsActive = false;
				return;
			}
			// Running once with a null sender connects to the named machine and sets the initial
			// value before the MachineName handler is attached.
			ExecuteRule(null, EventArgs.Empty);
			ChannelMachineName.ValueChanged += TriggerRule;
		}

		public override void DeactivateRule()
		{
			if (!_IsActive)
				return;

			// Removing every handler here means a deactivated rule no longer reacts to name,
			// machine or ControllingSM changes.
			if (ChannelMachineName != null)
				ChannelMachineName.ValueChanged -= TriggerRule;
			DisconnectMachine();
			base.DeactivateRule();
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			// Only a null sender or a MachineName change re-resolves the machine. Events from the
			// machine or its ControllingSM keep the current connection and only recompute the
			// value. Disconnecting first keeps the old machine's handlers from staying attached.
			if (sender == null || sender == ChannelMachineName)
			{
				DisconnectMachine();
				ConnectMachine(ChannelMachineName.Val);
			}

			if (MachineControllingSM != null)
			{
				// FollowingMachine takes the machine name only when ControllingSM references the
				// element three levels up. In that case FollowingMachine equals MachineName.
				// Otherwise, or when no machine or ControllingSM was found, it is set to the empty
				// string.
				CLElementBase cont = _Owner.Owner.Owner as CLElementBase;
				if (cont != null && cont == MachineControllingSM.Reference)
					FollowingMachine.Val = ChannelMachineName.Val;
				else
					FollowingMachine.Val = string.Empty;
			}
			else
				FollowingMachine.Val = string.Empty;

			ShowCallbackEnded();
			return true;
		}

		private void ConnectMachine(string machineName)
		{
			// The plant's FindNodeByName resolves the name. An unknown name, or a node that is not
			// a CLMachine, leaves Machine null and subscribes nothing.
			Machine = _Owner.Plant.FindNodeByName(machineName) as CLMachine;
			if (Machine != null)
			{
				Machine.Changed += TriggerRule;
				MachineControllingSM = GetParameterBase(Machine, "ControllingSM") as CLPlantReferenceParameter;
				if (MachineControllingSM != null)
					MachineControllingSM.ValueChanged += TriggerRule;
			}
		}

		private void DisconnectMachine()
		{
			if (MachineControllingSM != null)
				MachineControllingSM.ValueChanged -= TriggerRule;
			// Both fields are cleared after unsubscribing, so ExecuteRule sees no ControllingSM
			// and writes an empty FollowingMachine until ConnectMachine succeeds.
			MachineControllingSM = null;
			if (Machine != null)
				Machine.Changed -= TriggerRule;
			Machine = null;
		}
	}
}
