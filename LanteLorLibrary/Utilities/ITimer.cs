using System;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// A repeating timer.
    /// </summary>
    public interface ITimer : IDisposable
    {
        event EventHandler Elapsed;

        /// <summary>Starts raising <see cref="Elapsed"/> every <paramref name="interval"/>.</summary>
        void Start(TimeSpan interval);

        void Stop();
    }
}
