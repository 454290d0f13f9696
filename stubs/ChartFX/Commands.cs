// Stands in for the commercial chart control ChartFX.WinForms: the command set and the toolbar
// the chart draws above its plot. A click on a built-in command raises InternalCommand; a click on
// any other command flips its Checked state and raises UserCommand; a drop-down command lets one
// of its subcommands be chosen first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ChartFX.WinForms
{
    public enum CommandId
    {
        Zoom = 0x7000, ZoomOut, RotatedView, RotatedViewX, RotatedViewY, VScrollBar, HScrollBar, HScrollBarContiguous,
        Orthogonal, ScrollLeft, ScrollRight, ScrollUp, ScrollDown, Center, Normal, Print, ExportAs
    }
    public enum CommandStyles { Button, Drop, SubItem }

    public class CommandUIEventArgs : EventArgs
    {
        public CommandUIEventArgs(int commandId) { CommandId = commandId; }
        public int CommandId { get; }
        public bool Handled { get; set; }
    }
    public delegate void CommandUIEventHandler(object sender, CommandUIEventArgs e);

    /// <summary>Ids of the subcommands of a drop-down command, with the one chosen.</summary>
    public class SubCommandCollection : ChartList<int>
    {
        public int SelectedIndex { get; set; }
    }

    public class Command : Attr
    {
        public Command(int id) { Id = id; }
        public int Id { get; }
        public string Text { get => Get(nameof(Text), ""); set => Set(nameof(Text), value); }
        public CommandStyles Style { get => Get(nameof(Style), CommandStyles.Button); set => Set(nameof(Style), value); }
        public int ImageIndex { get => Get(nameof(ImageIndex), -1); set => Set(nameof(ImageIndex), value); }
        public bool Checked { get => Get(nameof(Checked), false); set => Set(nameof(Checked), value); }
        public bool Enabled { get => Get(nameof(Enabled), true); set => Set(nameof(Enabled), value); }
        public SubCommandCollection SubCommands { get; } = new SubCommandCollection();
    }

    /// <summary>Commands by id: the built-in commands from the start, then those added; an id
    /// not there gives null. Adding an id already there replaces its command.</summary>
    public class CommandCollection : IEnumerable<Command>
    {
        readonly Dictionary<int, Command> commands = new Dictionary<int, Command>();
        internal readonly List<Image> Images = new List<Image>();
        internal CommandCollection()
        {
            foreach (CommandId id in Enum.GetValues(typeof(CommandId))) commands[(int)id] = new Command((int)id) { Text = id.ToString() };
        }
        public Command this[int id] => commands.TryGetValue(id, out Command c) ? c : null;
        public void Add(Command command) { commands[command.Id] = command; Chart.Touch(); }
        public int AppendImage(Bitmap image) { Images.Add(image); return Images.Count - 1; }
        public IEnumerator<Command> GetEnumerator() => commands.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One toolbar button; command id -1 is a separator.</summary>
    public class ToolBarItem
    {
        public ToolBarItem(int commandId) { CommandId = commandId; }
        public ToolBarItem(CommandId commandId) : this((int)commandId) { }
        public int CommandId { get; }
    }

    public class ToolBar
    {
        readonly List<ToolBarItem> items = new List<ToolBarItem>();
        bool visible;
        int height = 26;
        public ToolBarItem this[int index] => items[index];
        public int Length => items.Count;
        public void Insert(int index, ToolBarItem item) { items.Insert(index, item); Chart.Touch(); }
        public void RemoveAt(int index) { items.RemoveAt(index); Chart.Touch(); }
        public int FindCommand(int commandId) => items.FindIndex(i => i.CommandId == commandId);
        public int FindCommand(CommandId commandId) => FindCommand((int)commandId);
        public bool Visible { get => visible; set { visible = value; Chart.Touch(); } }
        public int Height { get => height; set { height = value; Chart.Touch(); } }
        public bool AutoSize { get; set; }
    }
}
