/*
 * Commands that change machines in the setup tree: creating one from the XLMachine layout,
 * deleting one with its channels, renaming it, switching it active, and setting its controlling
 * measurement or controlling SMM. The create, delete, rename and enable commands store in Execute
 * or Undo the value or position they overwrite or remove, and the other of Undo and Redo reuses
 * it, so Undo is meant to follow Execute. Deleting a machine first runs a separate delete command
 * for each channel through Ctrl.Commander, then detaches the machine from its parent.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

using System;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCreateMachineCommand : CLCommandBase
    {
        CLElementBase Parent;
        CLMachine Machine; // the worker
        string MachineName;
        bool IsDefault;

        /// <summary>
        /// Position recorded by Undo just before removal and used by Redo to reinsert the machine
        /// there.
        /// </summary>
        int Index = -1; // backup

        /// <summary>
        /// Shorter form that creates a machine that is not the default.
        /// </summary>
        public CLCreateMachineCommand(CLElementBase parent, string machineName)
            : this(parent, machineName, false)
        {
        }

        public CLCreateMachineCommand(CLElementBase parent, string machineName, bool isDefault)
        {
            Parent = parent;
            MachineName = machineName;
            IsDefault = isDefault;
        }

        public override int Execute()
        {
            try
            {
                // The wait cursor stays on while the layout is read and the element is built; the
                // finally block restores it on every exit, including the early return of -1.
                Cursor.Current = Cursors.WaitCursor;
                XLSetupBase setup = Ctrl.LayoutFileProvider.GetLayoutByType(typeof(XLMachine));
                if (setup == null)
                {
                    return -1;
                }

                Machine = CLXmlSetup.CreateElement(setup) as CLMachine;
                // Name and default flag are set before Add, so the machine already carries them
                // when it joins the parent.
                Machine.NodeName = MachineName;
                Machine.IsDefault = IsDefault;

                Parent.Add(Machine);
                Machine.IsLoaded = true;
            }
            catch (Exception e)
            {
                // Exceptions are reported through ErrorHandler, and the return value stays 0 in
                // that case.
                ErrorHandler.GetInstance().Error("CreateMachineCommand", e);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return 0;
        }

        /// <summary>
        /// Gives callers the machine built by Execute; null before Execute or when the layout was
        /// missing.
        /// </summary>
        public CLMachine CreatedMachine
        {
            get
            {
                return Machine;
            }
        }

        public override int Undo()
        {
            // Index is read before Remove, while the machine still has its place in the parent.
            Index = Machine.Index;
            Parent.Remove(Machine);
            return 0;
        }

        public override int Redo()
        {
            Parent.Insert(Index, Machine);
            return 0;
        }
    }

    public class CLDeleteMachineCommand : CLCommandBase
    {
        CLElementBase Parent;
        CLMachine Machine; // the worker
        int Index = -1; // backup

        public CLDeleteMachineCommand(CLElementBase parent, CLMachine mach)
        {
            Parent = parent;
            Machine = mach;
        }

        public override int Execute()
        {
            // Captured before the channels are deleted, so Undo can reinsert the machine at its
            // old position among the parent's children.
            Index = Machine.Index;

            // Delete all channels
            foreach (CLElementBase elem in Machine.ElementList)
            {
                if (elem is CLChannel)
                {
                    var channel = elem as CLChannel;

                    // Imex channels get their own delete command and every other channel goes
                    // through CLDeleteChannelCommand; both run through Ctrl.Commander as separate
                    // commands.
                    if (channel.IsImexChannel)
                    {
                        Ctrl.Commander.ExecuteCommand(new CLDeleteImexChannelCommand(Machine, channel));
                    }
                    else
                    {
                        Ctrl.Commander.ExecuteCommand(new CLDeleteChannelCommand(Machine, elem as CLChannel));
                    }
                }
            }

            Parent.Remove(Machine);
            return 0;
        }

        public override int Undo()
        {
            // Only the machine is reinserted; the channel deletions ran as separate commands and
            // this method does not reverse them.
            Parent.Insert(Index, Machine);

            return 0;
        }

        public override int Redo()
        {
            // Running Execute again records the index once more and repeats the channel deletions.
            return Execute();
        }
    }

    public class CLChangeMachineNodeNameCommand : CLCommandBase
    {
        CLMachine Machine;
        string NewName;
        string OldName;

        public CLChangeMachineNodeNameCommand(CLMachine machine, string newName)
        {
            Machine = machine;
            NewName = newName;
        }

        public override int Execute()
        {
            // The old name is captured only here; Redo applies NewName again without reading the
            // current name.
            OldName = Machine.NodeName;
            Machine.NodeName = NewName;

            return 0;
        }

        public override int Undo()
        {
            Machine.NodeName = OldName;

            return 0;
        }

        public override int Redo()
        {
            Machine.NodeName = NewName;

            return 0;
        }
    }

    public class CLEnableDisableMachineCommand : CLCommandBase
    {
        CLMachine Machine;
        bool NewState;
        bool OldState;

        public CLEnableDisableMachineCommand(CLMachine machine, bool state)
        {
            Machine = machine;
            NewState = state;
        }

        public override int Execute()
        {
            // Redo calls Execute, which reads Active again; after Undo that value equals OldState,
            // so the stored state does not change.
            OldState = Machine.Active;
            Machine.Active = NewState;

            return 0;
        }

        public override int Undo()
        {
            Machine.Active = OldState;

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }

    public class CLSetControllingMeasurementCommand : CLCommandBase
    {
        private CLControllingMeasurement _ControllingMeasurement;
        private IMember _SelectedElement;


        public CLSetControllingMeasurementCommand(CLControllingMeasurement ctrlMeas, IMember selectedElement)
        {
            _ControllingMeasurement = ctrlMeas;
            _SelectedElement = selectedElement;
        }

        public override int Execute()
        {
            // The owner, taken as a CLMachineStateSetup, holds the list that the add, remove and
            // replace calls act on.
            var mss = _ControllingMeasurement.Owner as CLMachineStateSetup;
            // For a No_Limits entry, a selection is added as a new controlling measurement and
            // nothing happens without one. For any other type, a null selection removes the entry
            // and a non-null one replaces it.
            if (_ControllingMeasurement.MeasurementType == EMeasurementLimitType.No_Limits)
            {
                // Routine will be called only if selection is valid (in controller).
                if (_SelectedElement != null)
                {
                    mss.AddControllingMeasurement(_SelectedElement);
                }
            }
            else
            {
                if (_SelectedElement == null)
                {
                    mss.RemoveControllingMeasurement(_ControllingMeasurement);
                }
                else
                {
                    mss.ReplaceControllingMeasurement(_ControllingMeasurement, _SelectedElement);
                }
            }

            return 0;
        }

        public override int Undo()
        {
            return 0;
        }

        public override int Redo()
        {
            return 0;
        }
    }

    public class CLSetControllingSmmCommand : CLCommandBase
    {
        private readonly CLMachine machine;
        private readonly CLSMM followSmm;

        public CLSetControllingSmmCommand(CLMachine machine, CLSMM followSmm)
        {
            this.machine = machine;
            this.followSmm = followSmm;
        }

        public override int Execute()
        {
            // Replaces the machine's controlling SMM with the one given at construction.
            machine.ControllingSm = followSmm;

            return 0;
        }

        public override int Undo()
        {
            return 0;
        }

        public override int Redo()
        {
            return 0;
        }
    }
}
