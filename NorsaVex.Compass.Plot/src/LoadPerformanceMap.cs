/*
 * Two dialogs edit the map lists of an XY plot through a shared layout built by
 * MapListDialog.Build, which takes each dialog's Add and Remove as callbacks. In both dialogs,
 * list item i and map i stay aligned: Add appends to both and Remove removes the same index from
 * both. LoadPerformanceMap works on a copy of the array and writes check states to the maps'
 * Passive flags only when PerformanceMaps is read. LoadPerformanceBackgroundMap edits the caller's
 * list directly and updates Passive on every check change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog for the performance maps of an XY plot: the maps already on the plot (checked =
    /// shown, unchecked = passive), a saved map loaded by name from the server of the selected
    /// node, and removal. On OK the caller reads PerformanceMaps.
    /// </summary>
    public class LoadPerformanceMap : Form
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<PerformanceMap> maps;

        public LoadPerformanceMap(PerformanceMap[] performanceMaps)
        {
            // A null array gives an empty list. The list is a new container but holds the same map
            // objects, so the Passive writes below reach the caller's maps.
            maps = new List<PerformanceMap>(performanceMaps ?? new PerformanceMap[0]);
            MapListDialog.Build(this, list, "Performance maps", Add, Remove);
            // Checked means shown, so an item starts checked when its map is not passive.
            foreach (PerformanceMap map in maps) list.Items.Add(map.Name, !map.Passive);
        }

        public PerformanceMap[] PerformanceMaps
        {
            get
            {
                // Reading the property writes the check states back onto the maps; this relies on
                // item i and map i staying aligned.
                for (int i = 0; i < maps.Count; i++) maps[i].Passive = !list.GetItemChecked(i);
                return maps.ToArray();
            }
        }

        private void Add(string server, string name)
        {
            PerformanceMap map = PerformanceMapSaver.LoadPerformanceMap(server, name);
            // A name that loads nothing and a name already present (compared case-sensitively) get
            // the same message, and nothing is added.
            if (map == null || maps.Any(m => m.Name == map.Name))
            {
                MessageBox.Show(this, TextRepository.Instance.GetText("Plot.PerformanceMapNameInvalid.Text"));
                return;
            }
            maps.Add(map);
            // New maps start checked, that is shown.
            list.Items.Add(map.Name, true);
        }

        private void Remove(int index)
        {
            maps.RemoveAt(index);
            list.Items.RemoveAt(index);
        }
    }

    /// <summary>
    /// The same dialog for the background maps of an XY plot.
    /// </summary>
    public class LoadPerformanceBackgroundMap : Form
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public LoadPerformanceBackgroundMap(List<PerformanceBackgroundMap> backgroundMaps)
        {
            // The caller's list is kept and edited in place, so checks, additions and removals
            // change it at once. A null list becomes a new empty one.
            BackgroundMaps = backgroundMaps ?? new List<PerformanceBackgroundMap>();
            MapListDialog.Build(this, list, "Performance maps", Add, Remove);
            foreach (PerformanceBackgroundMap map in BackgroundMaps) list.Items.Add(map.Name, !map.Passive);
            // ItemCheck fires before the check state changes, so NewValue, not the current state,
            // gives the map's new Passive value.
            list.ItemCheck += (s, e) => BackgroundMaps[e.Index].Passive = e.NewValue != CheckState.Checked;
        }

        public List<PerformanceBackgroundMap> BackgroundMaps { get; private set; }

        private void Add(string server, string name)
        {
            PerformanceBackgroundMap map = PerformanceMapSaver.LoadPerformanceBackgroundMap(server, name);
            if (map == null || BackgroundMaps.Any(m => m.Name == map.Name))
            {
                MessageBox.Show(this, TextRepository.Instance.GetText("Plot.PerformanceMapNameInvalid.Text"));
                return;
            }
            BackgroundMaps.Add(map);
            list.Items.Add(map.Name, true);
        }

        private void Remove(int index)
        {
            BackgroundMaps.RemoveAt(index);
            list.Items.RemoveAt(index);
        }
    }

    /// <summary>
    /// Lays out the two map dialogs: the list, a name box with Load, Remove, OK and Cancel.
    /// </summary>
    internal static class MapListDialog
    {
        internal static void Build(Form form, CheckedListBox list, string title, Action<string, string> add, Action<int> remove)
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = new Size(340, 300);
            var name = new TextBox { Width = 180 };
            var load = new Button { Text = "Load" };
            var del = new Button { Text = "Remove" };
            load.Click += (s, e) =>
            {
                // The server comes from the node selected in the tree. With no tree element
                // selected, or a name that is empty after trimming, Load does nothing.
                var selected = DataModelSubsystem.NodeService.SelectedElement as ITreeElement;
                if (selected != null && name.Text.Trim().Length > 0) add(selected.Id.Server, name.Text.Trim());
            };
            // Remove acts on the highlighted item. SelectedIndex is -1 when nothing is
            // highlighted, and then nothing is removed.
            del.Click += (s, e) => { if (list.SelectedIndex >= 0) remove(list.SelectedIndex); };
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            top.Controls.AddRange(new Control[] { name, load, del });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // Added first, the list docks last, so its Fill takes the space left between the name
            // row and the button strip.
            form.Controls.Add(list);
            form.Controls.Add(top);
            form.Controls.Add(buttons);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
        }
    }
}
