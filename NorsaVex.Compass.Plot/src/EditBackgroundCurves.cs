/*
 * Lets the user import coloured baseline curves from a .xycolor text file, inspect each curve's
 * points, and save the set as a named background map for the server of the element currently
 * selected in the data model. ReadNCurves fills the areas list, UpdateParameters mirrors it into
 * the colour selector, and changing the selector shows that area's points in the list view. The
 * maps display list is loaded once in the constructor and is kept as server/name pairs. Save and
 * delete change those pairs first, then write both the map file and that server's name list, and
 * then refresh the list box.
 */
namespace NorsaVex.Compass.Plot
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using DataModel;
    using DataModel.Plot;

    using NorsaVex.Compass;
    using NorsaVex.Compass.Plot;

    public class EditBackgroundCurves : Form
    {
        Button buttonImport;
        TextBox textBoxSaveName;
        ListView listView2;
        ColumnHeader columnHeader4;
        ColumnHeader columnHeader5;
        Label label1;
        Label label3;
        ListBox listBox1;
        Button buttonDelete;
        Label label4;
        Label label5;
        GroupBox groupBox1;
        Button buttonSaveAs;
        Button buttonClose;
        DomainUpDown domainUpDown1;
        readonly Container components;

        /// <summary>
        /// Filled only by ReadNCurves, one entry per colour section in the imported file, in file
        /// order; the colour selector's indexes follow this order.
        /// </summary>
        readonly List<BackgroundArea> areas = new List<BackgroundArea>();
        readonly ReferenceDisplayList maps = new ReferenceDisplayList();
        /// <summary>
        /// Name under which the list of saved background maps is loaded and stored.
        /// </summary>
        const string CPerformanceBacgroundList = "_PerformanceBackgroundList";

        #region constructor & destructor
        public EditBackgroundCurves()
        {
            InitializeComponent();
            InitializeCustomize();

            // Replaces the empty initializer value with the persisted list, so UpdateMapList shows
            // existing maps at startup.
            this.maps = PerformanceMapSaver.LoadDisplayList(CPerformanceBacgroundList);
            this.UpdateMapList();

            // Stays disabled until TextBoxSaveNameTextChanged sees a non-empty name.
            this.buttonSaveAs.Enabled = false;
        }
        #endregion

        #region %  Language Customize  %
        void InitializeCustomize()
        {
            this.buttonSaveAs.Text = TextRepository.Instance.GetText("_Client.Common.Save.Text");
            this.buttonClose.Text = TextRepository.Instance.GetText("_Client.Common.Close.Text");

            this.buttonImport.Text = TextRepository.Instance.GetText("_Client.Common.Import.Text");

            this.columnHeader4.Text = TextRepository.Instance.GetText("_Client.Common.Xvalue.Text");
            this.columnHeader5.Text = TextRepository.Instance.GetText("_Client.Common.Yvalue.Text");

            this.label1.Text = TextRepository.Instance.GetText("_Client.Common.Color.Text");
            this.label3.Text = TextRepository.Instance.GetText("_Client.Common.Name.Text");
            this.buttonDelete.Text = TextRepository.Instance.GetText("_Client.Common.Delete.Text");

            this.label4.Text = TextRepository.Instance.GetText("EditBackgroundCurves.label4.Text");
            this.label5.Text = TextRepository.Instance.GetText("EditBackgroundCurves.label5.Text");
            this.groupBox1.Text = TextRepository.Instance.GetText("EditBackgroundCurves.groupBox1.Text");
            this.Text = TextRepository.Instance.GetText("Plot.ImportBackgroundCurves.Text");
        }
        #endregion

        #region %  Property customize  %
        public sealed override string Text { get => base.Text; set => base.Text = value; }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(EditBackgroundCurves));
            this.buttonSaveAs = new Button();
            this.buttonClose = new Button();
            this.buttonImport = new Button();
            this.textBoxSaveName = new TextBox();
            this.groupBox1 = new GroupBox();
            this.domainUpDown1 = new DomainUpDown();
            this.label5 = new Label();
            this.listView2 = new ListView();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.label1 = new Label();
            this.label3 = new Label();
            this.listBox1 = new ListBox();
            this.buttonDelete = new Button();
            this.label4 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonSaveAs
            // 
            resources.ApplyResources(this.buttonSaveAs, "buttonSaveAs");
            this.buttonSaveAs.Name = "buttonSaveAs";
            this.buttonSaveAs.Text = "Save";
            this.buttonSaveAs.Parent = this;
            this.buttonSaveAs.Click += this.ButtonSaveAsClick;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Text = "Close";
            this.buttonClose.Parent = this;
            // 
            // buttonImport
            // 
            resources.ApplyResources(this.buttonImport, "buttonImport");
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Text = "Import";
            this.buttonImport.Parent = this;
            this.buttonImport.Click += this.ButtonImportClick;
            // 
            // textBoxSaveName
            // 
            resources.ApplyResources(this.textBoxSaveName, "textBoxSaveName");
            this.textBoxSaveName.Name = "textBoxSaveName";
            this.textBoxSaveName.Parent = this.groupBox1;
            this.textBoxSaveName.TextChanged += this.TextBoxSaveNameTextChanged;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.domainUpDown1);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.listView2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBoxSaveName);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "New baseline curve";
            this.groupBox1.Parent = this;
            this.groupBox1.TabStop = false;
            // 
            // domainUpDown1
            // 
            resources.ApplyResources(this.domainUpDown1, "domainUpDown1");
            this.domainUpDown1.Name = "domainUpDown1";
            this.domainUpDown1.Parent = this.groupBox1;
            this.domainUpDown1.SelectedItemChanged += this.DomainUpDown1SelectedItemChanged;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.label5.Text = "Curve points";
            this.label5.Parent = this.groupBox1;
            // 
            // listView2
            // 
            this.listView2.Columns.AddRange(new[] { this.columnHeader4, this.columnHeader5 });
            this.listView2.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            resources.ApplyResources(this.listView2, "listView2");
            this.listView2.Name = "listView2";
            this.listView2.Parent = this.groupBox1;
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.View = View.Details;
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            this.columnHeader4.Name = "columnHeader4";
            this.columnHeader4.Text = "X value";
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            this.columnHeader5.Name = "columnHeader5";
            this.columnHeader5.Text = "Y value";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.Text = "Color";
            this.label1.Parent = this.groupBox1;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.label3.Text = "Name";
            this.label3.Parent = this.groupBox1;
            // 
            // listBox1
            // 
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.Name = "listBox1";
            this.listBox1.Parent = this;
            // 
            // buttonDelete
            // 
            resources.ApplyResources(this.buttonDelete, "buttonDelete");
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Parent = this;
            this.buttonDelete.Click += this.ButtonDeleteClick;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.Text = "Save background Curves";
            this.label4.Parent = this;
            // 
            // EditBackgroundCurves
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSaveAs);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditBackgroundCurves";
            this.Text = "Import background curves";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        void ButtonImportClick(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog {
                                        Filter = "(*.xycolor)|*.xycolor", 
                                        FilterIndex = 1, 
                                        RestoreDirectory = true
                                   };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // StreamReader.Close inside ReadNCurves also closes the stream returned by
                // OpenFile.
                this.ReadNCurves(dlg.OpenFile());
                this.UpdateParameters();
            }
            dlg.Dispose();
        }

        /// <summary>
        /// Lines starting with "#" are skipped. A line starting with "CompassColor" begins a new
        /// area, stores the whole line as its colour and sets transparency 200. Each later line
        /// with exactly two tokens adds a point to the current area, for example "0.5 12" gives
        /// (0.5, 12).
        /// </summary>
        void ReadNCurves(Stream stream)
        {
            // Parsing always uses "." as the decimal separator, whatever the current culture is.
            var sizeFormat = new NumberFormatInfo { NumberDecimalSeparator = "." };
            var reader = new StreamReader(stream);
            var m = new BackgroundArea();

            // Clearing first means an import replaces the previous curves instead of adding to
            // them.
            this.areas.Clear();

            try
            {
                while (reader.Peek() >= 0)
                {
                    var line = reader.ReadLine();

                    if (!line.StartsWith("#"))
                    {
                        if (line.StartsWith("CompassColor"))
                        {
                            m = new BackgroundArea { BackgroundColor = line, Transparency = 200 };
                            this.areas.Add(m);
                        }

                        var tokens = GetTokens(line);
                        if (tokens.Length == 2)
                            m.Points.Add(new BaselinePoint(Convert.ToDouble(tokens[0], sizeFormat), Convert.ToDouble(tokens[1], sizeFormat)));
                    }
                }
            }
            catch
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.MapImportFailed.Text"));
            }
            reader.Close();
        }

        /// <summary>
        /// Splits on tabs and spaces and drops empty pieces, so runs of separators count as one:
        /// "1.5\t\t 2" gives ["1.5", "2"].
        /// </summary>
        static string[] GetTokens(string line)
        {
            var nodes = new System.Collections.ArrayList();
            var parts = line.Split(new[]{'\t', ' '});

            foreach (var item in parts)
            {
                if (item.Trim() != "") nodes.Add(item);
            }
            return (string[])nodes.ToArray(typeof(string));
        }

        /// <summary>
        /// The save name is cleared, which also disables the save button through the TextChanged
        /// handler.
        /// </summary>
        void UpdateParameters()
        {
            this.textBoxSaveName.Text = string.Empty;
            this.domainUpDown1.Items.Clear();

            foreach (var area in this.areas)
                this.domainUpDown1.Items.Add(new ColorObject(area.BackgroundColor));

            // Choosing index 0 makes the list view show the first area's points. An empty import
            // leaves nothing selected.
            this.domainUpDown1.SelectedIndex = this.domainUpDown1.Items.Count > 0 ? 0 : -1;
        }

        void ButtonSaveAsClick(object sender, EventArgs e)
        {
            // The map is tied to the server of the node that is currently selected, not to
            // anything picked in this form.
            var serverOfSelectedNode = ((ITreeElement)DataModelSubsystem.NodeService.SelectedElement).Id.Server;

            // The name only has to be unique for this server; the same name can exist on another
            // server.
            var isAlreadyExists = (from item in this.maps.DisplayList.OfType<KeyValuePair<string, string>>() where item.Key == serverOfSelectedNode && item.Value == this.textBoxSaveName.Text select item).Any();
            if (isAlreadyExists)
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.PerformanceMapUniqeName.Text"));
                return;
            }

            if (this.textBoxSaveName.Text.StartsWith("_"))
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.PerformanceMapNameInvalid.Text"));
                return;
            }

            var map = new PerformanceBackgroundMap
                                          {
                                              Server = serverOfSelectedNode,
                                              Name = this.textBoxSaveName.Text,
                                              Passive = false
                                          };
            // The pair is added before GetReferenceListOfServer runs, so the saved name list
            // already contains the new map.
            this.maps.DisplayList.Add(new KeyValuePair<string, string>(serverOfSelectedNode, this.textBoxSaveName.Text));

            foreach (var area in this.areas)
                map.Background.Add(area);

            PerformanceMapSaver.SavePerformanceBackground(serverOfSelectedNode, map, this.textBoxSaveName.Text);

            // Only the names belonging to this server are written. The server key is dropped
            // because the list is stored per server.
            ReferenceDisplayList displayList = this.GetReferenceListOfServer(serverOfSelectedNode);
            PerformanceMapSaver.SaveDisplayList(serverOfSelectedNode, displayList, CPerformanceBacgroundList);

            this.UpdateMapList();
        }

        void DomainUpDown1SelectedItemChanged(object sender, EventArgs e)
        {
            // The check guards against -1 when the selector is empty. Selector indexes map
            // one-to-one onto areas because UpdateParameters added them in the same order.
            if (this.domainUpDown1.SelectedIndex >= 0 && this.domainUpDown1.SelectedIndex < this.areas.Count)
            {
                this.listView2.Items.Clear();
                foreach (BaselinePoint point in this.areas[this.domainUpDown1.SelectedIndex].Points)
                {
                    var xValue = new EngineeringUnit(point.X);
                    var yValue = new EngineeringUnit(point.Y);

                    // Each value is shown through EngineeringUnit as its value string followed by
                    // its unit prefix.
                    this.listView2.Items.Add(new ListViewItem(new[] { $@"{xValue.ValueString} {xValue.Prefix}", $@"{yValue.ValueString} {yValue.Prefix}" }));
                }
            }
        }

        void UpdateMapList()
        {
            this.listBox1.Items.Clear();

            foreach (KeyValuePair<string, string> item in this.maps.DisplayList)
                this.listBox1.Items.Add($"{item.Key}: {item.Value}");
        }

        void ButtonDeleteClick(object sender, EventArgs e)
        {
            var item = this.listBox1.SelectedItem as string;
            if (this.listBox1.SelectedIndex != -1)
            {
                // This reverses the "server: name" format written by UpdateMapList. Trimming
                // removes the space after the colon, and only the first two parts are used.
                var selected = item.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).ToArray();
                var serverName = selected[0];
                var fileName = selected[1];

                var found = (from pair in this.maps.DisplayList.OfType<KeyValuePair<string, string>>() where pair.Key == serverName && pair.Value == fileName select pair).FirstOrDefault();
                // The entry is removed before the per-server list is rebuilt, so the saved list no
                // longer contains the deleted name.
                this.maps.DisplayList.Remove(found);

                ReferenceDisplayList displayList = this.GetReferenceListOfServer(serverName);

                PerformanceMapSaver.DeleteMap(serverName, selected[1]);
                PerformanceMapSaver.SaveDisplayList(serverName, displayList, CPerformanceBacgroundList);

                UpdateMapList();
            }
        }

        void TextBoxSaveNameTextChanged(object sender, EventArgs e)
        {
            this.buttonSaveAs.Enabled = this.textBoxSaveName.Text.Length > 0;
        }

        /// <summary>
        /// Builds a new list that holds only the map names whose key matches serverName, keeping
        /// their order in the display list.
        /// </summary>
        ReferenceDisplayList GetReferenceListOfServer(string serverName)
        {
            var selectedItems = (from item in this.maps.DisplayList.OfType<KeyValuePair<string, string>>() where item.Key == serverName select item.Value).ToList();
            var displayList = new ReferenceDisplayList();
            displayList.DisplayList.AddRange(selectedItems);
            return displayList;
        }
    }
}
