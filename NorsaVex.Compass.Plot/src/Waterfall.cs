/*
 * Drives a ChartFX chart as a waterfall of surface and line series in a rotatable 3D view, with
 * z-axis labels written into the series text. A cursor selects a series and a point: UpdateCursors
 * stores them in waterfallCursorProperties, and HighlightCursors redraws from that stored copy.
 * Each redraw resets point labels and colors, thins the z labels again, and outlines the points
 * inside the first X-axis section. It then colors the selected series and writes its marked label.
 * serieMarked and markedLabel keep the last selection, so a resize can restore its label after the
 * z labels are rebuilt.
 */
#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using ChartFX.WinForms;
using ChartFX;

using NorsaVex.Compass.DataModel.Plot;

using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.Data;
using ChartFX.WinForms.Annotation;
using ChartFX.WinForms.DataProviders;
#endregion

namespace NorsaVex.Compass.Plot
{
	public class Waterfall : ChartDriver
    {
        /// <summary>
        /// The value -1 means no series is marked; chart_SizeChanged restores a label only for an
        /// index within the series count and a non-empty label.
        /// </summary>
        private int serieMarked = -1;
        private string markedLabel = "";
        /// <summary>
        /// Not assigned in this class, so it stays 0 unless set elsewhere; ClearMarker then leaves
        /// the marker as it is.
        /// </summary>
        private int startPoint;

        /// <summary>
        /// Holds the cursor last passed to UpdateCursors; the defaults are series 0, point 0, an
        /// empty label and dark gray.
        /// </summary>
        class WaterfallCursorProperties
        {
            public int Serie;
            public int Point;
            public string Label;
            public Color HighlightColor;

            public WaterfallCursorProperties()
            {
                Serie = 0;
                Point = 0;
                Label = string.Empty;
                HighlightColor = Color.DarkGray;
            }
        }

        private WaterfallCursorProperties waterfallCursorProperties;

		public Waterfall(ChartFX.WinForms.Chart chart, PlotModel settings) : base(chart, settings)
        {
            waterfallCursorProperties = new WaterfallCursorProperties();
        }

		public override void Init()
		{
            base.Init();
            chart.Zoom = false;
            chart.Highlight.Enabled = false;
            // A black background is shown as gray 77,77,77 in the plot area; other colors are used
            // unchanged.
            chart.PlotAreaColor = GlobalSettings.XplorerBackGround == Color.Black
                                      ? Color.FromArgb(77, 77, 77)
                                      : GlobalSettings.XplorerBackGround;
            chart.Gallery = Gallery.Surface;
            chart.View3D.Enabled = true;
            chart.View3D.Rotated = Settings.RotatedView;
            chart.Antialiasing = true;
            chart.AllSeries.Volume = 1;            
            // Angle offsets apply only when rotated; for example, Angle3DX 45 becomes AngleX 30.
            if (chart.View3D.Rotated)
            {
                chart.View3D.AngleX = Settings.Angle3DX - 15;
                chart.View3D.AngleY = Settings.Angle3DY - 55;
            }
            chart.View3D.Perspective = 0;
            chart.View3D.Cluster = true;
            chart.AxesStyle = AxesStyle.Exterior;
            chart.View3D.BoxThickness = 8;
            chart.View3D.Depth = 100;

            chart.Border = new SimpleBorder(SimpleBorderType.Rectangle, Color.Transparent);
            chart.PlotAreaMargin.Right = 80;

            // Each command is updated only if the chart has it, following Settings.RotatedView.
            if (chart.Commands[29521] != null)
            {
                chart.Commands[29521].Checked = Settings.RotatedView;
            }
            if (chart.Commands[29520] != null)
            {
                chart.Commands[29520].Enabled = Settings.RotatedView;
            }
            if (chart.Commands[29519] != null)
            {
                chart.Commands[29519].Enabled = Settings.RotatedView;
            }
            chart.View3D.Rotated = Settings.RotatedView;

			InitData(2);
		}

        protected override void chart_SizeChanged(object sender, EventArgs e)
        {
            // Z labels are thinned by chart height, so they are rebuilt first. That can overwrite
            // the marked series text, which is then written again.
            ZLabelsCleanUp();

            if (serieMarked >= 0 && serieMarked < chart.Series.Count && markedLabel != "")
            {
                chart.Series[serieMarked].Text = string.Format("{0}{1}",
                                                               TextRepository.Instance.GetText("Plot.MarkedLabel.Text"),
                                                               markedLabel);
            }
        }

