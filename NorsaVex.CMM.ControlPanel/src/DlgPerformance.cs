/*
 * Lists the recorded runs of a performance data collector set and lets the user open each run's
 * data. On load a PerfDataCollSetProvider is created for the named set. If it is not valid, the
 * browser pane shows a resource message. Otherwise FillList adds one list row per
 * PerformanceEntry, with a date label and two image buttons embedded in columns 1 to 3. Each
 * button carries a file path in Data: the log button hands it to perfmon through RunProcess, and
 * the report button opens it in the browser pane. Column widths are held fixed.
 */
namespace NorsaVex.CMM.ControlPanel
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using Performance;
    using Performance.Controls;

    /// <summary>
    /// Dialog for showing CMM performance data of last runs.
    /// </summary>
    public class DlgPerformance : Form
    {
        #region "Fields"

        /// <summary>
        /// Created in DlgPerformanceLoad, so it is null until the form has loaded; FillList depends
        /// on it being set first.
        /// </summary>
        private PerfDataCollSetProvider _perfDataCollSetProvider;
        private IContainer components;
        private ButtonLine btnLine;
        private System.Windows.Forms.ImageList btnImgList;
        private System.Windows.Forms.WebBrowser webBrowser;
        private ListViewEx listViewEx;
        private System.Windows.Forms.ColumnHeader colHeadNum;
        private System.Windows.Forms.ColumnHeader colHeadDate;
        private System.Windows.Forms.ColumnHeader colHeadPerfMonLog;
        private System.Windows.Forms.ColumnHeader colHeadPerfMonSum;
        private System.Windows.Forms.SplitContainer splitContainer;

        #endregion

        #region "Constructor/Destructor"

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DlgPerformance()
        {
            // Besides building the controls, this wires Load to DlgPerformanceLoad, so the
            // provider and the list are built when the form is first shown, not here.
            this.InitializeComponent();
        }

        #endregion

        #region "Private properties"

        /// <summary>
        /// Log4Net logging object.
        /// </summary>
        private readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DlgPerformance));

        #endregion

        #region "Private methods"

        /// <summary>
        /// Event handler for dialog load.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Arguments.</param>
        private void DlgPerformanceLoad(object sender, System.EventArgs e)
        {
            //// Create provider class.
            this._perfDataCollSetProvider = new PerfDataCollSetProvider("NorsaVex CMM", "CMM Performance Counter");

            //// Check CMM installer started.
            if (!this._perfDataCollSetProvider.IsValid)
            {
                //// Show a message that no data available
                this.webBrowser.DocumentText = Resources.InstallerStartedWebPageMsg;
                // Leaving here skips FillList, so the list view stays empty and only the message
                // is visible.
                return;
            }

            //// Fill list view.
            this.FillList();
        }

        /// <summary>
        /// Button click event handler for Performance Monitor CSV button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void BtnPerfMonClick(object sender, System.EventArgs e)
        {
            // Every log button shares this handler; the sender is the clicked ButtonEx, whose Data
            // tells which run it belongs to.
            ButtonEx btnEx = sender as ButtonEx;
            if (btnEx != null)
            {
                // Data holds the entry's LogFileName set in FillList; the button was enabled only
                // if that file existed when the list was filled.
                string filename = (string) btnEx.Data;
                // The quotes keep a path with spaces as one argument, e.g. C:\Perf Logs\a.blg
                // becomes /sys /open "C:\Perf Logs\a.blg".
                string arguments = string.Format("/sys /open \"{0}\"", filename);
                // RunProcess waits for perfmon to exit, so this handler returns only after perfmon
                // is closed; a non-zero result is logged once more here.
                if (this.RunProcess("perfmon", arguments) != 0)
                {
                    this.Log.ErrorFormat("Processing 'perfmon {0}' failed.", arguments);
                }
            }
            else 
            {
                this.Log.Error("Clicked on button casted as NULL.");
            }
        }

        /// <summary>
        /// Button click event handler for summary button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void BtnSummaryClick(object sender, System.EventArgs e)
        {
            ButtonEx btnEx = sender as ButtonEx;
            if (btnEx != null)
            {
                string filename = (string)btnEx.Data;
                // The report path from ReportFileName is turned into a URI and the browser pane
                // navigates to it; the button is enabled only when ReportFileExist was true while
                // filling.
                this.webBrowser.Url = new System.Uri(filename);
            }
            else
            {
                this.Log.Error("Clicked on button casted as NULL.");
            }
        }

        /// <summary>
        /// On column width changing...
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void ListViewExColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            //// Cancel column width changing events.
            e.Cancel = true;
            // Besides cancelling, NewWidth is reset to the current width, so each column keeps the
            // width applied from the form resources.
            e.NewWidth = this.listViewEx.Columns[e.ColumnIndex].Width;
        }

        /// <summary>
        /// Fill list view with performance data entries.
        /// </summary>
        private void FillList()
        {
            // ToList takes a snapshot of the provider's entries before the rows are built. The
            // provider answers null when the counter category is missing (it has logged why); the
            // list then stays empty.
            foreach (PerformanceEntry perf in (this._perfDataCollSetProvider.GetDataCollection() ?? Enumerable.Empty<PerformanceEntry>()).ToList())
            {
                //// Create new list view item.
                var newItem = new ListViewItem();
                // The item is added before its embedded controls because AddEmbeddedControl
                // addresses rows by index; IndexOf then yields that row, e.g. 0 for the first
                // entry. Below, a folder path such as D:\Logs\Run_12345678-000042 reduces to
                // 000042 and the label shows the date with "(42)"; a path the pattern does not
                // match is shown whole.
                this.listViewEx.Items.Add(newItem);

                //// Get index of newly created item.
                int index = this.listViewEx.Items.IndexOf(newItem);

                //// Get performance log index from folder name.
                string idxText = new System.Text.RegularExpressions.Regex(
                        @".*_\d{8,}-(?<idx>\d{6,})", 
                        System.Text.RegularExpressions.RegexOptions.Compiled)
                        .Replace(perf.Path, "${idx}");

                //// Create new label for date.
                var lblDate = new Label
                    {
                        Text = string.Format("{0} ({1})", perf.TimeStamp.ToShortDateString(), idxText.TrimStart(new[] { '0' })),
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter
                    };

                //// Add embedded control for date.
                this.listViewEx.AddEmbeddedControl(lblDate, 1, index);

                //// Check log file exists.
                bool logFileExist = System.IO.File.Exists(perf.LogFileName);

                //// Create new button for perfmon CSV.
                var btnPerfMon = new ButtonEx
                    {
                        Name = index.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        Data = perf.LogFileName,
                        FlatStyle = FlatStyle.Flat,
                        Width = 16,
                        Height = 16,
                        ImageList = this.btnImgList,
                        ImageIndex = 0,
                        Enabled = logFileExist
                    };
                // Giving the flat border the form's back color makes it blend into the background,
                // leaving only the 16x16 image visible.
                btnPerfMon.FlatAppearance.BorderColor = this.BackColor;
                btnPerfMon.Click += this.BtnPerfMonClick;

                //// Add embeded control for perfmon CSV.
                this.listViewEx.AddEmbeddedControl(btnPerfMon, 2, index);

                //// Create new button for report.
                var btnReport = new ButtonEx
                    {
                        Name = index.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        Data = perf.ReportFileName,
                        FlatStyle = FlatStyle.Flat,
                        Width = 16,
                        Height = 16,
                        ImageList = this.btnImgList,
                        ImageIndex = 1,
                        Enabled = perf.ReportFileExist
                    };
                btnReport.FlatAppearance.BorderColor = this.BackColor;
                // The report button uses image 1 of btnImgList and opens its file in the browser
                // pane instead of starting a process.
                btnReport.Click += this.BtnSummaryClick;

                //// Add embeded control for report.
                this.listViewEx.AddEmbeddedControl(btnReport, 3, index);
            }
        }

        /// <summary>
        /// Run external process synchronous.
        /// </summary>
        /// <param name="fileName">Filename of application to start.</param>
        /// <param name="arguments">Arguments.</param>
        /// <returns>0 on success, 1 otherwise.</returns>
        private int RunProcess(string fileName, string arguments)
        {
            // Push puts RunProcess on log4net's thread context stack named Method and the using
            // pops it again, so each log line written inside carries that name.
            using (log4net.ThreadContext.Stacks["Method"].Push("RunProcess"))
            {
                try
                {
                    //// invoke external process.
                    var process = new System.Diagnostics.Process
                        {
                            StartInfo =
                                {
                                    UseShellExecute = false,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    FileName = fileName,
                                    Arguments = @arguments
                                }
                        };
                    // Start throws, for example when the executable is not found, and the catch
                    // below then returns 1; redirection works only because UseShellExecute is
                    // false.
                    process.Start();
                    // ReadToEnd returns only when the process closes its output, so this blocks
                    // until perfmon has finished; WaitForExit then makes ExitCode readable.
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    string msg = string.Format("Run external process...");
                    this.Log.Info(msg);
                    msg = string.Format("Call: '{0} {1}'", fileName, arguments);
                    this.Log.Debug(msg);

                    // Only the exit code decides the result; output and error text are logged just
                    // for a failing run.
                    if (process.ExitCode != 0)
                    {
                        msg = string.Format(
                            "Exit code: {0} - Msg: {1} - Error:{2}",
                            process.ExitCode,
                            output,
                            error);
                        this.Log.Error(msg);
                        return 1;
                    }

                    msg = string.Format("Successfull. Exit code: {0}", process.ExitCode);
                    this.Log.InfoFormat(msg);
                }
                catch (System.Exception e)
                {
                    string msg = string.Format("Error occured. Msg: {0}", e.Message);
                    this.Log.Fatal(msg);
                    return 1;
                }

                // Reached only after the process started and exited with code 0.
                return 0;
            }
        }

        #endregion

        #region "Model overrides"

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns btnImgList, which was created with this container, so disposing it
            // also releases the button images.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region "Windows form"

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                    typeof(DlgPerformance));
            this.btnImgList = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.listViewEx = new ListViewEx();
            this.colHeadNum = new System.Windows.Forms.ColumnHeader();
            this.colHeadDate = new System.Windows.Forms.ColumnHeader();
            this.colHeadPerfMonLog = new System.Windows.Forms.ColumnHeader();
            this.colHeadPerfMonSum = new System.Windows.Forms.ColumnHeader();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.btnLine = new NorsaVex.CMM.ControlPanel.ButtonLine();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();

            // imglist
            // 
            this.btnImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("btnImgList.ImageStream")));
            this.btnImgList.TransparentColor = System.Drawing.Color.Transparent;
            this.btnImgList.Images.SetKeyName(0, "PerfmonExeIcon16.png");
            this.btnImgList.Images.SetKeyName(1, "PerfmonLogIcon16.png");

            //// 
            //// splitContainer
            //// 
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.Name = "splitContainer";

            //// 
            //// splitContainer.Panel1
            //// 
            this.splitContainer.Panel1.Controls.Add(this.listViewEx);

            //// 
            //// splitContainer.Panel2
            //// 
            this.splitContainer.Panel2.Controls.Add(this.webBrowser);

            //// 
            //// listViewData
            //// 
            this.listViewEx.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.colHeadNum, 
                this.colHeadDate, 
                this.colHeadPerfMonLog, 
                this.colHeadPerfMonSum });
            resources.ApplyResources(this.listViewEx, "listViewEx");
            this.listViewEx.GridLines = true;
            this.listViewEx.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewEx.Name = "listViewEx";
            this.listViewEx.StateImageList = this.btnImgList;
            this.listViewEx.UseCompatibleStateImageBehavior = false;
            this.listViewEx.View = System.Windows.Forms.View.Details;
            this.listViewEx.ColumnWidthChanging += this.ListViewExColumnWidthChanging;

            //// 
            //// colHeadNum
            //// 
            resources.ApplyResources(this.colHeadNum, "colHeadNum");

            //// 
            //// colHeadDate
            //// 
            resources.ApplyResources(this.colHeadDate, "colHeadDate");

            //// 
            //// colHeadPerfMonLog
            //// 
            resources.ApplyResources(this.colHeadPerfMonLog, "colHeadPerfMonLog");

            ////
            //// colHeadPerfMonSum
            resources.ApplyResources(this.colHeadPerfMonSum, "colHeadPerfMonSum");

            //// 
            //// webBrowser
            //// 
            resources.ApplyResources(this.webBrowser, "webBrowser");
            this.webBrowser.Name = "webBrowser";

            //// 
            //// btnLine
            //// 
            this.btnLine.CancelButtonEnabled = true;
            resources.ApplyResources(this.btnLine, "btnLine");
            this.btnLine.Name = "btnLine";
            this.btnLine.OKButtonEnabled = true;

            //// 
            //// DlgPerformance
            //// 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.btnLine);
            this.Name = "DlgPerformance";
            this.ShowInTaskbar = false;
            this.Load += this.DlgPerformanceLoad;
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        #endregion
    }
}
