/*
 * Payload-free Redux action; its type alone is the signal dispatched.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class ClearRemediationStateAction : IAction
    {
    }
}
