/*
 * Redux action carrying an attempt count, stored unchanged by the constructor with no range check.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class CloseApplicationAction : IAction
    {
        public int NumberOfAttempts { get; private set; }

        public CloseApplicationAction(int numberOfAttempts)
        {
            NumberOfAttempts = numberOfAttempts;
        }
    }
}
