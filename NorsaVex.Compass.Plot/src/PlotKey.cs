/*
 * Holds the tree node, display number and measurement type that identify a plot, plus a data kind
 * that the constructor sets to Nothing.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    public class PlotKey
    {
        public ITreeElement Node;
        public int DisplayNumber;
        public MeasurementType MeasName;
        public DataKind kind;

        public PlotKey(ITreeElement Node, int DisplayNumber, MeasurementType MeasName)
        {
            this.Node = Node;
            this.DisplayNumber = DisplayNumber;
            this.MeasName = MeasName;
            this.kind = DataKind.Nothing;
        }
    }
} //namespace
