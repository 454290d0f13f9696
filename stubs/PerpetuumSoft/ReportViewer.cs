// Stands in for PerpetuumSoft.Reporting.View (the commercial report engine's preview control and its template
// designer): a plain preview with the title lines and one grid per table, a toolbar to refresh and export through
// the export filters alive, and, when ShowDesigner is set, a button that opens the template in a text editor.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.DOM;
using PerpetuumSoft.Reporting.Export;

namespace PerpetuumSoft.Reporting.View
{
    public enum ViewMode
    {
        AutoPage
    }

    public class ReportViewer : UserControl
    {
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripDropDownButton exportButton = new ToolStripDropDownButton("Export");
        private readonly ToolStripButton designButton = new ToolStripButton("Design");
        private readonly Label titleLabel = new Label();
        private readonly TabControl tables = new TabControl();
        private bool showDesigner;

        public ReportViewer()
        {
            toolStrip.Items.Add(new ToolStripButton("Refresh", null, (s, e) => RefreshReport()));
            toolStrip.Items.Add(exportButton);
            toolStrip.Items.Add(designButton);
            exportButton.DropDownOpening += ExportButton_DropDownOpening;
            designButton.Visible = false;
            designButton.Click += (s, e) =>
            {
                if (Source != null)
                {
                    Source.DesignTemplate();
                    RefreshReport();
                }
            };

            titleLabel.Dock = DockStyle.Top;
            titleLabel.AutoSize = false;
            titleLabel.Height = 40;
            titleLabel.Font = new Font(Font, FontStyle.Bold);
            tables.Dock = DockStyle.Fill;
            toolStrip.Dock = DockStyle.Top;
            Controls.Add(tables);
            Controls.Add(titleLabel);
            Controls.Add(toolStrip);
        }

        public ReportSlot Source { get; set; }
        /// <summary>
        /// Only stored here: nothing in this stub reads PageIndex, so setting it changes nothing on
        /// screen, unlike the engine's viewer, where it moves to that page of the rendered
        /// document.
        /// </summary>
        public int PageIndex { get; set; }
        public Form SplashForm { get; set; }
        /// <summary>
        /// Also only stored, so the grids look the same whatever mode is set, unlike the engine's
        /// viewer, where the mode decides how pages are fitted into the view.
        /// </summary>
        public ViewMode ViewMode { get; set; }

        public bool ShowDesigner
        {
            get { return showDesigner; }
            set { designButton.Visible = showDesigner = value; }
        }

        /// <summary>Renders the source again and shows it; a failure is shown in place of the report.</summary>
        public void RefreshReport()
        {
            tables.TabPages.Clear();
            if (Source == null)
                return;
            try
            {
                Source.Prepare();
            }
            catch (Exception ex)
            {
                titleLabel.Text = "The report cannot be shown: " + ex.Message;
                titleLabel.ForeColor = Color.DarkRed;
                return;
            }

            Document document = Source.Document;
            titleLabel.ForeColor = ForeColor;
            titleLabel.Text = string.Join(Environment.NewLine, document.TitleLines);
            foreach (DocumentTable table in document.Tables)
            {
                DataTable data = new DataTable();
                foreach (string column in table.Columns)
                    data.Columns.Add(string.Empty).Caption = column;
                foreach (string[] row in table.Rows)
                    data.Rows.Add(row);

                DataGridView grid = new DataGridView
                {
                    Dock = DockStyle.Fill,
                    ReadOnly = true,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                    RowHeadersVisible = false,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                    DataSource = data
                };
                grid.DataBindingComplete += (s, e) =>
                {
                    for (int i = 0; i < grid.Columns.Count && i < table.Columns.Count; i++)
                        grid.Columns[i].HeaderText = table.Columns[i];
                };
                TabPage tab = new TabPage(table.Caption ?? string.Empty);
                tab.Controls.Add(grid);
                tables.TabPages.Add(tab);
            }
        }

        private void ExportButton_DropDownOpening(object sender, EventArgs e)
        {
            exportButton.DropDownItems.Clear();
            foreach (ExportFilter filter in ExportFilter.Available)
            {
                ExportFilter current = filter;
                exportButton.DropDownItems.Add(filter.Caption + "...", null, (s, a) => Export(current));
            }
        }

        private void Export(ExportFilter filter)
        {
            if (Source == null || Source.Document == null)
                return;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = filter.FileFilter;
                dialog.FileName = Source.ReportName;
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                    return;
                try
                {
                    filter.Export(Source.Document, dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(FindForm(), ex.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }

    /// <summary>The template designer: the template's text in an editor, saved back on OK.</summary>
    internal class TemplateEditorForm : Form
    {
        private readonly ReportSlot slot;
        private readonly TextBox text = new TextBox();

        public TemplateEditorForm(ReportSlot slot)
        {
            this.slot = slot;
            Text = "Report template - " + slot.ReportName;
            ClientSize = new Size(800, 600);
            StartPosition = FormStartPosition.CenterParent;

            text.Multiline = true;
            text.ScrollBars = ScrollBars.Both;
            text.WordWrap = false;
            text.AcceptsTab = true;
            text.Dock = DockStyle.Fill;
            text.Font = new Font(FontFamily.GenericMonospace, 9);
            try
            {
                text.Text = slot.LoadTemplate();
            }
            catch (Exception ex)
            {
                text.Text = string.Empty;
                MessageBox.Show(ex.Message, Text);
            }

            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            Button save = new Button { Text = "Save", Location = new Point(8, 6) };
            Button cancel = new Button { Text = "Cancel", Location = new Point(92, 6), DialogResult = DialogResult.Cancel };
            save.Click += Save_Click;
            buttons.Controls.Add(save);
            buttons.Controls.Add(cancel);
            CancelButton = cancel;
            Controls.Add(text);
            Controls.Add(buttons);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            try
            {
                slot.SaveTemplate(text.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text);
            }
        }
    }
}
