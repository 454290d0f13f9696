using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Prints a view (a plot window) as it is shown: the control is drawn into a bitmap and printed
    /// on one page under its title, scaled to the page margins. The user picks the printer first.
    /// </summary>
    public class PrintViewObject
    {
        private readonly Control view;
        private Bitmap image;
        private string title;

        public PrintViewObject(Control view)
        {
            this.view = view;
        }

        public void Print(string title)
        {
            this.title = title;
            image = new Bitmap(Math.Max(1, view.Width), Math.Max(1, view.Height));
            view.DrawToBitmap(image, new Rectangle(0, 0, image.Width, image.Height));
            using (var document = new PrintDocument { DocumentName = title })
            using (var dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                document.DefaultPageSettings.Landscape = image.Width > image.Height;
                document.PrintPage += PrintPage;
                if (dialog.ShowDialog(view.FindForm()) == DialogResult.OK)
                {
                    document.Print();
                }
            }
            image.Dispose();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            Rectangle m = e.MarginBounds;
            using (var font = new Font("Arial", 12, FontStyle.Bold))
            {
                e.Graphics.DrawString(title, font, Brushes.Black, m.Left, m.Top);
                int top = m.Top + font.Height + 10;
                double scale = Math.Min(m.Width / (double)image.Width, (m.Bottom - top) / (double)image.Height);
                e.Graphics.DrawImage(image, m.Left, top, (int)(image.Width * scale), (int)(image.Height * scale));
            }
            e.HasMorePages = false;
        }
    }
}
