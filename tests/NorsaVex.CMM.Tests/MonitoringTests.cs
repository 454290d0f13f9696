/*
 * Tests a scalar alarm detector and a machine state detector, each run alone in a one-block
 * sequence on a fresh machine monitor. Ports builds port lists bound to register IDs, and Run
 * configures and activates the sequence. Feed writes a valid scalar into an input register,
 * executes the sequence, and then resets the registers' change state so the next feed starts
 * fresh.
 */
using NorsaVex.CMM.AlarmDetector;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.MachineStateDetector;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Processing;
using NorsaVex.CMM.Values;
using Xunit;

namespace NorsaVex.CMM.Tests
{
    public class MonitoringTests
    {
        private static KPortList Ports(params int[] ids)
        {
            var list = new KPortList();
            // Each port carries only its register ID.
            foreach (int id in ids) list.Add(new KPort { RegisterID = id });
            return list;
        }

        /// <summary>A machine monitor running one sequence as its machine application would.</summary>
        private static KProcessingSequence Run(KMachineMonitor monitor, KBaseProcessingBlock block)
        {
            var sequence = new KProcessingSequence();
            sequence.ProcessBlockList.Add(block);
            // Configure must succeed before Activate; both are asserted so setup failures show
            // here.
            Assert.True(sequence.Configure(monitor));
            Assert.True(sequence.Activate(KTimestamp.UtcNow));
            return sequence;
        }

        private static void Feed(KMachineMonitor monitor, KProcessingSequence sequence, int register, double value)
        {
            monitor.ValueRegisters[register].MeasurementValue = new KScalarValue { NumericValue = value, ValueCode = EValueCode.Valid };
            sequence.Execute();
            // Resets the change flags, so each Feed starts from unchanged registers.
            monitor.ValueRegisters.SetUnchanged();
        }

        [Fact]
        public void ScalarAlarmDetectorRaisesAndClearsLevelsAndIgnoresJitter()
        {
            var monitor = new KMachineMonitor();
            var detector = new KScalarAlarmDetector
            {
                Inputs = Ports(1),
                Outputs = Ports(2),
                AlarmLimit = new KAlarmLimit { AlertHigh = 5, DangerHigh = 8 }
            };
            var sequence = Run(monitor, detector);
            // Reads the detector's output from register 2, bound through Ports(2).
            KAlarmValue Alarm() => (KAlarmValue)monitor.ValueRegisters[2].MeasurementValue;

            Feed(monitor, sequence, 1, 4.0);
            Assert.True(Alarm().None);
            Feed(monitor, sequence, 1, 6.0);
            Assert.Equal(EAlarmLevel.AlertHigh, Alarm().AlarmLevel);
            // 9 lies above both limits (alert 5, danger 8), so both flags are set together.
            Feed(monitor, sequence, 1, 9.0);
            Assert.Equal(EAlarmLevel.AlertHigh | EAlarmLevel.DangerHigh, Alarm().AlarmLevel);
            // 4.999 is below the alert limit of 5, so the alarm clears.
            Feed(monitor, sequence, 1, 4.999);
            Assert.True(Alarm().None);
            // Within 0.2 % of the last value: filtered as jitter, the alarm stays cleared.
            Feed(monitor, sequence, 1, 5.005);
            // 5.005 differs from 4.999 by 0.006, about 0.12 %, which is under the 0.2 % band, so
            // it is ignored even though it crosses 5.
            Assert.True(Alarm().None);
            // 5.2 differs from 4.999 by about 4 %, so it passes the filter and raises the alert.
            Feed(monitor, sequence, 1, 5.2);
            Assert.True(Alarm().AlertHigh);
        }

        [Fact]
        public void MachineStateDetectorSwitchesStateFromItsInput()
        {
            var monitor = new KMachineMonitor();
            // Each state holds while register 10 lies between low and high.
            KMachineState State(int id, double low, double high) => new KMachineState
            {
                MachineState = id,
                MachineStateName = "S" + id,
                InputLimits = new KMachineStateInput[] { new KPhysicalLimit { InputRegisterID = 10, LowerLimit = low, UpperLimit = high } }
            };
            var detector = new KMachineStateDetector
            {
                Inputs = Ports(10),
                Outputs = Ports(20),
                MachineStateList = new[] { State(1, 1, 100), State(3, 100, 1e37) }
            };
            var sequence = Run(monitor, detector);

            // 50 lies in state 1's range.
            Feed(monitor, sequence, 10, 50);
            Assert.Equal(1, monitor.CurrentState);
            // 1500 lies in state 3's range. The detector also writes that state to its output
            // register 20.
            Feed(monitor, sequence, 10, 1500);
            Assert.Equal(3, monitor.CurrentState);
            Assert.Equal(3, ((KMachineStateValue)monitor.ValueRegisters[20].MeasurementValue).MachineStateValue);
            // No state holds: "Otherwise".
            Feed(monitor, sequence, 10, 0);
            // 0 is below state 1's lower limit of 1, so neither state holds.
            Assert.Equal((int)EMachineState.Otherwise, monitor.CurrentState);
        }
    }
}
