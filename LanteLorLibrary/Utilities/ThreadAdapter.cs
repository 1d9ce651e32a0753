/*
 * Blocks the calling thread for the given number of milliseconds through the IThread interface.
 */
using System.Threading;

namespace LanteLorLibrary.Utilities
{
    public class ThreadAdapter : IThread
    {
        public void Sleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
        }
    }
}
