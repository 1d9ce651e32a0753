using System;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// A named system mutex. <see cref="OpenExisting"/> opens another one.
    /// </summary>
    public interface IMutex
    {
        IMutex OpenExisting(string name);

        bool WaitOne(TimeSpan timeout);

        void ReleaseMutex();
    }
}
