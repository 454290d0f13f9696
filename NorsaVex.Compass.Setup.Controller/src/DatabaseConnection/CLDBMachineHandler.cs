/*
 * Turns a machine's state setup into MachineSetupData rows and rebuilds that setup from stored
 * rows. On Save, GetMachineStateSetup builds one row per contributing controlling measurement, or
 * a single placeholder row when the machine has a ControllingSm. It then writes the result through
 * a MachineProvider. On Load, LoadMachineStateSetup fetches the data, transfers the generic
 * parameters and, unless a ControllingSm is set, rebuilds controlling measurements and their
 * limits row by row. An empty limit is stored as the InvalidValue marker and turned back into an
 * empty parameter on load.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	/// <summary>
	/// Handles loading and saving Machine data object data.
	/// </summary>
	public class CLDBMachineHandler : CLDBDefaultHandler
	{
		/// <summary>
		/// Marks an empty upper or lower limit. Save writes this exact float, and Load compares
		/// against it with ==, clearing the parameter to an empty string instead of transferring a
		/// value.
		/// </summary>
		protected const float InvalidValue = -1.0E+37F;

		public CLDBMachineHandler (CLElementBase element) : base (element)
		{
		}
		
		public override void Save (CLDBHandler parentHandler)
		{
			CLMachine machine = _Element as CLMachine;
			// Save is rejected with InvalidCastException unless the element is a CLMachine.
			if (machine == null) throw new System.InvalidCastException ("Only machines are allowed");
			MachineSetupData machineRes = new MachineSetupData();
			machineRes.MachineId = machine.NodeId;
			// Without a CMM, the name is written as an empty string and the id as -1.
			machineRes.CMMName = machine.CMM != null ? machine.CMM.NodeName : string.Empty;
			machineRes.CMMId = machine.CMM != null ? machine.CMM.NodeId : -1;
			machineRes.MachineState = GetMachineStateSetup (machine);
			machineRes.MachineState.GenericParameters = TransferGenericParameters(machineRes.MachineState.GenericParameters, _Element.ParameterList, Direction.Save);
			MachineProvider machineProvider = new MachineProvider (machine.GetNodeKey());
			machineProvider.Update (machineRes);
		}

		public override void Load (CLDBHandler parentHandler, bool fromServer)
		{
			ParticleLoad = false;
			LoadMachineStateSetup (_Element as CLMachine, _NodeKey, fromServer);
			_Element.IsLoaded = true;
		}

		public void LoadParticle (NodeKey nodeKey)
		{
			ParticleLoad = true;
			// The key is stored before loading because LoadMachineStateRow builds its fallback
			// path from _NodeKey's server and database.
			_NodeKey = nodeKey;
			LoadMachineStateSetup (_Element as CLMachine, _NodeKey, true);
			_Element.IsLoaded = true;
		}

		private MachineStateSetup GetMachineStateSetup (CLMachine machine)
		{
			MachineStateSetup msSetup = new MachineStateSetup();
			msSetup.MachineId = machine.NodeId;
			msSetup.RowDefinitions = GetMachineStateRows(machine);
			// An empty row set is stored as null rather than as an empty array. Load checks
			// RowDefinitions for null before looping.
			if (msSetup.RowDefinitions.Length == 0) msSetup.RowDefinitions = null;
			return msSetup;
		}

		private MachineStateRow[] GetMachineStateRows (CLMachine machine)
		{
			// With a ControllingSm, no real rows are written. A setup with at most one element
			// gives no rows, and a larger one gives a single placeholder row.
			if (machine.ControllingSm != null) {
				if (machine.MachineStateSetup.ElementList.Count <= 1) return new MachineStateRow[0];
				return new MachineStateRow[] {CreateDummyRow (machine)};
			}

			System.Collections.ArrayList msRowList = new System.Collections.ArrayList();
			foreach (CLControllingMeasurement contMeas in machine.MachineStateSetup.ElementList) {
				if (contMeas == null) continue;
				// Measurements with NoContribution, or with no Measurement attached, produce no
				// row. This means Range and Logic are the only kinds that reach
				// GetControllingMeasurement from here.
				if (contMeas.MeasurementType == EMeasurementLimitType.NoContribution) continue;
				if (contMeas.Measurement == null) continue;
				msRowList.Add(GetControllingMeasurement(contMeas));
			}
			return msRowList.ToArray (typeof(MachineStateRow)) as MachineStateRow[];
		}

		private static MachineStateRow CreateDummyRow (CLMachine machine)
		{
			MachineStateRow dummyRow = new MachineStateRow();
			// The placeholder row is keyed by the machine's own NodeId and setup number 1. It
			// carries only digital cells, all Off.
			dummyRow.ChannelId = machine.NodeId;
			dummyRow.SetupNumber = 1;
			dummyRow.ScalarCellDefinitions = new ScalarMachineStateCell[0];
			CLMachineStateSetup mss = machine.MachineStateSetup;
			System.Collections.Hashtable msHash = mss.GetMachineStates();
			System.Collections.ArrayList cells = new System.Collections.ArrayList();
			// Hashtable enumeration order is not defined, so the order of the placeholder's cells
			// is not fixed.
			foreach (System.Collections.DictionaryEntry item in msHash) {
				int msIndex = (int) item.Key;
				if (msIndex == 5) continue; // Reject state is currently not part of setup
				if (! mss.IsStateEnabledInSmm (msIndex)) continue; // Reject disabled states
				DigitalMachineStateCell cell = new DigitalMachineStateCell();
				cell.MachineState = msIndex;
				cell.Value = DigitalState.Off;
				cells.Add (cell);
			}
			dummyRow.LogicCellDefinitions = cells.ToArray (typeof(DigitalMachineStateCell)) as DigitalMachineStateCell[];
			return dummyRow;
		}

		private MachineStateRow GetControllingMeasurement (CLControllingMeasurement cm)
		{
			MachineStateRow msRow = new MachineStateRow();
			CLChannel ch = cm.Measurement.Owner as CLChannel;
			msRow.ChannelId = ch.NodeId;
			// SetupNumber is one-based: a measurement at index 0 is stored as 1, and
			// LoadMachineStateRow subtracts 1 to find it again.
			msRow.SetupNumber = cm.Measurement.Index + 1;
			msRow.LogicCellDefinitions = new DigitalMachineStateCell[0];
			msRow.ScalarCellDefinitions = new ScalarMachineStateCell[0];
			if (cm.MeasurementType == EMeasurementLimitType.Range) {
				return GetRangeMachineStateRow (cm, msRow);
			} else if (cm.MeasurementType == EMeasurementLimitType.Logic) {
				return GetLogicMachineStateRow (cm, msRow);
			}
			// Any limit type other than Range or Logic ends the save with an exception naming the
			// controlling measurement.
			throw new BaseException ("Unknowen MeasurementType for this controlling measurement: " + cm.NodeName);
		}

		private MachineStateRow GetRangeMachineStateRow (CLControllingMeasurement cm, MachineStateRow msRow)
		{
			System.Collections.ArrayList elementList = new System.Collections.ArrayList();
			foreach (CLMachineStateLimit limit in cm.ElementList) {
				if (limit.IsValid) {
					ScalarMachineStateCell cell = new ScalarMachineStateCell();
					// The cell is keyed by the limit's Index. Load uses that number as the
					// position in the controlling measurement's ElementList.
					cell.MachineState = limit.Index;
					CLPhysicalParameter upperLimit = limit.ParameterList [EMachineStateSetupNames.UpperLimit] as CLPhysicalParameter;
					CLPhysicalParameter lowerLimit = limit.ParameterList [EMachineStateSetupNames.LowerLimit] as CLPhysicalParameter;
					if (upperLimit == null) throw new BaseException (
						"No upper limit parameter for MachineStateLimit: " + limit.FullName);
					if (lowerLimit == null) throw new BaseException (
						"No lower limit parameter for MachineStateLimit: " + limit.FullName);
					// An empty parameter becomes InvalidValue, so an unset limit can be told apart
					// from a real numeric limit when it is loaded.
					if (upperLimit.IsEmpty) {
						cell.UpperLimit = InvalidValue;
					} else {
						cell.UpperLimit = upperLimit.F;
					}
					if (lowerLimit.IsEmpty) {
						cell.LowerLimit = InvalidValue;
					} else {
						cell.LowerLimit = lowerLimit.F;
					}

					elementList.Add (cell);
				}
			}
			msRow.ScalarCellDefinitions = elementList.ToArray (typeof(ScalarMachineStateCell)) as ScalarMachineStateCell[];
			return msRow;
		}

		private MachineStateRow GetLogicMachineStateRow (CLControllingMeasurement cm, MachineStateRow msRow)
		{
			System.Collections.ArrayList elementList = new System.Collections.ArrayList();
			foreach (CLMachineStateLimit limit in cm.ElementList) {
				if (limit.IsValid) {
					DigitalMachineStateCell cell = new DigitalMachineStateCell();
					cell.MachineState = limit.Index;
					// The LogicState parameter must exist and be a lookup parameter; otherwise the
					// save fails with the limit's full name.
					if (! (limit.ParameterList[EOtherParameterNames.LogicState] is CLLookupParameter)) throw new BaseException (
						"No LogicState parameter for MachineStateLimit: " + limit.FullName);
					cell.Value = TransferValue(cell.Value, limit, EOtherParameterNames.LogicState, Direction.Save);
					elementList.Add (cell);
				}
			}
			msRow.LogicCellDefinitions = elementList.ToArray (typeof(DigitalMachineStateCell)) as DigitalMachineStateCell[];
			return msRow;
		}
		
		private void LoadMachineStateSetup (CLMachine machine, NodeKey nodeKey, bool fromServer)
		{
			MachineProvider machineProvider = new MachineProvider (nodeKey);
			// Unlike the Imex handler, this always issues the request, even if data may already be
			// loaded.
			machineProvider.DoSRequest (fromServer);
			MachineSetupData machineData = machineProvider.Machine;
			if (machineData.MachineState != null) machineData.MachineState.GenericParameters = TransferGenericParameters(machineData.MachineState.GenericParameters, _Element.ParameterList, Direction.Load);

			// With a ControllingSm, only the generic parameters are loaded. The placeholder row
			// that Save wrote is never read back.
			if (machine.ControllingSm != null) return;
			
			// Loop machine state rows
			if (machineData.MachineState != null && machineData.MachineState.RowDefinitions != null) {
				foreach (MachineStateRow msRow in machineData.MachineState.RowDefinitions) {
					LoadMachineStateRow(machine, msRow);
				}
			}
		}

		private void LoadMachineStateRow (CLMachine machine, MachineStateRow msRow)
		{
			// The channel is first looked up in the machine's own tree. If it is not found, the
			// primary measurement is loaded separately from a path built from the current key's
			// server and database plus the row's channel id and setup number.
			CLChannel channel = _Element.FindNodeById(msRow.ChannelId) as CLChannel;
			CLPrimaryMeasurement primMeas;
			if (channel != null) {
				primMeas = channel.ElementList[msRow.SetupNumber - 1] as CLPrimaryMeasurement;
			} else {
				string path = string.Format("{0}/{1}/{2}/{3}/{4}", _NodeKey.Server, _NodeKey.Database, msRow.ChannelId, 8, msRow.SetupNumber);
				NodeKey fromNodeKey = new NodeKey(GlobalSettings.SetupApplicationId, path);
				CLDBElementLoader loader = new CLDBElementLoader (null);
				primMeas = loader.LoadNodeS (fromNodeKey) as CLPrimaryMeasurement;
			}
			// A row whose measurement cannot be found is skipped without an error.
			if (primMeas == null) return;
			CLControllingMeasurement contMeas = Compass.Setup.DataModel.CLControllingMeasurement.Create(primMeas);
			// A new controlling measurement is added for each loaded row, so loading twice into
			// the same machine adds the rows again.
			machine.MachineStateSetup.Add(contMeas);
			contMeas.IsLoaded = true;
			if (contMeas.MeasurementType == EMeasurementLimitType.Range) {
				if (msRow.ScalarCellDefinitions == null) return;
				for (int i = 0; i < msRow.ScalarCellDefinitions.Length; i++) {
					ScalarMachineStateCell cell = msRow.ScalarCellDefinitions [i];
					// Find limit with corresponding msIndex:
					CLMachineStateLimit limit = contMeas.ElementList [cell.MachineState] as CLMachineStateLimit;
					CLPhysicalParameter upperLimit = limit.ParameterList [EMachineStateSetupNames.UpperLimit] as CLPhysicalParameter;
					CLPhysicalParameter lowerLimit = limit.ParameterList [EMachineStateSetupNames.LowerLimit] as CLPhysicalParameter;
					if (upperLimit == null) throw new BaseException (
						"No upper limit parameter for MachineStateLimit: " + limit.FullName);
					if (lowerLimit == null) throw new BaseException (
						"No lower limit parameter for MachineStateLimit: " + limit.FullName);
					// The stored marker clears the parameter; any other value is transferred into
					// the limit.
					if (cell.UpperLimit == InvalidValue) {
						upperLimit.Val = string.Empty;
					} else {
						cell.UpperLimit = TransferValue(cell.UpperLimit, limit, EOtherParameterNames.UpperLimit, Direction.Load);
					}
					if (cell.LowerLimit == InvalidValue) {
						lowerLimit.Val = string.Empty;
					} else {
						cell.LowerLimit = TransferValue(cell.LowerLimit, limit, EOtherParameterNames.LowerLimit, Direction.Load);
					}
				}
			} else if (contMeas.MeasurementType == EMeasurementLimitType.Logic) {
				if (msRow.LogicCellDefinitions == null) return;
				for (int i = 0; i < msRow.LogicCellDefinitions.Length; i++) {
					DigitalMachineStateCell cell = msRow.LogicCellDefinitions [i];
					// Find limit with corresponding msIndex:
					CLMachineStateLimit limit = contMeas.ElementList [cell.MachineState] as CLMachineStateLimit;
					cell.Value = TransferValue(cell.Value, limit, EOtherParameterNames.LogicState, Direction.Load);
				}
			}
		}

		/// <summary>Transfer a value from database to XML for a parameter contained in this object.
		/// </summary>
		protected CompassSimulator.DigitalState TransferValue (CompassSimulator.DigitalState dbValue, CLElementBase elem, System.Enum parameterName, Direction direction)
		{
			System.Enum tmpDbValue = (System.Enum) dbValue;
			// The DigitalState is boxed as an Enum so the general base TransferValue can handle
			// it.
			tmpDbValue = base.TransferValue(tmpDbValue, elem, parameterName, direction);
			// Only Save takes the base result. On Load, the base result is discarded and the input
			// value is returned unchanged.
			if (direction == Direction.Save) dbValue = (DigitalState) tmpDbValue;
			return dbValue; 
		}
	}
}
