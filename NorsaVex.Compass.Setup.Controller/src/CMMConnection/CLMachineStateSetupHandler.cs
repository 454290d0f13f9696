/*
 * Builds the machine-state detector application that a CMM uses to tell which state a machine is
 * in. With a controlling SM, the detector reads the machine-state measurement found by
 * CLMachineHandler.FindMSMeasurement and gets one fixed window per enabled state. Otherwise the
 * constructor collects those controlling measurements of the machine's state setup that have a
 * valid limit, and their limits are written per state through CLMachineStateLimitHandler. Input
 * register IDs are resolved before the detector is written. The detector's output register is the
 * ID of the machine itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    public class CLMachineStateSetupHandler
    {
        #region Construction
        protected CLMachine _Machine;

        /// <summary>
        /// Pairs a controlling measurement with the register ID of its reference value. ID stays 0
        /// until OutputInputMeasurements fills it in.
        /// </summary>
        private class InputItem
        {
            public CLControllingMeasurement ControllingMeasurement;
            public int ID;
            public InputItem(CLControllingMeasurement cm)
            {
                ControllingMeasurement = cm; 
                ID = 0;
            }
        }

        /// <summary>
        /// Filled only by the constructor, from the machine passed there; assigning Machine later
        /// does not rebuild it. It stays empty when the machine has a controlling SM.
        /// </summary>
        List<InputItem> inputList = new List<InputItem>();

        // Constructor:
        public CLMachineStateSetupHandler(CLMachine machine)
        {
            _Machine = machine;
            CollectControllingMeasurements();
        }
        #endregion

        #region Properties
        public CLMachine Machine 
        {
            get
            {
                return _Machine;
            }
            set
            {
                _Machine = value;
            }
        }
        #endregion

        internal static readonly log4net.ILog TraceLogger = log4net.LogManager.GetLogger("CMMConfig");

        /// <summary>
        /// Writes the complete MachineApplication, flagged for machine state 8 and Always, around
        /// one processing sequence. OutputInputMeasurements must run before
        /// OutputMachineStateDetector because it assigns the register IDs that the detector's input
        /// ports and limits use.
        /// </summary>
        public void OutputMachineApplication(CLCMMConfig stream)
        {
            int machineId = stream.FindIdOfObject(Machine);
            Hashtable ht = new Hashtable(3);
            ht.Add("ID", machineId.ToString());
            ht.Add("MachineState", 8);
            ht.Add("Always", "true");
            stream.StartTag("MachineApplication", ht);

            // Output "human readable" name
            stream.AddTag("Alias", "MachineStateDetector for '" + Machine.NodeName + "'");
            stream.StartTag("ProcessingSequenceList");
            stream.StartTag("ProcessingSequence", "ID", stream.FindIdOfObject(null).ToString());
            stream.StartTag("ProcessBlockList");
            bool nrOutput = OutputInputMeasurements(stream);
            // machineId is replaced by the detector's output register, which both detector paths
            // take from FindIdOfObject(Machine).
            machineId = OutputMachineStateDetector(stream);
            // The value output block, named ms with a path made of the machine's node key followed
            // by /0/0, is written only when there is a controlling SM or at least one input
            // measurement.
            if (nrOutput)
            {
                CLMeasurementHandler.OutputValueOutputBlock(stream, machineId, "ms",
                    String.Format("{0}/0/0", Machine.NodeKey));
            }

            stream.EndTag(); // ProcessBlockList
            stream.EndTag(); // ProcessingSequence
            stream.EndTag(); // ProcessingSequenceList
            stream.EndTag(); // MachineApplication
        }

        /// <summary>
        /// Virtual, so a subclass can write a different detector body. A setup that is not CVM
        /// compatible under a controlling SM is only reported through ErrorHandler at debug level,
        /// and output continues.
        /// </summary>
        public virtual int OutputMachineStateDetector(CLCMMConfig stream)
        {
            stream.StartTag("MachineStateDetector");

            if (Machine.ControllingSm != null && !Machine.MachineStateSetup.IsCvmCompatible)
            {
                ErrorHandler.GetInstance().Debug(
                    new BaseException("Machine state setup of controlling SM " + Machine.ControllingSm.NodeName + " is not CVM compatible."));
            }
            int outputRegisterFullId;
            if (Machine.ControllingSm != null)
            {
                outputRegisterFullId = OutputSMMDummyLimits(stream);
            }
            else
            {
                outputRegisterFullId = OutputControllingMeasurements(stream);
            }

            stream.EndTag();
            return outputRegisterFullId;
        }

        /// <summary>
        /// Writes no tags. For every input item it looks up the register ID of the RefValue
        /// parameter of its measurement and stores it in item.ID. Returns true with a controlling
        /// SM, whose single input is resolved in OutputSMMDummyLimits, or when at least one input
        /// exists, and false otherwise.
        /// </summary>
        private bool OutputInputMeasurements(CLCMMConfig stream)
        {
            if (Machine.ControllingSm != null)
            {
                return true;
            }

            if (inputList.Count == 0)
            {
                return false;
            }

            foreach (InputItem item in inputList) 
            {
                CLPrimaryMeasurement meas = item.ControllingMeasurement.Measurement;
                int idOfRef = stream.FindIdOfObject(meas.ParameterList[EMeasurementParameterNames.RefValue]);
                item.ID = idOfRef;
            }

            return true;
        }

        /// <summary>
        /// With no input measurements, only the output register ID is returned, and no Inputs,
        /// Outputs or state list is written. Otherwise one input port per collected controlling
        /// measurement is written, in collection order.
        /// </summary>
        private int OutputControllingMeasurements(CLCMMConfig stream)
        {
            int outputRegisterFullId = stream.FindIdOfObject(Machine);
            if (inputList.Count == 0)
            {
                return outputRegisterFullId;
            }

            // Inputs
            stream.StartTag("Inputs");
            foreach (InputItem item in inputList) 
            {
                stream.AddTag("Port", "RegisterID", item.ID.ToString());
            }
            stream.EndTag(); // Inputs

            // Outputs
            stream.StartTag("Outputs");
            stream.AddTag("Port", "RegisterID", outputRegisterFullId.ToString());
            stream.EndTag();// Outputs

            // MachineStateLimits
            stream.StartTag("MachineStateList");
            // Covers machine states 0 to 4; a state without limits gets no MachineState element.
            for (int n = 0; n < 5; n++)
            {
                CLMachineStateLimit[] thvArr = Machine.MachineStateSetup.GetMachineStateLimit(n);
                if (thvArr.Length == 0)
                {
                    continue;
                }

                stream.StartTag("MachineState", "ID", n.ToString());

                stream.AddTag("Alias", 
                    String.Format("Machine State {0} ({1})", n, Machine.MachineStateSetup.GetMachineStateName(n)));

                foreach (CLMachineStateLimit thv in thvArr)
                {
                    // The limit is tied to the register resolved for its measurement in the input
                    // list. FindIdOfLimit gives 0 when the measurement is not in that list.
                    int thvRegisterID = FindIdOfLimit(thv);
                    CLMachineStateLimitHandler thvHandler = new CLMachineStateLimitHandler(thv);
                    thvHandler.OutputMachineStateLimit(stream, thvRegisterID);
                }

                stream.EndTag();
            }
            stream.EndTag();

            return outputRegisterFullId;
        }

        /// <summary>
        /// If the machine is connected to a SM the machine state application shall be 
        /// the same as if the driven SM had been printed manually. The is almost: 
        /// When printing the SM manually the limits are defined in the SM and a 
        /// ProcessControl-block is printed. When printing SM from machine, dummy limits 
        /// that will be overridden by the driving SM are printed.
        /// </summary>
        private int OutputSMMDummyLimits(CLCMMConfig stream)
        {
            int outputRegisterFullId = stream.FindIdOfObject(Machine);
            CLSMM machineStateMonitor = Machine.ControllingSm;
            CLPrimaryMeasurement meas = CLMachineHandler.FindMSMeasurement(Machine);
            // This register is both the only input port and the register every dummy window below
            // tests.
            int idOfRef = stream.FindIdOfObject(meas);

            // If none of states 0, 1, 2, 3, 4, 5 or 7 is enabled, no ports or states are written.
            // Output states are only 0..4 and are checked separately below.
            if (
                !machineStateMonitor.IsStateEnabled(0) && 
                !machineStateMonitor.IsStateEnabled(1) &&
                !machineStateMonitor.IsStateEnabled(2) && 
                !machineStateMonitor.IsStateEnabled(3) &&
                !machineStateMonitor.IsStateEnabled(4) &&
                !machineStateMonitor.IsStateEnabled(5) && 
                !machineStateMonitor.IsStateEnabled(7))
            {
                return outputRegisterFullId;
            }

            // Inputs
            stream.StartTag("Inputs");
            stream.AddTag("Port", "RegisterID", idOfRef.ToString());
            stream.EndTag(); // Inputs

            // Outputs
            stream.StartTag("Outputs");
            stream.AddTag("Port", "RegisterID", outputRegisterFullId.ToString());
            stream.EndTag();// Outputs

            // MachineStateLimits
            stream.StartTag("MachineStateList");
            // Each enabled state n among 0 to 4 gets the window n - 0.5 to n + 0.5. Example: state
            // 2 becomes 1.5 to 2.5, so an integer input value n matches only state n's window.
            for (int n = 0; n < 5; n++)
            {
                if (!machineStateMonitor.IsStateEnabled(n))
                {
                    continue; // Don't output state unless CVM can react to it...
                }

                stream.StartTag("MachineState", "ID", n.ToString());

                stream.AddTag("Alias", 
                    string.Format("Machine State {0} ({1})", n, Machine.MachineStateSetup.GetMachineStateName(n)));

                // Always output as PhysicalLimit due to that value is single and continuous...
                stream.StartTag("PhysicalLimit", "RegisterID", idOfRef.ToString());
                stream.AddTag("LowerLimit", CLNumberFormatter.ToCMMString(n - 0.5));
                stream.AddTag("UpperLimit", CLNumberFormatter.ToCMMString(n + 0.5));
                stream.EndTag(); //PhysicalLimit

                stream.EndTag(); //MachineState
            }
            stream.EndTag();//MachineStateList

            return outputRegisterFullId;
        }

        /// <summary>
        /// Matches by reference on the primary measurement controlled by the limit's owner and
        /// returns the first matching input item's ID. Returns 0 if nothing matches, and also
        /// before OutputInputMeasurements has run.
        /// </summary>
        private int FindIdOfLimit(CLMachineStateLimit limit)
        {
            CLPrimaryMeasurement limitMeas =
                (limit.Owner as CLControllingMeasurement).Measurement as CLPrimaryMeasurement;

            foreach (InputItem item in inputList)
            {
                // Compare object-pointers to find same measurement
                if (item.ControllingMeasurement.Measurement == limitMeas)
                {
                    return item.ID;
                }
            }

            return 0;
        }

        /// <summary>
        /// Skipped entirely under a controlling SM. Otherwise adds one item per controlling
        /// measurement that has a measurement, a type other than None, and at least one valid
        /// limit. The break stops after the first valid limit, so a measurement is not added once
        /// per limit.
        /// </summary>
        private void CollectControllingMeasurements()
        {
            if (Machine.ControllingSm != null)
            {
                return;
            }

            // Collect all measurements that are used in limits, and discard 
            // controlling measurements that aren't used
            foreach (CLControllingMeasurement thvMeas in (CLListBase)Machine.MachineStateSetup.ElementList)
            {
                if (thvMeas != null && thvMeas.Measurement != null && thvMeas.MeasurementType != EMeasurementLimitType.None)
                {
                    foreach (CLMachineStateLimit thvLim in (CLListBase)thvMeas.ElementList)
                    {
                        if (thvLim.IsValid)
                        {
                            inputList.Add(new InputItem(thvMeas));
                            break; // Measurement used
                        }
                    }
                }
            }
        }
    }
}
