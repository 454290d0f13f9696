namespace NorsaVex.Compass.Plot.Xplorer {
    partial class SpectrumXplorer {

        private void InitializeComponent() {
            this.splitter6 = new System.Windows.Forms.Splitter();
            this.trend = new ChartFX.WinForms.Chart();
            this.cutReadout = new NorsaVex.Compass.Plot.CursorReadOut();
            this.harmoReadout = new NorsaVex.Compass.Plot.Cursor3TabReadout(new int[] {80, 120, 190}, -1);
            this.sidebandReadout = new NorsaVex.Compass.Plot.Cursor3TabReadout(new int[] {80, 120, 190}, -1);
            this.deltadiffReadout = new NorsaVex.Compass.Plot.Cursor3TabReadout(new int[] {80, 120, 140}, -1);
            this.Panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.panel1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trend)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel2
            // 
            this.Panel2.Location = new System.Drawing.Point(0, 394);
            this.Panel2.Size = new System.Drawing.Size(535, 100);
            // 
            // chart
            // 
            this.chart.RandomData.Points = 5;
            this.chart.RandomData.Series = 2;
            this.chart.Size = new System.Drawing.Size(535, 391);
            this.chart.ToolBar.Visible = true;
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.deltadiffReadout);
            this.rightPanel.Controls.Add(this.sidebandReadout);
            this.rightPanel.Controls.Add(this.harmoReadout);
            this.rightPanel.Controls.Add(this.cutReadout);
            this.rightPanel.Controls.Add(this.trend);
            this.rightPanel.Controls.Add(this.splitter6);
            this.rightPanel.Controls.SetChildIndex(this.displayedMeasurements, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter3, 0);
            this.rightPanel.Controls.SetChildIndex(this.readOut, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter4, 0);
            this.rightPanel.Controls.SetChildIndex(this.limitReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.splitter6, 0);
            this.rightPanel.Controls.SetChildIndex(this.trend, 0);
            this.rightPanel.Controls.SetChildIndex(this.cutReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.harmoReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.sidebandReadout, 0);
            this.rightPanel.Controls.SetChildIndex(this.deltadiffReadout, 0);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 391);
            // 
            // displayedMeasurements
            // 
            this.displayedMeasurements.Size = new System.Drawing.Size(200, 48);
            // 
            // selectorPlot
            // 
            this.selectorPlot.Size = new System.Drawing.Size(535, 100);
            // 
            // splitter3
            // 
            this.splitter3.Location = new System.Drawing.Point(0, 48);
            // 
            // splitter4
            // 
            this.splitter4.Location = new System.Drawing.Point(0, 99);
            // 
            // limitReadout
            // 
            this.limitReadout.Location = new System.Drawing.Point(0, 102);
            this.limitReadout.Size = new System.Drawing.Size(200, 98);
            // 
            // readOut
            // 
            this.readOut.BackColor = System.Drawing.SystemColors.Control;
            this.readOut.Location = new System.Drawing.Point(0, 51);
            this.readOut.Size = new System.Drawing.Size(200, 84);
            this.readOut.TimeAndSpeedVisible = true;
            // 
            // splitter6
            // 
            this.splitter6.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter6.Enabled = false;
            this.splitter6.Location = new System.Drawing.Point(0, 200);
            this.splitter6.Name = "splitter6";
            this.splitter6.Size = new System.Drawing.Size(200, 3);
            this.splitter6.TabIndex = 20;
            this.splitter6.TabStop = false;
            this.splitter6.Visible = false;
            // 
            // trend
            // 
            this.trend.AllowDrop = true;
            this.trend.AxesStyle = ChartFX.WinForms.AxesStyle.None;
            this.trend.AxisX.Visible = false;
            this.trend.AxisY.Visible = false;
            this.trend.BackColor = System.Drawing.SystemColors.Control;
            this.trend.Border = new ChartFX.WinForms.Adornments.SimpleBorder(ChartFX.WinForms.Adornments.SimpleBorderType.Line, System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(138))))));
            this.trend.ContextMenus = false;
            this.trend.Dock = System.Windows.Forms.DockStyle.Top;
            this.trend.Location = new System.Drawing.Point(0, 203);
            this.trend.Name = "trend";
            this.trend.PlotAreaColor = System.Drawing.Color.Black;
            this.trend.PlotAreaMargin.Bottom = 5;
            this.trend.PlotAreaMargin.Left = 5;
            this.trend.PlotAreaMargin.Right = 15;
            this.trend.PlotAreaMargin.Top = 5;
            this.trend.Size = new System.Drawing.Size(200, 132);
            this.trend.TabIndex = 21;
            this.trend.Visible = false;
            // 
            // cutReadout
            // 
            this.cutReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.cutReadout.ListboxVisible = true;
            this.cutReadout.Location = new System.Drawing.Point(0, 203);
            this.cutReadout.Name = "cutReadout";
            this.cutReadout.Padding = new System.Windows.Forms.Padding(5);
            this.cutReadout.Size = new System.Drawing.Size(200, 52);
            this.cutReadout.TabIndex = 22;
            // 
            // harmoReadout
            // 
            this.harmoReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.harmoReadout.ListboxVisible = true;
            this.harmoReadout.Location = new System.Drawing.Point(0, 255);
            this.harmoReadout.Name = "harmoReadout";
            this.harmoReadout.Padding = new System.Windows.Forms.Padding(5);
            this.harmoReadout.Size = new System.Drawing.Size(200, 70);
            this.harmoReadout.TabIndex = 23;
            // 
            // sidebandReadout
            // 
            this.sidebandReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.sidebandReadout.ListboxVisible = true;
            this.sidebandReadout.Location = new System.Drawing.Point(0, 325);
            this.sidebandReadout.Name = "sidebandReadout";
            this.sidebandReadout.Padding = new System.Windows.Forms.Padding(5);
            this.sidebandReadout.Size = new System.Drawing.Size(200, 100);
            this.sidebandReadout.TabIndex = 24;
            // 
            // deltadiffReadout
            // 
            this.deltadiffReadout.Dock = System.Windows.Forms.DockStyle.Top;
            this.deltadiffReadout.ListboxVisible = true;
            this.deltadiffReadout.Location = new System.Drawing.Point(0, 430);
            this.deltadiffReadout.Name = "deltadiffReadout";
            this.deltadiffReadout.Padding = new System.Windows.Forms.Padding(5);
            this.deltadiffReadout.Size = new System.Drawing.Size(200, 110);
            this.deltadiffReadout.TabIndex = 25;
            // 
            // SpectrumXplorer
            // 
            this.Name = "SpectrumXplorer";
            this.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.rightPanel.ResumeLayout(false);
            this.rightPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trend)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
