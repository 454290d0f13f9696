// Stands in for the commercial report engine's export filters (PerpetuumSoft.Reporting.Export, .Csv, .Excel,
// .Pdf): each writes a rendered Document to a file. CSV is written here; the Excel workbook (.xlsx) by ClosedXML;
// the PDF by PDFsharp with the fonts its PdfSharp.WPFonts assembly holds, so no system font is needed.
// A filter on a form is offered by every ReportViewer while it is not disposed.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PerpetuumSoft.Reporting.DOM;

namespace PerpetuumSoft.Reporting.Export
{
    /// <summary>Further settings of a filter; this stand-in reads none.</summary>
    public class ExtraParameters
    {
    }

    /// <summary>Writes a rendered document to a file.</summary>
    public abstract class ExportFilter : Component
    {
        private static readonly List<ExportFilter> filters = new List<ExportFilter>();

        protected ExportFilter(IContainer container)
        {
            container.Add(this);
            lock (filters)
                filters.Add(this);
        }

        public ExtraParameters ExtraParameters { get; set; }

        /// <summary>Menu text and the save dialog's filter, e.g. "PDF file|*.pdf".</summary>
        internal abstract string Caption { get; }
        internal abstract string FileFilter { get; }

        public abstract void Export(Document document, string fileName);

        /// <summary>The filters alive, the latest of each kind.</summary>
        internal static List<ExportFilter> Available
        {
            get
            {
                lock (filters)
                    return filters.AsEnumerable().Reverse().GroupBy(f => f.GetType()).Select(g => g.First())
                        .OrderBy(f => f.Caption).ToList();
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (filters)
                filters.Remove(this);
            base.Dispose(disposing);
        }
    }
}

namespace PerpetuumSoft.Reporting.Export.Csv
{
    /// <summary>Comma separated text (UTF-8): the title lines, then per table its caption, header and rows,
    /// a blank line after each part.</summary>
    public class CsvExportFilter : ExportFilter
    {
        public CsvExportFilter(IContainer container) : base(container)
        {
        }

        internal override string Caption { get { return "CSV"; } }
        internal override string FileFilter { get { return "CSV file|*.csv"; } }

        public override void Export(Document document, string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
            {
                foreach (string line in document.TitleLines)
                    writer.WriteLine(Cell(line));
                writer.WriteLine();
                foreach (DocumentTable table in document.Tables)
                {
                    writer.WriteLine(Cell(table.Caption));
                    writer.WriteLine(string.Join(",", table.Columns.Select(Cell)));
                    foreach (string[] row in table.Rows)
                        writer.WriteLine(string.Join(",", row.Select(Cell)));
                    writer.WriteLine();
                }
            }
        }

        private static string Cell(string text)
        {
            text = text ?? string.Empty;
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}

namespace PerpetuumSoft.Reporting.Export.Excel
{
    /// <summary>An Excel workbook (Office Open XML), one sheet per table: title lines, header, rows.</summary>
    public class ExcelExportFilter : ExportFilter
    {
        public ExcelExportFilter(IContainer container) : base(container)
        {
        }

        /// <summary>Kept for the caller; a workbook of plain tables has no page breaks.</summary>
        public bool WithoutPageBreaks { get; set; }

        internal override string Caption { get { return "Excel"; } }
        internal override string FileFilter { get { return "Excel workbook|*.xlsx"; } }

        public override void Export(Document document, string fileName)
        {
            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (DocumentTable table in document.Tables)
                {
                    IXLWorksheet sheet = workbook.Worksheets.Add(SheetName(workbook, table.Caption));
                    int row = 1;
                    foreach (string line in document.TitleLines)
                        sheet.Cell(row++, 1).Value = line;
                    if (document.TitleLines.Count > 0)
                        row++;
                    for (int col = 0; col < table.Columns.Count; col++)
                        sheet.Cell(row, col + 1).Value = table.Columns[col];
                    sheet.Row(row).Style.Font.Bold = true;
                    foreach (string[] cells in table.Rows)
                    {
                        row++;
                        for (int col = 0; col < cells.Length; col++)
                            sheet.Cell(row, col + 1).Value = cells[col];
                    }
                }
                if (document.Tables.Count == 0)
                    workbook.Worksheets.Add("Report");
                using (FileStream stream = File.Create(fileName))
                    workbook.SaveAs(stream);
            }
        }

        private static string SheetName(XLWorkbook workbook, string caption)
        {
            string name = new string((caption ?? "Table").Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray()).Trim();
            if (name.Length == 0)
                name = "Table";
            if (name.Length > 28)
                name = name.Substring(0, 28);
            string unique = name;
            for (int i = 2; workbook.Worksheets.Contains(unique); i++)
                unique = name + " " + i;
            return unique;
        }
    }
}

namespace PerpetuumSoft.Reporting.Export.Pdf
{
    /// <summary>A PDF on A4 landscape pages: title lines, then each table with its header repeated per page.</summary>
    public class PdfExportFilter : ExportFilter
    {
        private const double Margin = 36, FontSize = 8, Padding = 3;

        static PdfExportFilter()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new WPFontResolver();
        }

