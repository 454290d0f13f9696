namespace NorsaVex.CMM.ControlPanel.StatisticsView
{
    partial class FrmStatisticsView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6"}, -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmStatisticsView));
            this.btUpdate = new System.Windows.Forms.Button();
            this.lvStatisticResults = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colStarted = new System.Windows.Forms.ColumnHeader();
            this.colStopped = new System.Windows.Forms.ColumnHeader();
            this.colStartedMeas = new System.Windows.Forms.ColumnHeader();
            this.colResults = new System.Windows.Forms.ColumnHeader();
            this.colAcceptedResults = new System.Windows.Forms.ColumnHeader();
            this.colRejectedResults = new System.Windows.Forms.ColumnHeader();
            this.lbStartStop = new System.Windows.Forms.Label();
            this.measuremenetStatisticsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.cbMachineStateFilter = new System.Windows.Forms.ComboBox();
            this.lblFilterByMachineState = new System.Windows.Forms.Label();
            this.lbFilterNameForText = new System.Windows.Forms.Label();
            this.txtFilterName = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.measuremenetStatisticsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // btUpdate
            // 
            this.btUpdate.Location = new System.Drawing.Point(12, 12);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(107, 23);
            this.btUpdate.TabIndex = 0;
            this.btUpdate.Text = "Update";
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // lvStatisticResults
            // 
            this.lvStatisticResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvStatisticResults.BackColor = System.Drawing.Color.White;
            this.lvStatisticResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colStarted,
            this.colStopped,
            this.colStartedMeas,
            this.colResults,
            this.colAcceptedResults,
            this.colRejectedResults});
            this.lvStatisticResults.FullRowSelect = true;
            this.lvStatisticResults.GridLines = true;
            this.lvStatisticResults.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            this.lvStatisticResults.Location = new System.Drawing.Point(127, 12);
            this.lvStatisticResults.Name = "lvStatisticResults";
            this.lvStatisticResults.Size = new System.Drawing.Size(745, 511);
            this.lvStatisticResults.TabIndex = 1;
            this.lvStatisticResults.UseCompatibleStateImageBehavior = false;
            this.lvStatisticResults.View = System.Windows.Forms.View.Details;
            this.lvStatisticResults.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvStatisticResults_ColumnClick);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 42;
            // 
            // colStarted
            // 
            this.colStarted.Text = "Start Time";
            this.colStarted.Width = 94;
            // 
            // colStopped
            // 
            this.colStopped.Text = "Last Stopped";
            this.colStopped.Width = 25;
            // 
            // colStartedMeas
            // 
            this.colStartedMeas.Text = "Starts";
            this.colStartedMeas.Width = 110;
            // 
            // colResults
            // 
            this.colResults.Text = "Results";
            this.colResults.Width = 96;
            // 
            // colAcceptedResults
            // 
            this.colAcceptedResults.Text = "Accepted Results";
            this.colAcceptedResults.Width = 112;
            // 
            // colRejectedResults
            // 
            this.colRejectedResults.Text = "Rejected Results";
            this.colRejectedResults.Width = 79;
            // 
            // lbStartStop
            // 
            this.lbStartStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbStartStop.AutoSize = true;
            this.lbStartStop.Location = new System.Drawing.Point(136, 539);
            this.lbStartStop.Name = "lbStartStop";
            this.lbStartStop.Size = new System.Drawing.Size(110, 13);
            this.lbStartStop.TabIndex = 2;
            this.lbStartStop.Text = "some placeholder text";
            // 
            // measuremenetStatisticsBindingSource
            // 
            this.measuremenetStatisticsBindingSource.DataSource = typeof(NorsaVex.CMM.ControlPanel.ControlService.MeasuremenetStatistics);
            // 
            // cbMachineStateFilter
            // 
            this.cbMachineStateFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMachineStateFilter.FormattingEnabled = true;
            this.cbMachineStateFilter.Items.AddRange(new object[] {
            "OFF",
            "Stopped",
            "Turning",
            "Run Up",
            "Running",
            "Coast Down",
            "Primary"});
            this.cbMachineStateFilter.Location = new System.Drawing.Point(12, 74);
            this.cbMachineStateFilter.Name = "cbMachineStateFilter";
            this.cbMachineStateFilter.Size = new System.Drawing.Size(107, 21);
            this.cbMachineStateFilter.TabIndex = 3;
            this.cbMachineStateFilter.SelectedIndexChanged += new System.EventHandler(this.cbMachineStateFilter_SelectedIndexChanged);
            // 
            // lblFilterByMachineState
            // 
            this.lblFilterByMachineState.AutoSize = true;
            this.lblFilterByMachineState.Location = new System.Drawing.Point(9, 47);
            this.lblFilterByMachineState.Name = "lblFilterByMachineState";
            this.lblFilterByMachineState.Size = new System.Drawing.Size(112, 13);
            this.lblFilterByMachineState.TabIndex = 4;
            this.lblFilterByMachineState.Text = "Filter by machine state";
            // 
            // lbFilterNameForText
            // 
            this.lbFilterNameForText.AutoSize = true;
            this.lbFilterNameForText.Location = new System.Drawing.Point(9, 113);
            this.lbFilterNameForText.Name = "lbFilterNameForText";
            this.lbFilterNameForText.Size = new System.Drawing.Size(96, 13);
            this.lbFilterNameForText.TabIndex = 5;
            this.lbFilterNameForText.Text = "Filter name for text:";
            // 
            // txtFilterName
            // 
            this.txtFilterName.Location = new System.Drawing.Point(12, 129);
            this.txtFilterName.Name = "txtFilterName";
            this.txtFilterName.Size = new System.Drawing.Size(107, 20);
            this.txtFilterName.TabIndex = 6;
            this.txtFilterName.Tag = "t";
            this.txtFilterName.TextChanged += new System.EventHandler(this.txtFilterName_TextChanged);
            // 
            // FrmStatisticsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 561);
            this.Controls.Add(this.txtFilterName);
            this.Controls.Add(this.lbFilterNameForText);
            this.Controls.Add(this.lblFilterByMachineState);
            this.Controls.Add(this.cbMachineStateFilter);
            this.Controls.Add(this.lbStartStop);
            this.Controls.Add(this.lvStatisticResults);
            this.Controls.Add(this.btUpdate);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(900, 600);
            this.Name = "FrmStatisticsView";
            this.Text = "View Statistics";
            this.Load += new System.EventHandler(this.frmStatisticsView_Load);
            ((System.ComponentModel.ISupportInitialize)(this.measuremenetStatisticsBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btUpdate;
        private System.Windows.Forms.ListView lvStatisticResults;
        private System.Windows.Forms.BindingSource measuremenetStatisticsBindingSource;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colStarted;
        private System.Windows.Forms.ColumnHeader colStopped;
        private System.Windows.Forms.ColumnHeader colStartedMeas;
        private System.Windows.Forms.ColumnHeader colResults;
        private System.Windows.Forms.ColumnHeader colAcceptedResults;
        private System.Windows.Forms.ColumnHeader colRejectedResults;
        private System.Windows.Forms.Label lbStartStop;
        private System.Windows.Forms.ComboBox cbMachineStateFilter;
        private System.Windows.Forms.Label lblFilterByMachineState;
        private System.Windows.Forms.Label lbFilterNameForText;
        private System.Windows.Forms.TextBox txtFilterName;
    }
}
