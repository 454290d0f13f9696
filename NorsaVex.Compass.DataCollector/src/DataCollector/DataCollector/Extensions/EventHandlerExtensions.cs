using System;

namespace NorsaVex.Compass.DataCollector.DataCollector.Extensions
{
    /// <summary>Raising an event through a copy of its handler, doing nothing when nobody listens.</summary>
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
