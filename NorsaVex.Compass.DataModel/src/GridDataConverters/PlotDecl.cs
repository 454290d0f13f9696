/*
 * Callback type taking a channel key and plot key, returning bool.
 */
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.GridDataConverters
{
    public delegate bool RemovePlot(NodeKey channel, NodeKey plot);
}
