using System.Windows.Forms;
using System.Drawing;

namespace NorsaVex.Compass.Plot
{
	public class Cursor3TabReadout : CursorReadOut
	{		
		int[] tabRO;
		/// <summary>
		/// horizScroll determine if there is a Horizontal Scroll bar at the bottom of the 
		/// listbox control of the readout.
		/// The listbox control is derived from this same readout class
		/// </summary>
		bool horizScroll;
		int horizExtent;

		public Cursor3TabReadout()
		{
			// Three tab stops: the first is added to the item's left edge when drawing, the other
			// two are used as given.
			tabRO = new int[]{5, 180, 320};
			horizScroll = true;
			horizExtent = 300;
			TimeAndSpeedVisible = false;
			InitializeComponent();
		}
		
		/// <summary>
		/// Constructor Specifying a new Tab and horizExtent in the readout class
		/// </summary>
		/// <param name="tab"> is the new Tab to be added</param>
		/// <param name="horizExtent"> is the horizontal size of text that can be displayed without wrapping</param>
		/// 
		public Cursor3TabReadout(int[] tab, int horizExtent)
		{
			// Any array not holding exactly three stops is replaced by the defaults, because
			// DrawItem reads indexes 0 to 2.
			if(tab.Length == 3)
			{
				tabRO = tab;
			}
			else
			{
				tabRO = new int[]{5, 180, 320};
			}
			// A horizExtent of -1 turns the horizontal scrollbar off; InitializeComponent then
			// sets the extent to 0.
			horizScroll = horizExtent == -1 ? false : true;
			this.horizExtent = horizExtent;
			
			TimeAndSpeedVisible = false;
			InitializeComponent();
		}
		
		protected override void listBox1_DrawItem(object sender, DrawItemEventArgs e)
		{
			// DrawItem can be raised with index -1 for an empty list; there is no item to cast
			// then.
			if (e.Index == -1)
			{
				return;
			}
			Color col = ((UserLine)listBox1.Items[e.Index]).CColor;
			Brush brush = col == CompassColor.Danger ? Brushes.White : Brushes.Black;
			e.DrawBackground();
			e.Graphics.FillRectangle(new SolidBrush(col), e.Bounds);
			int[] tab ={e.Bounds.Location.X + tabRO[0], tabRO[1], tabRO[2] };
			
			((UserLine)listBox1.Items[e.Index]).Draw(e.Graphics,e.Bounds,tab);
			
		}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// TrendReadout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "TrendReadout";
			this.ResumeLayout(false);
			this.listBox1.HorizontalScrollbar = this.horizScroll;
			this.listBox1.HorizontalExtent = this.horizScroll ? this.horizExtent : 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
