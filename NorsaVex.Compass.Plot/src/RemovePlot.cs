/*
 * Delegate that takes a channel key and a plot key and returns a bool.
 */
namespace NorsaVex.Compass.Plot
{
    using CommonDataModel;

    public delegate bool RemovePlot(NodeKey channel, NodeKey plot);
}