        public PdfExportFilter(IContainer container) : base(container)
        {
        }

        public bool Compress { get; set; }
        public string UserPassword { get; set; }
        public string ChangePermissionsPassword { get; set; }

        internal override string Caption { get { return "PDF"; } }
        internal override string FileFilter { get { return "PDF file|*.pdf"; } }

        public override void Export(Document document, string fileName)
        {
            using (PdfDocument pdf = new PdfDocument())
            {
                pdf.Info.Title = document.Name ?? string.Empty;
                pdf.Options.CompressContentStreams = Compress;
                if (!string.IsNullOrEmpty(UserPassword))
                    pdf.SecuritySettings.UserPassword = UserPassword;
                if (!string.IsNullOrEmpty(ChangePermissionsPassword))
                    pdf.SecuritySettings.OwnerPassword = ChangePermissionsPassword;

                new PdfWriter(pdf).Write(document);
                pdf.Save(fileName);
            }
        }

        /// <summary>Lays the document out page by page.</summary>
        private class PdfWriter
        {
            private readonly PdfDocument pdf;
            private readonly XFont font = new XFont(WPFontResolver.Family, FontSize);
            private readonly XFont bold = new XFont(WPFontResolver.Family, FontSize, XFontStyleEx.Bold);
            private readonly XFont titleFont = new XFont(WPFontResolver.Family, FontSize + 4, XFontStyleEx.Bold);
            private XGraphics graphics;
            private PdfPage page;
            private double y;

            public PdfWriter(PdfDocument pdf)
            {
                this.pdf = pdf;
            }

            private double LineHeight { get { return font.GetHeight(); } }

            public void Write(Document document)
            {
                NewPage();
                foreach (string line in document.TitleLines)
                    WriteLine(line, titleFont, titleFont.GetHeight() + 2);
                y += LineHeight;
                foreach (DocumentTable table in document.Tables)
                {
                    WriteLine(table.Caption ?? string.Empty, bold, LineHeight * 2);
                    WriteTable(table);
                    y += LineHeight;
                }
                graphics.Dispose();
            }

            private void NewPage()
            {
                if (graphics != null)
                    graphics.Dispose();
                page = pdf.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                page.Orientation = PdfSharp.PageOrientation.Landscape;
                graphics = XGraphics.FromPdfPage(page);
                y = Margin;
            }

            private void WriteLine(string text, XFont lineFont, double height)
            {
                if (y + height > page.Height.Point - Margin)
                    NewPage();
                graphics.DrawString(text, lineFont, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                y += height;
            }

            private void WriteTable(DocumentTable table)
            {
                int count = table.Columns.Count;
                if (count == 0)
                    return;
                // Column widths follow the widest text, scaled down to the page width when too wide.
                double[] widths = new double[count];
                for (int col = 0; col < count; col++)
                {
                    widths[col] = Width(table.Columns[col], bold);
                    foreach (string[] row in table.Rows)
                        if (col < row.Length)
                            widths[col] = System.Math.Max(widths[col], Width(row[col], font));
                }
                double available = page.Width.Point - 2 * Margin, total = widths.Sum();
                if (total > available)
                    for (int col = 0; col < count; col++)
                        widths[col] *= available / total;

                WriteRow(table.Columns.ToArray(), widths, bold);
                foreach (string[] row in table.Rows)
                {
                    if (y + RowHeight(row) > page.Height.Point - Margin)
                    {
                        NewPage();
                        WriteRow(table.Columns.ToArray(), widths, bold);
                    }
                    WriteRow(row, widths, font);
                }
            }

            private double Width(string text, XFont cellFont)
            {
                return (text ?? string.Empty).Split('\n').Max(line => graphics.MeasureString(line, cellFont).Width) + 2 * Padding;
            }

            private double RowHeight(string[] cells)
            {
                int lines = cells.Length == 0 ? 1 : cells.Max(c => (c ?? string.Empty).Split('\n').Length);
                return lines * LineHeight + 2;
            }

            private void WriteRow(string[] cells, double[] widths, XFont cellFont)
            {
                double height = RowHeight(cells), x = Margin;
                for (int col = 0; col < widths.Length; col++)
                {
                    XRect cell = new XRect(x, y, widths[col], height);
                    graphics.DrawRectangle(XPens.Gray, cell);
                    XGraphicsState state = graphics.Save();
                    graphics.IntersectClip(cell);
                    string[] lines = (col < cells.Length ? cells[col] ?? string.Empty : string.Empty).Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                        graphics.DrawString(lines[i].TrimEnd('\r'), cellFont, XBrushes.Black, x + Padding, y + 1 + i * LineHeight, XStringFormats.TopLeft);
                    graphics.Restore(state);
                    x += widths[col];
                }
                y += height;
            }
        }

        /// <summary>Gives PDFsharp the Segoe WP fonts it ships, for any family asked for.</summary>
        private class WPFontResolver : IFontResolver
        {
            public const string Family = "Segoe WP";

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "SegoeWPBold" : "SegoeWP", false, isItalic);
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWPBold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
            }
        }
    }
}
