/*
 * Declares a sleep of a given number of milliseconds behind an interface.
 */
namespace LanteLorLibrary.Utilities
{
    public interface IThread
    {
        void Sleep(int millisecondsTimeout);
    }
}
