/*
 * Redux action carrying a single boolean, WasNotified, set once by its constructor.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class NotifyUpdateAction : IAction
    {
        public bool WasNotified { get; private set; }

        public NotifyUpdateAction(bool wasNotified)
        {
            WasNotified = wasNotified;
        }
    }
}
