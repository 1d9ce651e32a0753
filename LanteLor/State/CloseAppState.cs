/*
 * Mutable state pairing a close-requested flag with an attempt count, both starting false and
 * zero.
 */
namespace LanteLor.State
{
    public class CloseAppState
    {
        public CloseAppState()
        {
            CloseApplicationCalled = false;
            NumberOfAttempts = 0;
        }

        public bool CloseApplicationCalled { get; set; }
        public int NumberOfAttempts { get; set; }
    }
}
