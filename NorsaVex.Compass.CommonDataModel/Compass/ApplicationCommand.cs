using System;
using System.Drawing;

namespace NorsaVex.Compass
{
    /// <summary>Commands a plug-in hands to the toolbar; the toolbar has one button per type.</summary>
    public enum ApplicationCommandType
    {
        Back,
        Forward,
        FindCurrentSelection,
        SynchronizationDisabled,
        SynchronizationLiveDisplay,
        SynchronizationApplication,
        SynchronizationPlant,
        SynchronizationMachine,
        MostRecentData,
        Snapshot,
        StopServer,
        IsAlive,
        // Names of the synchronization commands used by the plot model (007, 010).
        Disabled = SynchronizationDisabled,
        LiveDisplaySync = SynchronizationLiveDisplay,
        ApplicationWideSync = SynchronizationApplication,
        PlantWideSync = SynchronizationPlant,
        MachineWideSync = SynchronizationMachine,
        SynchronizeAll = SynchronizationApplication,
        SynchronizePlant = SynchronizationPlant,
        SynchronizeMachine = SynchronizationMachine,
    }

    /// <summary>A command a plug-in offers on the toolbar: its action, and whether it is active.</summary>
    public class ApplicationCommand
    {
        public ApplicationCommand(EventHandler action, ApplicationCommandType commandType)
        {
            Action = action;
            CommandType = commandType;
        }

        public EventHandler Action { get; protected set; }

        public ApplicationCommandType CommandType { get; protected set; }

        /// <summary>Shown as the checked state of the command's button.</summary>
        public bool Active { get; set; }

        public virtual bool CanExecute()
        {
            return Action != null;
        }

        public virtual void Execute()
        {
            if (Action != null)
            {
                Action(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A toolbar button of the shell: what it shows and the command behind it.</summary>
    public class ToolbarItem
    {
        public enum ItemType { ApplicationCommand, Button, Separator }

        public ToolbarItem(ItemType type, int index)
        {
            Type = type;
            Index = index;
        }

        public ItemType Type { get; private set; }

        public int Index { get; private set; }

        public string Text { get; set; }

        public Image Image { get; set; }

        public string ToolTipText { get; set; }

        public ApplicationCommand Command { get; set; }
    }

    /// <summary>A sheet a plug-in can add on request, registered with the work sheet service by its caption.</summary>
    public class ServiceCommand
    {
        public ServiceCommand(string caption, EventHandler callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; private set; }

        public EventHandler Callback { get; private set; }
    }
}