        public override
            void SetCurves(List<ICurve> curves)
        {
            foreach (var curve in curves)
            {
                if (chart.Series.Count <= curve.Setup.curveindex)
                {
                        InitData(curve.Setup.curveindex + 1);
                }

				chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].Visible = true;
                chart.Series[curve.Setup.curveindex].Border.Color = Color.DarkGray;
                chart.Series[curve.Setup.curveindex].Border.Effect = BorderEffect.None;
                chart.Series[curve.Setup.curveindex].Border.Style = DashStyle.Solid;
                chart.Series[curve.Setup.curveindex].Border.Width = 1;
                chart.Series[curve.Setup.curveindex].Line.Width = 1;
                // Any gallery other than Lines in the curve setup is drawn as Surface.
                if (curve.Setup.gallery == Gallery.Lines)
                {
                    chart.Series[curve.Setup.curveindex].Gallery = Gallery.Lines;
                }
                else
                {
                    chart.Series[curve.Setup.curveindex].Gallery = Gallery.Surface;
                }
                // The Y axis comes from the curve's yaxis only when HasPanes returns false;
                // otherwise the series keeps its current axis.
                if (!HasPanes())
                {
                    chart.Series[curve.Setup.curveindex].AxisY = chart.AxesY[curve.Setup.yaxis];
                }
            }
        }

        public override void LabelZAxis(IList labels)
        {
            // The list must be an ArrayList, or the cast throws InvalidCastException; its items
            // are read as strings when the labels are applied.
            zLabels = (ArrayList)labels;
            ZLabelsCleanUp();
        }

        protected override void ZLabelsCleanUp()
        {
            if (chart.Size.Height <= 0)
                return;
            // The step is 5000 / height by integer division. At height 500 the step is 10: the
            // label of series 0 is shown, series 1 to 9 get a space, and the next label shown is
            // at series 10. Labels equal to a single space are blanked without moving that window.
            // Above height 5000 the step is 0, and every non-space label is shown. Labels beyond
            // the series count are ignored.
            int step = chart.Size.Height > 0 ? 5000 / chart.Size.Height : 1;

            int i = 0;
            int n = 0;

            foreach (string l in zLabels)
            {
                if (n >= chart.Series.Count)
                    return;
                if (n >= i && l != " ")
                {
                    i = n + step;
                    chart.Series[n].Text = l;
                }
                else
                {
                    // Без символа пробела не будет похоже на очистку.
                    chart.Series[n].Text = " ";
                }
                ++n;
            }
        }

        public void CleanCursors()
        {
            ClearHighlightCut();
            ClearMarker(0);
        }

        private void ClearHighlightCut()
        {
            // Only surface series are touched, and points whose value equals 1e108 are skipped;
            // every other point's border is hidden with a transparent color and zero width.
            for (int s = 0; s < chart.Data.Series; s++)
                if (chart.Series[s].Gallery == Gallery.Surface)
                    for (int p = 0; p < chart.Data.Points; p++)
                        if (chart.Data[s, p] != 1e108)
                        {
                            using (var point = chart.Points[s, p])
                            {
                                point.Border.Color = Color.Transparent;
                                point.Border.Width = 0;
                            }
                        }
        }

        private void ClearMarker(int serie)
        {
            // startPoint counts from one, so a value of 5 hides the label of point index 4.
            if (startPoint > 0)
                chart.Points[serie, startPoint - 1].PointLabels.Visible = false;
        }

        public void UpdateCursors(int serie, int point, string label, Color highlightColor)
        {
            waterfallCursorProperties.Serie = serie;
            waterfallCursorProperties.Point = point;
            waterfallCursorProperties.Label = label;
            waterfallCursorProperties.HighlightColor = highlightColor;

            // Order matters: CleanAll resets labels and colors, the z labels are rebuilt, the cut
            // borders are drawn, and only then is the selected series recolored and labeled.
            // Because it comes last, its border color and text win over the earlier steps.
            CleanAll();
            ZLabelsCleanUp();
            HighlightCut();
            HighlightWaterfallSpectrum(serie, point, label, highlightColor);
        }

