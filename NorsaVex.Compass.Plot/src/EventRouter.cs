using System;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Hands an object to whoever handles objects of its kind: a plot activated for the report
    /// (typeof(PlotXplorer)) or a tree element to go to (typeof(ITreeElement)). The host subscribes
    /// to Activated; without a subscriber nothing happens.
    /// </summary>
    public static class EventRouter
    {
        public static event Action<Type, object> Activated;

        public static void Activate(Type kind, object item)
        {
            var handler = Activated;
            if (handler != null)
            {
                handler(kind, item);
            }
        }
    }
}
