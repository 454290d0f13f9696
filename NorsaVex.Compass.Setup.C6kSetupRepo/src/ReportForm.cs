/*
 * Shows one report in a PerpetuumSoft ReportViewer, with a Designer button panel above it.
 * InitializeComponent creates the report manager, the two file slots and the CSV, Excel and PDF
 * export filters, all owned by the components container. On Load, the Report caption chooses a
 * slot: the test slot if it equals the localized test caption, otherwise the setup slot. The
 * viewer then renders that slot, and the manager's GetReportParameter handler fills the template
 * parameters. The Designer button edits the template of the same slot that Load chose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PerpetuumSoft.Reporting.Export;
using PerpetuumSoft.Reporting.Export.Csv;
using PerpetuumSoft.Reporting.Export.Excel;
using PerpetuumSoft.Reporting.Export.Pdf;
using PerpetuumSoft.Reporting.Components;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass;
using PerpetuumSoft.Reporting.Rendering;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    /// <summary>
    /// Viewer window with two file-based template slots. The caller must set Report, the slot
    /// FilePath and the data sources before showing it, because Load reads them.
    /// </summary>
    public class ReportForm : Form
    {
        /// <summary>
        /// Owns the manager, slots and filters created in InitializeComponent, so Dispose(true)
        /// releases them all through this one container.
        /// </summary>
        private IContainer components;
        public ReportManager ReportManager;
        public PerpetuumSoft.Reporting.View.ReportViewer ReportViewer;
        /// <summary>
        /// Internal, so code in this assembly, such as the context menu handler, can set FilePath
        /// and ReportName before the form is shown.
        /// </summary>
        internal FileReportSlot FileSetupReport;
        internal FileReportSlot FileTestReport;

        private CsvExportFilter csvExportFilter;
        
        private ExcelExportFilter excelExportFilter;
        
        private PdfExportFilter pdfExportFilter;
        private Button buttonDesigner;
        private Panel panelDesigner;

        /// <summary>
        /// Holds the menu caption; comparing it with the test caption selects the test slot instead
        /// of the setup slot.
        /// </summary>
        public string Report = string.Empty; 

        public ReportForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            PerpetuumSoft.Reporting.Export.ExtraParameters extraParameters1 = new PerpetuumSoft.Reporting.Export.ExtraParameters();
            PerpetuumSoft.Reporting.Export.ExtraParameters extraParameters2 = new PerpetuumSoft.Reporting.Export.ExtraParameters();
            PerpetuumSoft.Reporting.Export.ExtraParameters extraParameters3 = new PerpetuumSoft.Reporting.Export.ExtraParameters();
            this.FileSetupReport = new PerpetuumSoft.Reporting.Components.FileReportSlot(this.components);
            this.FileTestReport = new PerpetuumSoft.Reporting.Components.FileReportSlot(this.components);
            this.csvExportFilter = new PerpetuumSoft.Reporting.Export.Csv.CsvExportFilter(this.components);
            this.excelExportFilter = new PerpetuumSoft.Reporting.Export.Excel.ExcelExportFilter(this.components);
            this.pdfExportFilter = new PerpetuumSoft.Reporting.Export.Pdf.PdfExportFilter(this.components);
            this.ReportManager = new PerpetuumSoft.Reporting.Components.ReportManager(this.components);
            this.ReportViewer = new PerpetuumSoft.Reporting.View.ReportViewer();
            this.panelDesigner = new System.Windows.Forms.Panel();
            this.buttonDesigner = new System.Windows.Forms.Button();
            this.panelDesigner.SuspendLayout();
            this.SuspendLayout();
            // 
            // ReportManager
            // 
            this.ReportManager.DataSources = new PerpetuumSoft.Reporting.Components.ObjectPointerCollection(new string[] {}, new object[] {});
            this.ReportManager.OwnerForm = this;
            this.ReportManager.Reports.AddRange(new PerpetuumSoft.Reporting.Components.ReportSlot[] {
            this.FileSetupReport,
            this.FileTestReport});
            this.ReportManager.GetReportParameter += new PerpetuumSoft.Reporting.Components.GetReportParameterEventHandler(this.reportManager1_GetReportParameter);
            // 
            // FileSetupReport
            // 
            this.FileSetupReport.FilePath = "";
            this.FileSetupReport.ReportName = "Setup Report";
            this.FileSetupReport.ReportScriptType = typeof(PerpetuumSoft.Reporting.Rendering.ReportScriptBase);
            // 
            // FileTestReport
            // 
            this.FileTestReport.FilePath = "";
            this.FileTestReport.ReportName = "Test Report";
            this.FileTestReport.ReportScriptType = typeof(PerpetuumSoft.Reporting.Rendering.ReportScriptBase);
            // 
            // pdfExportFilter
            // 
            this.pdfExportFilter.ChangePermissionsPassword = null;
            this.pdfExportFilter.Compress = true;
            this.pdfExportFilter.ExtraParameters = extraParameters3;
            this.pdfExportFilter.UserPassword = null;
            // 
            // excelExportFilter
            // 
            this.excelExportFilter.ExtraParameters = extraParameters2;
            this.excelExportFilter.WithoutPageBreaks = false;
            // 
            // csvExportFilter
            // 
            this.csvExportFilter.ExtraParameters = extraParameters1;
            // 
            // ReportViewer
            // 
            this.ReportViewer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ReportViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReportViewer.Location = new System.Drawing.Point(0, 48);
            this.ReportViewer.Name = "ReportViewer";
            this.ReportViewer.PageIndex = 0;
            this.ReportViewer.ShowDesigner = false;
            this.ReportViewer.Size = new System.Drawing.Size(942, 468);
            this.ReportViewer.SplashForm = null;
            this.ReportViewer.TabIndex = 3;
            this.ReportViewer.ViewMode = PerpetuumSoft.Reporting.View.ViewMode.AutoPage;
            // 
            // panelDesigner
            // 
            this.panelDesigner.Controls.Add(this.buttonDesigner);
            this.panelDesigner.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDesigner.Location = new System.Drawing.Point(0, 0);
            this.panelDesigner.Name = "panelDesigner";
            this.panelDesigner.Size = new System.Drawing.Size(942, 48);
            this.panelDesigner.TabIndex = 2;
            // 
            // buttonDesigner
            // 
            this.buttonDesigner.Location = new System.Drawing.Point(13, 11);
            this.buttonDesigner.Name = "buttonDesigner";
            this.buttonDesigner.Size = new System.Drawing.Size(88, 24);
            this.buttonDesigner.TabIndex = 3;
            this.buttonDesigner.Text = "Designer";
            this.buttonDesigner.Click += new System.EventHandler(this.buttonDesigner_Click);
            // 
            // ReportForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(942, 516);
            this.Controls.Add(this.ReportViewer);
            this.Controls.Add(this.panelDesigner);
            this.Name = "ReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ReportForm";
            this.Load += new System.EventHandler(this.ReportForm_Load);
            this.panelDesigner.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs when ShowDialog first shows the form, so anything set after ShowDialog returns is
        /// too late for this render.
        /// </summary>
        private void ReportForm_Load(object sender, EventArgs e)
        {
            // The designer button panel is shown only when ShowReportToolsDesigner is set.
            this.panelDesigner.Visible = CLController.Instance.ShowReportToolsDesigner;
            if (Report == CLTextRepository.Instance.GetText("C6k_SetupReport.testReportMenu.Text"))
            {
                ReportViewer.Source = FileTestReport;
                FileTestReport.ReportName = Report;
                // Load runs once per form, so the handler is attached once.
                FileTestReport.RenderCompleted += new EventHandler(this.reportSlot_RenderCompleted);
            }
            else
            {
                ReportViewer.Source = FileSetupReport;
                // This sets ReportName to Report again, so the slot name follows the caption even
                // when the caller left the design-time "Setup Report".
                FileSetupReport.ReportName = Report;
                FileSetupReport.RenderCompleted += new EventHandler(this.reportSlot_RenderCompleted);
            }
            
            // Report holds a caption, not a text key, yet it is passed to GetText as the key here;
            // the title is whatever the repository returns for that string.
            this.Text = CLTextRepository.Instance.GetText(Report);
            // Renders with the data sources that were added before the form was shown.
            ReportViewer.RefreshReport();
        }

        private void reportSlot_RenderCompleted(object sender, EventArgs e)
        {
        }

        private void buttonDesigner_Click(object sender, EventArgs e)
        {
            // This repeats Load's caption comparison, so the template opened for editing is the
            // one being viewed.
            if (Report == CLTextRepository.Instance.GetText("C6k_SetupReport.testReportMenu.Text"))
            {
                this.FileTestReport.DesignTemplate();
            }
            else
            {
                this.FileSetupReport.DesignTemplate();
            }
        }

        /// <summary>
        /// Fills the template's "User" and "ReportName" parameters. Each lookup has its own try, so
        /// a template lacking one still gets the other and still renders.
        /// </summary>
        private void reportManager1_GetReportParameter(object sender, PerpetuumSoft.Reporting.Components.GetReportParameterEventArgs e)
        {
            try
            {
                if (e.Parameters["User"] != null)
                {
                    e.Parameters["User"].Value = SystemInformation.UserName;
                }
            }
            catch (Exception){ }

            try
            {
                if (e.Parameters["ReportName"] != null)
                {
                    // This gets the caption held in Report, not the slot's design-time name.
                    e.Parameters["ReportName"].Value = Report;
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Prepares only the setup slot; for the test report it does nothing.
        /// </summary>
        public void Show_Report()
        {
            if (Report != CLTextRepository.Instance.GetText("C6k_SetupReport.testReportMenu.Text"))
            {
                FileSetupReport.Prepare();
            }
        }
    }
}
