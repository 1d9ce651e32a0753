/*
 * Wraps System.Threading.Mutex behind IMutex; OpenExisting gives a new adapter holding the named
 * system mutex that waits and releases act on.
 */
using System;
using System.Threading;

namespace LanteLorLibrary.Utilities
{
    public class MutexAdapter : IMutex
    {
        private readonly Mutex Mutex;

        public MutexAdapter()
        {
        }

        private MutexAdapter(Mutex mutex)
        {
            Mutex = mutex;
        }

        public IMutex OpenExisting(string name)
        {
            // Calls the static Mutex.OpenExisting, which throws when no mutex has that name.
            return new MutexAdapter(Mutex.OpenExisting(name));
        }

        public bool WaitOne(TimeSpan timeout)
        {
            return Mutex.WaitOne(timeout);
        }

        public void ReleaseMutex()
        {
            Mutex.ReleaseMutex();
        }
    }
}
