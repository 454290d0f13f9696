/*
 * Y axis for machine-state plots: the range is pinned around six state positions. Labels come from
 * MachineState text for the server given at construction. The cursor readout maps a point's
 * rounded YMin back to one of those labels.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using System.Collections;
    using Compass.DataModel;
    using Compass.DataModel.Plot;

    /// <summary>
    /// Zusammenfassung für YaxisMS.
    /// </summary>
    public class YaxisMS : Yaxis
    {
        readonly string server;

        public YaxisMS(string server)
        {
            this.server = server;
        }

        public override ScaleSize Size
        {
            get { return size; }

            // Ignores the assigned value and always stores 0.8 to 6.2, so positions 1 to 6 all
            // fall inside the range.
            set
            {
                size.Max = 6.2;
                size.Min = 0.8;
            }
        }

        public override IList Labels
        {
            get
            {
                labels.Clear();
                labels.Add(MachineState.Instance.AsString(5, server));
                labels.Add(MachineState.Instance.AsString(0, server));
                labels.Add(MachineState.Instance.AsString(1, server));
                labels.Add(MachineState.Instance.AsString(2, server));
                labels.Add(MachineState.Instance.AsString(4, server));
                labels.Add(MachineState.Instance.AsString(3, server));

                return labels;
            }

        }

        public override CursorString GetCursorReadOut(IScalarPoint point)
        {
            CursorString cs;
            cs.col = CurveColor;
            
            if (point.YMin.Invalid)
            {
                cs.text = point.YLast.ToString();
            }
            else
            {
                var index = (int) Math.Round(point.YMin.Value);

                // Position 0 reads "*" and position k reads Labels[k-1]; for example, a YMin of
                // 2.2 rounds to 2 and shows the second label, which is the text for state 0.
                var lablestring = index == 0 ? "*" : (string)Labels[index - 1];
                cs.text = lablestring + "\t \t ";
            }

            return cs;
        }
    }
}
