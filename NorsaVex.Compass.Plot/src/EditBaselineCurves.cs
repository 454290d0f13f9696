/*
 * Holds the curves of the last import in 'curves' and keeps the parameter selector's items at the
 * same indexes, so choosing an entry fills the point list from the matching curve. Saving and
 * deleting both change the shared 'maps' pairs first. Each then builds the affected server's name
 * list from those pairs, persists it through PerformanceMapSaver and redraws the saved-map list.
 * The constructor builds the controls before it sets their texts and loads the saved pairs,
 * because both of those steps write to the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using System.Globalization;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Dialog that imports baseline curves from .xyc or .xy text files, previews their points and
    /// saves them as a named performance map for the server of the selected node. Curves are held
    /// in 'curves' only until the next import.
    /// </summary>
    public class EditBaselineCurves : Form
    {
        private Button buttonImport;
        private TextBox textBoxSaveName;
        private ListView listView2;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private DomainUpDown domainUpDown1;
        private Label label1;
        private Label label3;
        private ListBox listBox1;
        private Button buttonDelete;
        private Label label4;
        private Label label5;
        private GroupBox groupBox1;
        private Button buttonSaveAs;
        private Button buttonClose;
        private Container components;

        /// <summary>
        /// Key under which the constructor loads the whole pair list, and under which each server's
        /// name list is saved again after a save or delete.
        /// </summary>
        private const string c_PerformanceMapList = "_PerformanceMapList";

        /// <summary>
        /// Every curve created by either reader gets this color.
        /// </summary>
        private Color defaultColor = CompassColor.DarkRed;

        /// <summary>
        /// Holds BaselineData objects; a save puts every one of them into the new map, so before
        /// any import the saved map has no curves.
        /// </summary>
        private ArrayList curves = new ArrayList();

        /// <summary>
        /// Holds (server, map name) pairs for every server; only the names of one server are
        /// written back per save or delete.
        /// </summary>
        private ReferenceDisplayList maps = new ReferenceDisplayList();

        public EditBaselineCurves()
        {
            // Controls must exist before InitializeCustomize sets their texts and updateMapList
            // fills listBox1.
            InitializeComponent();
            InitializeCustomize();
            // Replaces the empty list from the field initializer with the pairs loaded under
            // c_PerformanceMapList.
            maps = PerformanceMapSaver.LoadDisplayList(c_PerformanceMapList);
            updateMapList();
            // Save stays disabled until a name is typed; see textBoxSaveName_TextChanged.
            buttonSaveAs.Enabled = false;
        }

        /// <summary>
        /// Runs after InitializeComponent, so these repository texts replace the fixed texts the
        /// designer code assigns and are the ones shown.
        /// </summary>
        private void InitializeCustomize()
        {
            buttonSaveAs.Text = TextRepository.Instance.GetText("_Client.Common.Save.Text");
            buttonClose.Text = TextRepository.Instance.GetText("_Client.Common.Close.Text");
            buttonImport.Text = TextRepository.Instance.GetText("_Client.Common.Import.Text");
            textBoxSaveName.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
            listView2.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
            columnHeader4.Text = TextRepository.Instance.GetText("_Client.Common.Xvalue.Text");
            columnHeader5.Text = TextRepository.Instance.GetText("_Client.Common.Yvalue.Text");
            domainUpDown1.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
            label1.Text = TextRepository.Instance.GetText("EditBaselineCurves.label1.Text");
            label3.Text = TextRepository.Instance.GetText("_Client.Common.Name.Text");
            buttonDelete.Text = TextRepository.Instance.GetText("_Client.Common.Delete.Text");
            label4.Text = TextRepository.Instance.GetText("EditBaselineCurves.label4.Text");
            label5.Text = TextRepository.Instance.GetText("EditBaselineCurves.label5.Text");
            groupBox1.Text = TextRepository.Instance.GetText("EditBaselineCurves.groupBox1.Text");
            Text = TextRepository.Instance.GetText("Plot.ImportBaselineCurves.Text");
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose call, when
            // disposing is true.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources loads each control's resource settings, and any text assigned after it
        /// overrides the resource text. Making buttonClose the CancelButton lets Escape trigger it.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(EditBaselineCurves));
            this.buttonSaveAs = new Button();
            this.buttonClose = new Button();
            this.buttonImport = new Button();
            this.textBoxSaveName = new TextBox();
            this.groupBox1 = new GroupBox();
            this.label5 = new Label();
            this.listView2 = new ListView();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.label1 = new Label();
            this.domainUpDown1 = new DomainUpDown();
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
            this.buttonSaveAs.Click += new EventHandler(this.buttonSaveAs_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Parent = this;
            this.buttonClose.Text = "Close";
            // 
            // buttonImport
            // 
            resources.ApplyResources(this.buttonImport, "buttonImport");
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Text = "Import";
            this.buttonImport.Parent = this;
            this.buttonImport.Click += new EventHandler(this.buttonImport_Click);
            // 
            // textBoxSaveName
            // 
            resources.ApplyResources(this.textBoxSaveName, "textBoxSaveName");
            this.textBoxSaveName.Name = "textBoxSaveName";
            this.textBoxSaveName.Parent = this.groupBox1;
            this.textBoxSaveName.TextChanged += new EventHandler(this.textBoxSaveName_TextChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.listView2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.domainUpDown1);
            this.groupBox1.Controls.Add(this.textBoxSaveName);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "New baseline curve";
            this.groupBox1.Parent = this;
            this.groupBox1.TabStop = false;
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
            this.listView2.Columns.AddRange(new[]
                {
                    this.columnHeader4,
                    this.columnHeader5
                });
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
            this.label1.Text = "Paremeter value";
            this.label1.Parent = this.groupBox1;
            // 
            // domainUpDown1
            // 
            resources.ApplyResources(this.domainUpDown1, "domainUpDown1");
            this.domainUpDown1.Name = "domainUpDown1";
            this.domainUpDown1.ReadOnly = true;
            this.domainUpDown1.Parent = this.groupBox1;
            this.domainUpDown1.SelectedItemChanged += new EventHandler(this.domainUpDown1_SelectedItemChanged);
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
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.Text = "Saved baseline Curves";
            this.label4.Parent = this;
            // 
            // EditBaselineCurves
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
            this.Name = "EditBaselineCurves";
            this.Text = "Edit Baseline Curves";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private void buttonImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // FilterIndex 1 preselects the .xyc filter; the checks below choose the parser from
            // the file name itself, not from the chosen filter.
            openFileDialog.Filter = "(*.xyc)|*.xyc|(*.xy)|*.xy";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Any other extension reads nothing, and updateParameters below still lists
                // whatever curves were already loaded.
                if (openFileDialog.FileName.Trim().ToLower().EndsWith("xyc"))
                {
                    // OpenFile gives a read-only stream, and the reader closes it when parsing
                    // ends.
                    readNCurves(openFileDialog.OpenFile());
                }
                else if (openFileDialog.FileName.Trim().ToLower().EndsWith("xy"))
                {
                    readSingleCurve(openFileDialog.OpenFile());
                }
                // Runs even when the import failed part way, so curves read before the error are
                // still offered.
                updateParameters();
            }
            // Reached whether or not a file was picked.
            openFileDialog.Dispose();
        }

        /// <summary>
        /// .xyc format: a line with one token starts a new curve with that parameter value, and a
        /// line with two tokens adds an X/Y point to the most recent curve. Lines starting with "#"
        /// and lines with any other token count are skipped.
        /// </summary>
        private void readNCurves(Stream stream)
        {
            // Fixed "." separator so "2.5" parses as 2.5 whatever the current culture is.
            var numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";
            // Earlier curves are dropped even if this file fails to parse.
            curves.Clear();
            var streamReader = new StreamReader(stream);
            try
            {
                // Peek returns -1 at end of stream, so ReadLine in the loop does not return null.
                while (streamReader.Peek() >= 0)
                {
                    string text = streamReader.ReadLine();
                    // Only a "#" in the first column marks a comment; leading whitespace makes the
                    // line data.
                    if (!text.StartsWith("#"))
                    {
                        // Example: "1500" starts a curve with parameter value 1500, and a
                        // following "0.5 12.25" adds point (0.5, 12.25) to it.
                        var array = getTokens(text);
                        // A two-token line before any one-token line indexes curves at -1, which
                        // throws and ends the import through the catch below.
                        if (array.Length == 1)
                        {
                            curves.Add(new BaselineData(Convert.ToDouble(array[0], numberFormatInfo), defaultColor));
                        }
                        else if (array.Length == 2)
                        {
                            (curves[curves.Count - 1] as BaselineData).Add(new BaselinePoint(Convert.ToDouble(array[0], numberFormatInfo), Convert.ToDouble(array[1], numberFormatInfo)));
                        }
                    }
                }
            }
            catch
            {
                // Any parse error lands here; curves and points read before the failing line stay
                // in 'curves', including a partly filled last curve.
                MessageBox.Show(TextRepository.Instance.GetText("Plot.MapImportFailed.Text"));
            }
            // Closing the reader also closes the stream from OpenFile.
            streamReader.Close();
        }

        /// <summary>
        /// .xy format holds one curve with parameter value 0.0; every two-token line is a point of
        /// it.
        /// </summary>
        private void readSingleCurve(Stream stream)
        {
            var numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";
            curves.Clear();
            // The curve exists before reading starts, so a file with no point lines still yields
            // one curve with no points.
            curves.Add(new BaselineData(0.0, defaultColor));
            var streamReader = new StreamReader(stream);
            try
            {
                while (streamReader.Peek() >= 0)
                {
                    string text = streamReader.ReadLine();
                    if (!text.StartsWith("#"))
                    {
                        var array = getTokens(text);
                        // One-token lines, which .xyc reads as parameter values, are ignored here.
                        if (array.Length == 2)
                        {
                            (curves[0] as BaselineData).Add(new BaselinePoint(Convert.ToDouble(array[0], numberFormatInfo), Convert.ToDouble(array[1], numberFormatInfo)));
                        }
                    }
                }
            }
            catch
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.MapImportFailed.Text"));
            }
            streamReader.Close();
        }

        /// <summary>
        /// Tabs and spaces both separate, and runs of them count as one: "1.0 \t 2.5" gives ["1.0",
        /// "2.5"].
        /// </summary>
        private string[] getTokens(string line)
        {
            var arrayList = new ArrayList();
            foreach (string text in line.Split(new[]
                {
                    '\t',
                    ' '
                }))
            {
                // Split yields an empty string between adjacent separators and at the ends of the
                // line, and these are dropped here. An empty or blank line therefore gives an
                // empty array, and both readers skip it.
                if (text.Trim() != "")
                {
                    arrayList.Add(text);
                }
            }
            return (string[])arrayList.ToArray(typeof(string));
        }

        /// <summary>
        /// Item i of domainUpDown1 must stay the curve at index i of 'curves', because the
        /// selection handler indexes curves by SelectedIndex.
        /// </summary>
        private void updateParameters()
        {
            // Clearing the name disables Save until a new name is entered.
            textBoxSaveName.Text = "";
            // Cleared so that no entry from an earlier import remains; the items are rebuilt from
            // 'curves' in the same order.
            domainUpDown1.Items.Clear();
            foreach (BaselineData baselineData in curves)
            {
                // The label joins ValueString and Prefix with a space, the same way the point list
                // formats X and Y.
                var engineeringUnit = new EngineeringUnit(baselineData.ParameterValue);
                if (engineeringUnit.Value == 0.0)
                {
                    // A zero parameter value, as every .xy curve has, shows as a blank entry.
                    domainUpDown1.Items.Add(" ");
                }
                else
                {
                    domainUpDown1.Items.Add(engineeringUnit.ValueString + " " + engineeringUnit.Prefix);
                }
            }
            // Selecting the first item raises SelectedItemChanged, which fills the point list.
            domainUpDown1.SelectedIndex = domainUpDown1.Items.Count > 0 ? 0 : -1;
        }

        private void buttonSaveAs_Click(object sender, EventArgs e)
        {
            // The map is filed under the server of the node selected at the time of the click.
            string serverOfSelectedNode = ((ITreeElement)DataModelSubsystem.NodeService.SelectedElement).Id.Server;
            // A name has to be unique only within one server.
            if (maps.DisplayList.OfType<KeyValuePair<string, string>>().Any(item => item.Key == serverOfSelectedNode && item.Value == textBoxSaveName.Text))
            {
                // A duplicate name on the same server saves nothing and leaves 'maps' unchanged.
                MessageBox.Show(TextRepository.Instance.GetText("Plot.PerformanceMapUniqeName.Text"));
            }
            else if (textBoxSaveName.Text.StartsWith("_"))
            {
                // Only a leading underscore is refused here; other names pass straight to saving.
                MessageBox.Show(TextRepository.Instance.GetText("Plot.PerformanceMapNameInvalid.Text"));
            }
            else
            {
                // Curves are added in import order, so the map's curve order matches the
                // selector's.
                var performanceMap = new PerformanceMap(textBoxSaveName.Text)
                {
                    Server = serverOfSelectedNode
                };
                foreach (BaselineData baselineData in curves)
                {
                    performanceMap.Add(baselineData);
                }
                // Marks the saved map's values as shown rather than hidden.
                performanceMap.HideValues = false;
                // The pair is added before the server's list is built so the saved list includes
                // the new map.
                maps.DisplayList.Add(new KeyValuePair<string, string>(serverOfSelectedNode, performanceMap.Name));
                // Stores the map under the entered name; the display list written next holds only
                // this server's names.
                PerformanceMapSaver.SavePerformanceMap(serverOfSelectedNode, performanceMap, textBoxSaveName.Text);
                // Built after the Add above, so this server's list includes the new name.
                var referenceListOfServer = GetReferenceListOfServer(serverOfSelectedNode);
                PerformanceMapSaver.SaveDisplayList(serverOfSelectedNode, referenceListOfServer, c_PerformanceMapList);
                updateMapList();
            }
        }

        private void domainUpDown1_SelectedItemChanged(object sender, EventArgs e)
        {
            // The bounds check skips SelectedIndex -1, which is set when no curves were imported,
            // and any entry without a matching curve.
            if (domainUpDown1.SelectedIndex >= 0 && domainUpDown1.SelectedIndex < curves.Count)
            {
                // Cleared only when a curve is selected, then refilled with one row per point, X
                // in the first column and Y in the second.
                listView2.Items.Clear();
                foreach (BaselinePoint baselinePoint in (curves[domainUpDown1.SelectedIndex] as BaselineData))
                {
                    var engineeringUnit = new EngineeringUnit(baselinePoint.X);
                    var engineeringUnit2 = new EngineeringUnit(baselinePoint.Y);
                    listView2.Items.Add(new ListViewItem(new[]
                        {
                            engineeringUnit.ValueString + " " + engineeringUnit.Prefix,
                            engineeringUnit2.ValueString + " " + engineeringUnit2.Prefix
                        }));
                }
            }
        }

        private void updateMapList()
        {
            // Rebuilt from every pair in 'maps', across all servers, in list order.
            listBox1.Items.Clear();
            foreach (KeyValuePair<string, string> keyValuePair in maps.DisplayList)
            {
                // Example: server "srvA" with map "pump" shows as "srvA: pump", which
                // buttonDelete_Click later splits back into its two parts.
                listBox1.Items.Add(keyValuePair.Key + ": " + keyValuePair.Value);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Entries have the form "server: name", as built in updateMapList.
            string text = listBox1.SelectedItem as string;
            if (listBox1.SelectedIndex != -1 && text != null)
            {
                // Splits only at the first colon: "srvA: pump: v2" gives ["srvA", "pump: v2"]
                // after trimming.
                var array = (from item in text.Split(new[]
                        {
                            ":"
                        }, 2, StringSplitOptions.RemoveEmptyEntries) select item.Trim()).ToArray();
                string serverName = array[0];
                string fileName = array[1];
                // If no pair matches, FirstOrDefault yields a default pair with null key and
                // value, and the Remove below then finds nothing to remove.
                var keyValuePair = maps.DisplayList.OfType<KeyValuePair<string, string>>().FirstOrDefault(pair => pair.Key == serverName && pair.Value == fileName);
                // The pair is removed before the server's list is built so the saved list no
                // longer names the deleted map.
                maps.DisplayList.Remove(keyValuePair);
                var referenceListOfServer = GetReferenceListOfServer(serverName);
                // The map is deleted before the shorter name list is saved for the same server.
                PerformanceMapSaver.DeleteMap(serverName, fileName);
                PerformanceMapSaver.SaveDisplayList(serverName, referenceListOfServer, c_PerformanceMapList);
                updateMapList();
            }
        }

        /// <summary>
        /// Builds the list saved for one server: the map names of that server only, without the
        /// server key.
        /// </summary>
        private ReferenceDisplayList GetReferenceListOfServer(string serverName)
        {
            // Names keep the order they have in 'maps', and pairs of other servers are left out.
            var list = (from item in maps.DisplayList.OfType<KeyValuePair<string, string>>().Where(item => item.Key == serverName)
                        select item.Value).ToList();
            var referenceDisplayList = new ReferenceDisplayList();
            referenceDisplayList.DisplayList.AddRange(list);
            return referenceDisplayList;
        }

        private void textBoxSaveName_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text, even blanks, enables Save; the name checks in buttonSaveAs_Click
            // run only on click.
            buttonSaveAs.Enabled = textBoxSaveName.Text.Length > 0;
        }
    }
}
