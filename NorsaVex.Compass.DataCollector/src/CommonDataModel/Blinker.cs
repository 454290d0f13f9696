using System.Threading;

namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>
    /// Raises Blink every interval (milliseconds) with a rising count, on a thread-pool thread.
    /// </summary>
    public class Blinker
    {
        public delegate void BlinkDelegate(int blinkIndex);

        public event BlinkDelegate Blink;

        private readonly Timer timer;
        private int index;

        public Blinker(int interval)
        {
            timer = new Timer(s => Blink?.Invoke(Interlocked.Increment(ref index)), null, interval, interval);
        }
    }
}
