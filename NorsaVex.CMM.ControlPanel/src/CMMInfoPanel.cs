/*
 * A status strip control. It shows the output buffer level as percentage text plus a 16 by 16 bar
 * image, the output speed, and a message row with an icon. Two private handlers parse numeric
 * strings with the invariant culture and write the results into labels. The buffer handler also
 * asks the CMMIcon instance for a redrawn bar. CMMIcon keeps one bitmap and one gradient brush for
 * its lifetime and repaints that same bitmap on each GetImage call, so each image it returns is
 * the same object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// InfoPanel shows additional information about the app.
	/// </summary>
	public class CMMInfoPanel : System.Windows.Forms.UserControl
	{
		//	Output buffer level label et al.
		private System.Windows.Forms.Label lblOutputBufferLevel;
		private System.Windows.Forms.PictureBox pbBufferLevel;
		private System.Windows.Forms.PictureBox pbMsgIcon;
		private System.Windows.Forms.Label lblMessage;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lblOutputSpeed;
		private System.Windows.Forms.Label label2;

		public CMMInfoPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Created after InitializeComponent; the buffer handler needs it for every bar image,
            // so it must exist before any level is shown.
            cmmIcon = new CMMIcon();
		}

		#region implementation
		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pbBufferLevel = new System.Windows.Forms.PictureBox();
            this.lblOutputBufferLevel = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbMsgIcon = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblOutputSpeed = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbBufferLevel
            // 
            this.pbBufferLevel.Location = new System.Drawing.Point(96, 0);
            this.pbBufferLevel.Name = "pbBufferLevel";
            this.pbBufferLevel.Size = new System.Drawing.Size(24, 24);
            this.pbBufferLevel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbBufferLevel.TabIndex = 0;
            this.pbBufferLevel.TabStop = false;
            // 
            // lblOutputBufferLevel
            // 
            this.lblOutputBufferLevel.ForeColor = System.Drawing.Color.Black;
            this.lblOutputBufferLevel.Location = new System.Drawing.Point(120, 0);
            this.lblOutputBufferLevel.Name = "lblOutputBufferLevel";
            this.lblOutputBufferLevel.Size = new System.Drawing.Size(72, 23);
            this.lblOutputBufferLevel.TabIndex = 1;
            this.lblOutputBufferLevel.Text = "Connecting...";
            this.lblOutputBufferLevel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.lblMessage.Location = new System.Drawing.Point(24, -1);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(328, 22);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbMsgIcon
            // 
            this.pbMsgIcon.Location = new System.Drawing.Point(2, 2);
            this.pbMsgIcon.Name = "pbMsgIcon";
            this.pbMsgIcon.Size = new System.Drawing.Size(16, 16);
            this.pbMsgIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbMsgIcon.TabIndex = 0;
            this.pbMsgIcon.TabStop = false;
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Output buffer level:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.lblMessage);
            this.panel1.Controls.Add(this.pbMsgIcon);
            this.panel1.Location = new System.Drawing.Point(0, 32);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 24);
            this.panel1.TabIndex = 3;
            // 
            // lblOutputSpeed
            // 
            this.lblOutputSpeed.ForeColor = System.Drawing.Color.Black;
            this.lblOutputSpeed.Location = new System.Drawing.Point(272, 0);
            this.lblOutputSpeed.Name = "lblOutputSpeed";
            this.lblOutputSpeed.Size = new System.Drawing.Size(72, 23);
            this.lblOutputSpeed.TabIndex = 1;
            this.lblOutputSpeed.Text = "0";
            this.lblOutputSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(200, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "Output speed:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // CMMInfoPanel
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblOutputBufferLevel);
            this.Controls.Add(this.pbBufferLevel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblOutputSpeed);
            this.Controls.Add(this.label2);
            this.Name = "CMMInfoPanel";
            this.Size = new System.Drawing.Size(360, 72);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion

		#region public interface
		public void ConnectCMM()
		{
		}

		public void DisconnectCMM()
		{
		}

		/// <summary>
		/// shows a message with an icon
		/// </summary>
		/// <param name="text"></param>
		/// <param name="icon"></param>
		public void ShowMessage(string text, System.Drawing.Icon icon)
		{
			lblMessage.Text = text;
			// Converts the icon handle to a bitmap for the picture box; a null icon fails here
			// with a NullReferenceException after the text has already been set.
			pbMsgIcon.Image = Bitmap.FromHicon(icon.Handle);
		}
		#endregion
		#region private
		/// <summary>
		/// shows the output buffer level
		/// </summary>
		/// <param name="valString"></param>
		private void HandleOutputBufferState(string valString)
		{
			// Stays 0 when parsing fails, so a bad string is shown as a stopped buffer at 0.00 %
			// once the error box is closed.
			float val = 0.0f;
			try 
			{
				val = Convert.ToSingle(valString, NumberFormatInfo.InvariantInfo);
			}
			catch(FormatException)
			{
				MessageBox.Show("Error in HandleOutputBufferValue", "CMM Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(Exception)
			{
				MessageBox.Show("Error in HandleOutputBufferValue", "CMM Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// The sign carries the running state: a positive value means running, zero or negative
			// means stopped, and the magnitude is the level as a fraction. For example -0.25 gives
			// a red "25.00 %" label and a blue bar 4 pixels high.
			bool isRunning = (val > 0.0f);
			val = Math.Abs(val);
			// The percent format multiplies by 100, so 0.45 is shown as "45.00 %".
			lblOutputBufferLevel.Text = val.ToString("0.00 %");
			if (isRunning)
			{
				lblOutputBufferLevel.ForeColor = Color.Black;
			}
			else
			{
				lblOutputBufferLevel.ForeColor = Color.Red;
			}
			try 
			{
				// Any drawing failure is ignored, and the picture box keeps its previous image.
				pbBufferLevel.Image = cmmIcon.GetImage(val, isRunning);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// shows the output speed
		/// </summary>
		/// <param name="valString"></param>
		private void HandleOutputSpeed(string valString)
		{
			double val = 0.0f;
			try 
			{
				val = Convert.ToDouble(valString, NumberFormatInfo.InvariantInfo);
			}
			catch(FormatException)
			{
				MessageBox.Show("Error in HandleOutputBufferValue", "CMM Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(Exception)
			{
				MessageBox.Show("Error in HandleOutputBufferValue", "CMM Panel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Formatted with the current culture, unlike the invariant parse, so 12.5 may be shown
			// as "12,50" on a culture with a comma separator; a failed parse shows "0.00".
			lblOutputSpeed.Text = val.ToString("0.00");
		}
		#endregion

        /// <summary>
        /// an icon for showing the outputbuffer level
        /// </summary>
        private CMMIcon cmmIcon;

        private void label2_Click(object sender, EventArgs e)
        {

        }

    }

    /// <summary>
    /// shows the output buffer level
    /// </summary>
    public class CMMIcon
    {
        /// <summary>
        /// icon size
        /// </summary>
        private const int IconDimension = 16;

        /// <summary>
        /// width of a bar
        /// </summary>
        private const int BarWidth = 16;

        /// <summary>
        /// icon image
        /// </summary>
        private Bitmap bmp;

        /// <summary>
        /// rectangle for output buffer level
        /// </summary>
        private Rectangle outputRect = new Rectangle(0, 0, BarWidth, IconDimension);

        /// <summary>
        /// brush for outputbuffer level
        /// </summary>
        private System.Drawing.Drawing2D.LinearGradientBrush brush
            = new System.Drawing.Drawing2D.LinearGradientBrush(
                new Rectangle(0, 0, BarWidth, IconDimension), 
                Color.Red, Color.Lime, 90.0f);

        public CMMIcon()
        {
            bmp = new Bitmap(IconDimension, IconDimension);
            System.Drawing.Drawing2D.Blend blend = new System.Drawing.Drawing2D.Blend();
            // Each factor is the share of lime at its position along the gradient, so the bar is
            // pure red at position 0 and full lime from position 0.6 on. With the 90 degree angle
            // the gradient runs top to bottom, so a running bar is red at the top.
            blend.Positions = new float[] { 0.0f, 0.2f, 0.4f, 0.6f, 0.8f, 1.0f };
            blend.Factors = new float[] { 0.0f, 0.4f, 0.9f, 1.0f, 1.0f, 1.0f };
            brush.Blend = blend;
        }

        /// <summary>
        /// get the image
        /// </summary>
        /// <param name="percentOutput">the percentage now outputted</param>
        /// <param name="outputBufferRunning"></param>
        /// <returns></returns>
        internal Image GetImage(float percentOutput, bool outputBufferRunning)
        {
            try
            {
                Graphics gfx = Graphics.FromImage(bmp);

                Rectangle entireRect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                gfx.FillRectangle(Brushes.Transparent, entireRect);
                // The steel blue background covers the whole bar area on each call, so a lower
                // level clears the fill left by the previous one.
                gfx.FillRectangle(Brushes.LightSteelBlue, this.outputRect);

                if (percentOutput > 0.0f)
                {
                    // The fill height is the fraction of the 16 pixel bar, truncated to whole
                    // pixels and anchored at the bottom: 0.45 gives 16 * 0.45 = 7.2, so the height
                    // is 7, starting at y 9.
                    int height = (int)((float)this.outputRect.Height * percentOutput);
                    Rectangle fillrect = new Rectangle(
                        this.outputRect.X, this.outputRect.Height - height, 
                        BarWidth, height);
                    if (outputBufferRunning)
                    {
                        // Gradient for a running buffer and solid blue for a stopped one, matching
                        // the label's black or red text.
                        gfx.FillRectangle(brush, fillrect);
                    }
                    else
                    {
                        gfx.FillRectangle(Brushes.Blue, fillrect);
                    }
                }
                // Drawn last so the sunken border stays visible over the fill.
                ControlPaint.DrawBorder3D(gfx, this.outputRect, Border3DStyle.SunkenOuter);
                gfx.Dispose();
            }
            catch (Exception) { }
            // Returns the shared bitmap even if drawing threw, so the caller can get a partly
            // drawn or unchanged image.
            return bmp;
        }
    }
}
