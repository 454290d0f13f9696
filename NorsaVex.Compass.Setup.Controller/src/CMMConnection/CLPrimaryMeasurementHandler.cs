/*
 * Builds the XML configuration fragments for one primary measurement: input blocks, register table
 * entries and processing sequences, all written to a CLCMMConfig stream. A handler wraps one
 * CLPrimaryMeasurement, and the static entry points create a handler for each primary measurement
 * in a machine state, then call its instance methods. SMM channels get either standard OPC input
 * blocks or packet-based fast input blocks, while VIM channels always get packet-based blocks.
 * GetAlarmsToOutput picks the alarm state parameters, and the input blocks, register table and
 * sequences all use that same choice. Elements are opened with StartTag and closed with EndTag in
 * nested order. Block IDs come from stream.FindIdOfObject for the measurement or alarm parameter
 * involved.
 */
using System;
using System.Collections;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
	/// <summary>
	/// The only instance state is the wrapped measurement. The parameterless constructor leaves it
	/// null, and most methods dereference Measurement without a check, so it must be set before any
	/// output method is called.
	/// </summary>
	public class CLPrimaryMeasurementHandler : CLMeasurementHandler
	{
		/// <summary>
		/// Numeric format for alarm limit, hysteresis and delay values, with at most five
		/// significant digits; for example 1234.567 is written as "1234.6".
		/// </summary>
		private const string AlarmValueFormat = "G5";

		#region Property Definitions

		protected CLPrimaryMeasurement _Measurement = null;

		#endregion

		#region Constructors

		public CLPrimaryMeasurementHandler()
		{
		}

		public CLPrimaryMeasurementHandler(CLPrimaryMeasurement member)
		{
			_Measurement = member;
		}

		#endregion

		#region Private Methods

		public CLPrimaryMeasurement Measurement
		{
			get
			{
				return _Measurement;
			}
			set
			{
				_Measurement = value;
			}
		}

		/// <summary>
		/// A parameter is output when it exists and its boolean switch is either missing or set. A
		/// missing switch therefore counts as enabled.
		/// </summary>
		bool IsToOutput(Enum parameterName, Enum conditionalParameterName)
		{
			return Measurement.ParameterList[parameterName] != null 
				&& (Measurement.ParameterList[conditionalParameterName] == null || Measurement.ParameterList[conditionalParameterName].B);
		}

		/// <summary>
		/// If the switch is missing or is not an integer parameter, the alarm is output. Otherwise
		/// at least one bit in the mask must be set: with AlarmModeIdx 0x0100, mask 0xff gives
		/// false and mask 0xff00 gives true.
		/// </summary>
		bool IsToOutput(Enum parameterName, Enum conditionalParameterName, int bitmask)
		{
			if (Measurement.ParameterList[parameterName] == null)
				return false;

			CLIntegerParameter conditionalParameter = Measurement.ParameterList[conditionalParameterName] as CLIntegerParameter;
			if (conditionalParameter == null)
				return true;
			return (conditionalParameter.I & bitmask) != 0;
		}

		/// <summary>
		/// Returns the alarms in a fixed order: RPM high, speed high, RPM low, speed low. Alarms
		/// whose parameter is missing or whose switch is off are left out, so the array can be
		/// empty.
		/// </summary>
		CLParameterBase[] GetAlarmsToOutput()
		{
			// fetches the list of alarms to output from the current height anticipation setting.

			ArrayList tempAlarmList = new ArrayList();
			// With varying-speed handling only the two high alarms are considered. The low byte of
			// AlarmModeIdx enables RPM high and the high byte enables speed high.
			if (Measurement.MeasurementFlags(EMeasurementFlags.HandleVaryingSpeed))
			{
				if (IsToOutput(EMeasurementParameterNames.RPMHigh_State, EMachineStateParameterNames.AlarmModeIdx, 0xff))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.RPMHigh_State]);

				if (IsToOutput(EMeasurementParameterNames.SpeedHigh_State, EMachineStateParameterNames.AlarmModeIdx, 0xff00))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.SpeedHigh_State]);
			}
			else
			{
				// old algorithm
				if (IsToOutput(EMeasurementParameterNames.RPMHigh_State, EMeasurementParameterNames.BasicHighOn))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.RPMHigh_State]);

				if (IsToOutput(EMeasurementParameterNames.SpeedHigh_State, EMeasurementParameterNames.Spd_HighOn))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.SpeedHigh_State]);

				if (IsToOutput(EMeasurementParameterNames.RPMLow_State, EMeasurementParameterNames.BasicLowOn))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.RPMLow_State]);

				if (IsToOutput(EMeasurementParameterNames.SpeedLow_State, EMeasurementParameterNames.Spd_LowOn))
					tempAlarmList.Add(Measurement.ParameterList[EMeasurementParameterNames.SpeedLow_State]);
			}
			CLParameterBase[] targetCollection;
			targetCollection = (CLParameterBase[])tempAlarmList.ToArray(typeof(CLParameterBase));
			return targetCollection;
		}

		#endregion

		#region SM Output Methods

		/// <summary>
		/// Walks channel, then SMM module, then VC6000, and writes nothing but an error if any link
		/// is missing. It writes the input block for the measurement value first, then one block
		/// for each selected alarm.
		/// </summary>
		public void OutputSMInputBlock(CLCMMConfig stream, bool useFast)
		{
			CLChannel channel = null;
			CLModule module = null;
			CLVC6000 vc6000 = null;

			channel = Measurement.Owner as CLChannel;
			if (channel != null)
				module = channel.Owner as CLSMM;
			if (module != null)
				vc6000 = module.Owner as CLVC6000;

			if (channel == null || module == null || vc6000 == null)
			{
				stream.AddError("Measurement can not access its owner objects");
				return;
			}

			string id = module.ApplicationId;
			string deviceName = module.ParameterList[ESMMParameterNames.DeviceType].Val;
			CLPacketID packetID = null;
			CLParameterBase parameter = Measurement.ParameterList[ESMMParameterNames.Measurement];
			// A fast block is used only when fast mode is requested, the parameter has an OPC URL
			// and the packet file yields a packet ID for the module's application ID, device type
			// and URL. A null packet ID falls back to the OPC block.
			if (useFast && !string.IsNullOrEmpty(parameter.OPCUrl))
			{
				// find out the packet position
				packetID = CLPacketFileProvider.GetPacketID(id, deviceName, parameter.OPCUrl);
			}
			if (packetID == null)
			{
				// use standard OPC input block
				OutputParameterInputBlock(stream, parameter.Name);
			}
			else
			{
				// output a *fast* input block
				OutputFastInputBlock(stream, parameter.Name, packetID);
			}

			// while we're at it output the alarm states

			// fetch a list of alarms
			CLParameterBase[] alarms = GetAlarmsToOutput();

			// output them
			foreach (CLParameterBase alarm in alarms)
			{
				// Reset for each alarm so that a packet ID found for the measurement or an earlier
				// alarm is not reused when fast mode is off or this alarm has no URL.
				packetID = null;
				if (useFast && !string.IsNullOrEmpty(alarm.OPCUrl))
				{
					// find out the packet position
					packetID = CLPacketFileProvider.GetPacketID(id, deviceName, alarm.OPCUrl);
				}
				if (packetID == null)
				{
					// use standard OPC input block
					OutputParameterInputBlock(stream, alarm.Name);
				}
				else
				{
					// output a *fast* input block
					OutputFastInputBlock(stream, alarm.Name, packetID);
				}
			}
		}

		#endregion

		#region VIM Output Methods

		/// <summary>
		/// VIM channels have no OPC fallback: the packet ID must come from the measurement
		/// parameter's OPC tag. A missing ID, or one of type None, records an error and writes no
		/// block.
		/// </summary>
		public void OutputVimInputBlock(CLCMMConfig stream)
		{
			CLChannel channel = null;
			CLModule module = null;

			channel = Measurement.Owner as CLChannel;
			if (channel != null)
				module = channel.Owner as CLVim;

			if (channel == null || module == null)
			{
				stream.AddError("Measurement can not access its owner objects");
				return;
			}

			int id = stream.FindIdOfObject(Measurement);
			CLParameterBase parameter = Measurement.ParameterList[EVimParameterNames.Measurement];
			CLPacketID packetID = parameter.OPCTag.PacketID;
			if (packetID == null || packetID.PacketType == EPacketType.None)
			{
				stream.AddError(string.Format("No valid PacketID in Parameter '{0}'", parameter.FullName));
				return;
			}

			// Value packets become scalar input blocks that also carry the device update rate. Any
			// other packet type becomes a discrete block without an update rate.
			bool isScalar	= (packetID.PacketType == EPacketType.Value);
			if (isScalar)
				stream.StartTag("ScalarInputBlock", "ID", id.ToString());
			else
				stream.StartTag("DiscreteInputBlock", "ID", id.ToString());

			stream.AddTag("Alias", string.Format("Measurement '{0}\\{1}'", channel.Machine.NodeName, Measurement.FullName));

			int position = packetID.PacketPosition;
			// For peak acceleration the packet position is shifted by the chosen lookup. "Peak"
			// adds 8 and "Peak-Peak" adds 16, so a base position of 40 becomes 48 or 56; any other
			// lookup keeps the base position.
			if (Measurement.MeasurementType == EPrimaryMeasurementType.PeakAcceleration)
			{
				CLLookupParameter p = Measurement.ParameterList[EMeasurementParameterNames.MeasurementType] as CLLookupParameter;
				if (p != null)
				{
					switch (p.LookupId)
					{
						case "Peak":
							position += 8;
							break;
						case "Peak-Peak":
							position += 16;
							break;
					}
				}
			}
			stream.AddTag("PacketPosition", position.ToString());

			stream.AddTag("ValueType", FindInputValueType(Measurement));

			if (isScalar)
				OutputDeviceUpdateRate(stream, Measurement);

			stream.EndTag();
		}

		#endregion

		#region Generic helper methods

		/// <summary>
		/// Assumes the channel, SMM and VC6000 ownership chain that OutputSMInputBlock has already
		/// checked. The OPC server comes from the VC6000's owner and the device name from the SMM.
		/// </summary>
		void OutputParameterInputBlock(CLCMMConfig stream, string parameterName)
		{
			CLSMM module = (Measurement.Owner as CLChannel).Owner as CLSMM;
			CLVC6000 vc6000 = module.Owner as CLVC6000;
			CLParameterBase parameter = Measurement.ParameterList[parameterName];
			string url = "";
			string server = (vc6000.Owner as CLElementBase).ParameterList.Contents(EOPCServerParameterNames.Server, null);
			string device = module.ParameterList.Contents(ESMMParameterNames.DeviceName, null);

			// A missing server, device name or parameter only records an error. The block is still
			// written, with an empty URL.
			if (server == null || server.Length == 0 ||
				device == null || device.Length == 0)
			{
				stream.AddError(
					string.Format("Mandatory parameter '{0}' or '{1}' for element 'URL' nonexisting or empty",
					EOPCServerParameterNames.Server.ToString(),
					ESMMParameterNames.DeviceName.ToString()));
			}
			else if (parameter == null)
			{
				stream.AddError(
					string.Format("Mandatory parameter '{0}' for element 'URL' nonexisting or empty",
					parameterName));
			}
			else
			{
				url = string.Format(CLCMMConfig.ParameterOPCUrlFormat, server, device, parameter.BlockName, parameter.BlockNumber, parameter.OPCParam);
			}

			int id;
			// The measurement value is keyed by the measurement object and alarms by their own
			// parameter. The fast input block and the register table use the same split.
			if (parameter != null && parameter.Name == EMeasurementParameterNames.Measurement.ToString())
				id = stream.FindIdOfObject(Measurement);
			else
				id = stream.FindIdOfObject(parameter);
			stream.StartTag("OPCInputBlock", "ID", id.ToString());
			stream.AddTag("URL", url);
			stream.AddTag("ValueType", FindInputValueType(Measurement));

			// A DeltaFilter deadband applies only to the measurement value, and not to RatioDC,
			// RelayState or BaseBipolarDC types. Alarm states and those types get a fixed deadband
			// of "0".
			if (parameter != null && parameter.Name == EMeasurementParameterNames.Measurement.ToString()
				&& (Measurement.MeasurementType != EPrimaryMeasurementType.RatioDC)
				&& (Measurement.MeasurementType != EPrimaryMeasurementType.RelayState)
				&& (Measurement.MeasurementType != EPrimaryMeasurementType.BaseBipolarDC))
				stream.AddParameter(Measurement, EMeasurementParameterNames.DeltaFilter, "Deadband", 1d, true, "0");
			else
				stream.AddTag("Deadband", "0");

			OutputDeviceUpdateRate(stream, Measurement);
			stream.EndTag();
		}

		/// <summary>
		/// Writes a packet-based block at the packet's position. A null packet ID or a missing
		/// parameter records an error and writes nothing.
		/// </summary>
		void OutputFastInputBlock(CLCMMConfig stream, string parameterName, CLPacketID packetID)
		{
			if (packetID == null)
			{
				stream.AddError("Mandatory PacketID for element '*InputBlock' is null");
				return;
			}

			CLChannel channel = Measurement.Owner as CLChannel;
			CLModule module = channel.Owner as CLSMM;

			bool isMeasurement	= (parameterName == EMeasurementParameterNames.Measurement.ToString());
			bool isScalar		= (packetID.PacketType == EPacketType.Value);

			CLParameterBase parameter = Measurement.ParameterList[parameterName];
			if (parameter == null)
			{
				stream.AddError(string.Format("Mandatory parameter '{0}' for element '*InputBlock' nonexisting", parameterName));
				return;
			}

			int id = isMeasurement ? stream.FindIdOfObject(Measurement) : stream.FindIdOfObject(parameter);

			string url = "";
			string device = module.ParameterList.Contents(ESMMParameterNames.DeviceName, null);
			if (!string.IsNullOrEmpty(device))
			{
				// Argument 0 is not referenced by the format. With device "D1", block "AI", number
				// 3 and parameter "PV" the suffix is " [D1/AI3/PV]", and it is left empty when no
				// device name is set.
				url = string.Format(" [{1}/{2}{3}/{4}]", "", device, parameter.BlockName, parameter.BlockNumber, parameter.OPCParam);
			}

			if (isScalar)
				stream.StartTag("ScalarInputBlock", "ID", id.ToString());
			else
				stream.StartTag("DiscreteInputBlock", "ID", id.ToString());
			// "..." stands in for the node name when the channel has no machine.
			stream.AddTag("Alias", string.Format("Measurement '{0}\\{1}'", channel.Machine?.NodeName ?? "...", Measurement.FullName) + url);

			stream.AddTag("PacketPosition", packetID.PacketPosition.ToString());
			stream.AddTag("ValueType", FindInputValueType(Measurement));

			if (isScalar)
				OutputDeviceUpdateRate(stream, Measurement);

			stream.EndTag();
		}

		#endregion

		#region Outputters

		/// <summary>
		/// Measurements that are not primary measurements are skipped, and each primary one gets
		/// its own short-lived handler.
		/// </summary>
		public static void OutputRegisterTable(CLCMMConfig stream, CLMachineHandler.HandlerMachineState state)
		{
			foreach (CLMachineHandler.HandlerMeasurement handler in state.Measurements)
			{
				CLPrimaryMeasurement m = handler.Measurement as CLPrimaryMeasurement;
				if (m == null) continue;
				CLPrimaryMeasurementHandler h = new CLPrimaryMeasurementHandler(m);
				h.OutputRegisterTable(stream);
			}
		}

		/// <summary>
		/// Ratio measurements are listed even when inactive or hidden, while other kinds must be
		/// active and visible. Status measurements are never listed.
		/// </summary>
		public void OutputRegisterTable(CLCMMConfig stream)
		{
			if (Measurement.MeasurementKind != EMeasurementKind.Ratio)
			{
				if (!Measurement.Active || !Measurement.ResVisible || !Measurement.HierVisible)
					return;
			}

			if (Measurement.MeasurementKind == EMeasurementKind.Status)
				return;

			// The same table is reused for every entry; both keys are overwritten before each
			// AddTag call.
			Hashtable itemHash = new Hashtable(2);
			int id = stream.FindIdOfObject(Measurement);
			{
				// One register block is enough
				itemHash["BlockID"] = id.ToString();
				itemHash["RegisterID"] = id.ToString();
				stream.AddTag("IDItem", itemHash);
			}

			// Alarm register entries are added only on SMM channels, matching the alarm sequences
			// in OutputProcessingSequence.
			if (!(Measurement.Channel.Owner is CLSMM))
				return;

			// do the same for the alarms
			foreach (CLParameterBase param in GetAlarmsToOutput())
			{
				id = stream.FindIdOfObject(param);
				// One register block is enough
				itemHash["BlockID"] = id.ToString();
				itemHash["RegisterID"] = id.ToString();
				stream.AddTag("IDItem", itemHash);
			}
		}

		/// <summary>
		/// Writes nothing when the state is null or has no measurements. Otherwise it writes one
		/// MachineApplication for machine state 8, containing a processing sequence for each
		/// primary measurement.
		/// </summary>
		public static void OutputMachineApplication(CLCMMConfig stream, CLMachineHandler.HandlerMachineState state)
		{
			if (state == null || state.Measurements.Count == 0)
				return;

			int id = stream.FindIdOfObject(null);
			System.Collections.Hashtable head = new System.Collections.Hashtable(3);
			head.Add("ID", id.ToString());
			head.Add("MachineState", 8);
			head.Add("Always", "true");

			stream.StartTag("MachineApplication", head);

			CLMachine machine = null;
			// The alias uses the first machine found among the measurements' channels, or an empty
			// name if none has one.
			foreach (CLMachineHandler.HandlerMeasurement handler in state.Measurements)
			{
				machine = (handler.Measurement.Owner as CLChannel).Machine;
				if (machine != null)
					break;
			}

			stream.AddTag("Alias", string.Format("Machine '{0}' State 8 (Primary)", machine != null ? machine.NodeName : string.Empty));
			stream.StartTag("ProcessingSequenceList");

			foreach (CLMachineHandler.HandlerMeasurement handler in state.Measurements)
			{
				CLPrimaryMeasurement m = handler.Measurement as CLPrimaryMeasurement;
				if (m == null) continue;

				CLPrimaryMeasurementHandler ph = new CLPrimaryMeasurementHandler(m);
				ph.OutputProcessingSequence(stream);
			}

			// The first EndTag closes ProcessingSequenceList and the second closes
			// MachineApplication.
			stream.EndTag();
			stream.EndTag();
		}

		/// <summary>
		/// Unlike the register table, every kind, ratio included, is skipped when inactive or
		/// hidden. Kinds other than scalar and discrete get an empty ProcessBlockList.
		/// </summary>
		public void OutputProcessingSequence(CLCMMConfig stream)
		{
			if (!Measurement.Active || !Measurement.ResVisible || !Measurement.HierVisible)
				return;
			stream.StartTag("ProcessingSequence", "ID", stream.FindIdOfObject(null).ToString());
			stream.AddTag("Alias", string.Format("Measurement '{0}\\{1}'", (Measurement.Owner as CLChannel)?.Machine?.NodeName ?? "...", Measurement.FullName));

			switch (Measurement.MeasurementKind)
			{
				case EMeasurementKind.Scalar:
					OutputScalarSequence(stream);

					// Alarm sequences follow the scalar sequence only on SMM channels.
					if ((Measurement.Channel.Owner as CLSMM) != null)
					{
						// do the same for the alarms
						foreach (CLParameterBase param in GetAlarmsToOutput())
						{
							OutputAlarmSequence(stream, param);
						}
					}
					break;

				case EMeasurementKind.Discrete:
					OutputDiscreteSequence(stream);
					break;

				default:
					stream.AddTag("ProcessBlockList");
					break;
			}

			stream.EndTag();
		}

		/// <summary>
		/// On VIM modules the chain is scaling block, then primary monitor with alarm limits. On
		/// other modules it is a ScalarMonitor with a deadband. Both chains end in a value output
		/// block fed by the last block's output ID.
		/// </summary>
		private void OutputScalarSequence(CLCMMConfig stream)
		{
			int id = stream.FindIdOfObject(Measurement);
			CLChannel channel = Measurement is CLPrimaryMeasurement ? Measurement.Owner as CLChannel : Measurement.Owner.Owner as CLChannel;
			CLElementBase module = channel?.Owner as CLModule;

			if (channel == null || module == null)
			{
				stream.AddError(string.Format("Measurement {0} could not find its owner elements", Measurement.FullName));
				return;
			}

			stream.StartTag("ProcessBlockList");

			int nextId;

			if (module is CLVim)
			{
				nextId = OutputScalingBlock(stream, Measurement, id);
				nextId = this.OutputPrimaryMonitor(stream, nextId);
			}
			else
			{
				// destId starts as the measurement value parameter's ID and is passed by
				// reference. Whatever it holds afterwards becomes the source of the value output
				// block.
				int destId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.Measurement]);
				int ignoreRegisterId = -1;

				OutputMonitorBoilerplate(stream, id, "ScalarMonitor", ref destId, ref ignoreRegisterId, null);
				stream.AddParameter(Measurement, EMeasurementParameterNames.DeltaFilter, "DeadbandAbsolute", 1d);
				// Closes the element left open after OutputMonitorBoilerplate, so the deadband is
				// written inside it; the ProcessBlockList opened above is closed separately below.
				stream.EndTag();

				nextId = destId;
			}

			OutputValueOutputBlock(stream, nextId);

			stream.EndTag();
		}

		/// <summary>
		/// Chain: discrete monitor, then a relay converter for relay state measurements only, then
		/// a value output block. Each block's returned ID is the source of the next one.
		/// </summary>
		void OutputDiscreteSequence(CLCMMConfig stream)
		{
			string name = Measurement.NodeKey;

			int id = stream.FindIdOfObject(Measurement);
			CLChannel channel = Measurement is CLPrimaryMeasurement ? Measurement.Owner as CLChannel : Measurement.Owner.Owner as CLChannel;
			CLElementBase module = channel?.Owner as CLModule;

			if (channel == null || module == null)
			{
				stream.AddError(string.Format("Measurement {0} could not find its owner elements", Measurement.FullName));
				return;
			}

			if (!(module is CLVim) && module is CLSMM)
				CLCMMHandler.UseFastPrimaries(module.Owner as CLVC6000, module as CLSMM);

			stream.StartTag("ProcessBlockList");

			// Read before any blocks are written; it is passed with the node key to the final
			// value output block.
			string calculationHierarchyEnd = FindInputValueType(Measurement);

			int nextId;

			// New destination id is the source id for the next block
			nextId = OutputDiscreteMonitor(stream, Measurement, id);
			if (Measurement.MeasurementType == EPrimaryMeasurementType.RelayState)
				nextId = OutputRelayConverter(stream, Measurement, nextId, true);

			OutputValueOutputBlock(stream, nextId, calculationHierarchyEnd, name);

			stream.EndTag();
		}

		/// <summary>
		/// Chain: an alarm converter whose type is derived from the parameter name, feeding an
		/// alarm output block.
		/// </summary>
		private void OutputAlarmSequence(
			CLCMMConfig stream,
			CLParameterBase parameter // standard: RPM_High
			)
		{
			stream.StartTag("ProcessBlockList");

			// Sequence: Alarm Converter -> Alarm Output

			int sourceId = stream.FindIdOfObject(parameter);
			EAlarmType alarmType = GuessAlarmType(parameter.Name);
			int nextId = OutputAlarmConverter(stream, alarmType, sourceId);

			// outputs to the input of the alarm state output block
			OutputAlarmOutputBlock(stream, nextId);

			stream.EndTag();
		}

		/// <summary>
		/// signalId starts as the measurement value parameter's ID and is returned as the monitor's
		/// output. nextId, which starts at 0, is the input for the alarm output block.
		/// </summary>
		private int OutputPrimaryMonitor(CLCMMConfig stream, int id)
		{
			int signalId = stream.FindIdOfObject(Measurement.ParameterList[EMeasurementParameterNames.Measurement]);

			int nextId = 0;

			OutputMonitorBoilerplate(stream, id, "PrimaryMonitor", ref signalId, ref nextId, null);

			stream.AddParameter(Measurement, EMeasurementParameterNames.DeltaFilter, "DeadbandAbsolute", 1d);

			bool outputAlarmBlock = false;
			stream.StartTag("AlarmLimits");
			// OutputPrimaryLimit returns true for each alarm, so an alarm output block is written
			// exactly when at least one alarm was selected.
			foreach (CLParameterBase param in GetAlarmsToOutput())
				outputAlarmBlock |= OutputPrimaryLimit(stream, param);
			stream.EndTag();

			// Closes the monitor element left open after OutputMonitorBoilerplate, after its
			// AlarmLimits child.
			stream.EndTag();

			if (outputAlarmBlock)
				OutputAlarmOutputBlock(stream, nextId);

			return signalId; // this is the output
		}

		/// <summary>
		/// Removing "_State" gives the name prefix: "RPMHigh_State" looks up "RPMHigh_LimitValue"
		/// and "RPMHigh_LimitDelay". High and UpperPrimaryRelayNC types read Hysteresis_High, and
		/// all other types read Hysteresis_Low.
		/// </summary>
		bool OutputPrimaryLimit(CLCMMConfig stream, CLParameterBase param)
		{
			EAlarmType alarmType = GuessAlarmType(param.Name);
			bool rb = (alarmType == EAlarmType.High) || (alarmType == EAlarmType.UpperPrimaryRelayNC);
			string paramPrefix = param.Name.Replace("_State", "");

			// A missing limit or hysteresis parameter leaves that entry null. A missing delay
			// defaults to 1, and the delay is multiplied by 1000, so 2.5 is written as "2500".
			Hashtable limit = new Hashtable()
			{
				{ "Type", alarmType },
				{ "Limit", Measurement.ParameterList[paramPrefix + "_LimitValue"]?.D.ToString(AlarmValueFormat, stream.ConfigFormat) },
				{ "Hyst", Measurement.ParameterList["Hysteresis_" + (rb ? "High" : "Low")]?.D.ToString(AlarmValueFormat, stream.ConfigFormat) },
				{ "Delay", ((Measurement.ParameterList[paramPrefix + "_LimitDelay"]?.D ?? 1) * 1000).ToString(AlarmValueFormat, stream.ConfigFormat) }
			};
			stream.AddTag("AlarmLimit", limit);
			return true;
		}

        /// <summary>
        /// Passes this handler's measurement to the base class helper; OutputAlarmOutputBlock below
        /// does the same for alarm outputs.
        /// </summary>
        public void OutputValueOutputBlock(CLCMMConfig stream, int destId)
        {
            CLMeasurementHandler.OutputValueOutputBlock(stream, Measurement, destId);
        }

        public void OutputAlarmOutputBlock(CLCMMConfig stream, int destId)
        {
			CLMeasurementHandler.OutputAlarmOutputBlock(stream, Measurement, destId);
        }

		#endregion
	}
}
