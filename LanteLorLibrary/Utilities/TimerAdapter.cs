/*
 * Wraps a repeating System.Timers.Timer. Start sets the interval and starts the timer, and each
 * tick is raised again as Elapsed with this adapter as the sender.
 */
using System;
using System.Timers;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// <see cref="ITimer"/> over <see cref="System.Timers.Timer"/>.
    /// </summary>
    public class TimerAdapter : ITimer
    {
        private readonly Timer timer = new Timer { AutoReset = true };

        public TimerAdapter()
        {
            // Without a synchronizing object, the inner timer raises Elapsed on a thread-pool
            // thread, not on the thread that called Start.
            timer.Elapsed += (sender, e) => Elapsed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Elapsed;

        public void Start(TimeSpan interval)
        {
            timer.Interval = interval.TotalMilliseconds;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
