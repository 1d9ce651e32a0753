/*
 * Redux action with no payload; dispatching its type is the whole message.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class PerformHealthCheckAction : IAction
    {
    }
}
