using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    /// <summary>
    /// Remarks:
    /// Same as in the case of channel the machine state should not be removed from the  
    /// list - instead, disable it! This is the reason why you cannot create a machine 
    /// state via the context menu in the HierarchyTree.
    /// This command can only be called from within a Adapted Measurement - 
    /// if and only if - the last adapted measurement, machine state belongs to, will be deleted.
    /// If there are more than one adapted measurement located in the machine state, only
    /// the measurements will be deleted.
    /// </summary> 
    public class CLDeleteMachineStateCommand : CLCommandBase
    {
        CLChannel _Channel;
        CLMachineState _MachineState;

        // constructor
        // machin state is OWNER of all it's merasuerements
        public CLDeleteMachineStateCommand(CLChannel channel, CLMachineState ms)
        {
            _Channel = channel;
            _MachineState = ms;
        }

        public override int Execute()
        {
            // A machine state that still holds measurements is never removed directly. Removal
            // happens only through the deletion of its last adapted measurement.
            if (_MachineState.ElementList.Count > 0)
            {
                // if there are measurements in the machinestate, 
                // machine state should not be removed.
                // in this case, all measurements are deleted,
                // the last deletion removes the machinestate itself. 
                foreach (CLElementBase elem in _MachineState.ElementList)
                {
                    if (elem is CLAdaptedMeasurement)
                    {
                        var adaptMeas = elem as CLAdaptedMeasurement;
                        // The first nonzero result stops the loop and is returned, so any earlier
                        // measurements stay deleted.
                        int err = CLController.Instance.Commander.ExecuteCommand(new CLDeleteAdaptedMeasurementCommand(_Channel, _MachineState, adaptMeas));
                        if (err != 0)
                        {
                            return err;
                        }
                    }
                }
            }
            else
            {
                // An empty machine state is removed from the channel right away.
                _Channel.Remove(_MachineState);
            }

            return 0;
        }

        /// <summary>
        /// Nothing is restored on Undo, even when the state or its measurements were removed.
        /// </summary>
        public override int Undo()
        {
            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }

    public class CLEnableDisableMachineStateCommand : CLCommandBase
    {
        CLMachineStateSetup MSS;
        bool NewState;
        bool OldState;

        public CLEnableDisableMachineStateCommand(CLMachineStateSetup mss, bool state)
        {
            MSS = mss;
            NewState = state;
        }

        public override int Execute()
        {
            OldState = MSS.Active;
            MSS.Active = NewState;

            return 0;
        }

        public override int Undo()
        {
            MSS.Active = OldState;

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
