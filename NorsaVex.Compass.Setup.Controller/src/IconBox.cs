using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller
{
    /// <summary>
    /// Each type of CompassObject has its one icon.
    /// This is a control capable of displaying an Icon of this type.
    /// </summary>
    public class IconBox : PictureBox
    {
        public System.Drawing.Icon Icon;

        /// <summary>
        /// Draws the icon with a 3-pixel inset. Without an icon set, the clip area is filled red so
        /// the missing icon stands out.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Icon != null)
            {
                e.Graphics.DrawIcon(Icon, 3, 3);
            }
            else
            {
                e.Graphics.FillRectangle(System.Drawing.Brushes.Red, 0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
            }
        }
    }
}