        /// <summary>
        /// Redraws the cursor last stored by UpdateCursors, or the defaults if it was never called.
        /// </summary>
        public void HighlightCursors()
        {
            CleanAll();
            ZLabelsCleanUp();
            HighlightCut();
            HighlightWaterfallSpectrum(waterfallCursorProperties.Serie,
               waterfallCursorProperties.Point,
               waterfallCursorProperties.Label,
               waterfallCursorProperties.HighlightColor);
        }

        private void HighlightCut()
        {
            // Section bounds are shifted by 1.5 and rounded to even by Convert.ToInt32. A section
            // from 10 to 20 gives start 8 and end 18, so points 9 to 17 get the section color and
            // width 2. Without a section, or with ShowCutCursor off, both are 0 and every point
            // gets dark gray at width 1.
            int start = ((chart.AxisX.Sections.Count > 0) && Settings.ShowCutCursor)
                             ? Convert.ToInt32(chart.AxisX.Sections[0].From - 1.5)
                             : 0;
            int end = ((chart.AxisX.Sections.Count > 0) && Settings.ShowCutCursor)
                          ? Convert.ToInt32(chart.AxisX.Sections[0].To - 1.5)
                          : 0;

            for (int s = 0; s < chart.Data.Series; s++)
                if (chart.Series[s].Gallery == Gallery.Surface)
                    for (int p = 0; p < chart.Data.Points; p++)
                        if (chart.Data[s, p] != 1e108)
                        {
                            using (var point = chart.Points[s, p])
                            {
                                point.Border.Color = start < p && p < end
                                                         ? chart.AxisX.Sections[0].BackColor
                                                         : Color.DarkGray;
                                point.Border.Width = start < p && p < end ? (short)2 : (short)1;
                            }
                        }
        }

        private void HighlightWaterfallSpectrum(int serie, int newpoint, string label, Color highlightColor)
        {
            if (serie != -1)
            {
                if ((0 <= serie) && (serie < chart.Series.Count))
                {

                    ColorSelectedSerie(highlightColor, serie);

                    // Clears the text of the series within 7 of the selection, clamped to the
                    // series range. With 20 series, serie 3 clears 0 to 9 and serie 16 clears 9 to
                    // 19. The selected series then gets the marked-label text followed by label.
                    int n = 7;

                    int from = (serie < n) ? 0 : serie - n;
                    int to = ((chart.Series.Count - serie) < n) ? chart.Series.Count : serie + n;

                    for (int i = from; i < to; i++)
                        chart.Series[i].Text = "";

                    chart.Series[serie].Text = string.Format("{1}{0}",
                                                             label,
                                                             TextRepository.Instance.GetText("Plot.MarkedLabel.Text"));
                    ShowMarker(serie, newpoint, highlightColor);
                }
            }

            // The selection is recorded even when serie is -1 or out of range; chart_SizeChanged
            // then skips it.
            serieMarked = serie;
            markedLabel = label;
        }

        internal void CleanAll()
        {
            GlobalAttributes attr = chart.AllSeries;
            attr.PointLabels.Format = "";
            attr.PointLabels.Visible = false;
            attr.Color = CompassColor.C1;
        }

        private void ShowMarker(int serie, int point, Color color)
        {
            // point counts from one, so point 5 puts the label on chart point index 4. The label's
            // text and format are set on that point, and SetFont switches all point labels to
            // Wingdings.
            var point_attr = chart.Points[serie, point - 1];
            point_attr.PointLabels.Visible = true;
            point_attr.PointLabels.TextColor = color;
            point_attr.PointLabels.Format = "%L";
            point_attr.Text = "ê";
            SetFont();

            point_attr.PointLabels.Offset = new Point(0, -5);
        }

        private void ColorSelectedSerie(Color color, int serie)
        {
            // Out-of-range series are ignored; otherwise every point border in that series gets
            // the color.
            if ((serie < 0) || (serie >= chart.Series.Count))
                return;

            for (int i = 0; i < chart.Data.Points; i++)
            {
                using (var point = chart.Points[serie, i])
                {
                    point.Border.Color = color;
                }
            }
        }

        private void SetFont()
        {
            chart.AllSeries.PointLabels.Font = new Font("Wingdings", 12);
        }
    }
}
