/*
 * Redux action that carries a new Valnovan Connect status to the reducers; the status is fixed at
 * construction.
 */
using Redux;
using LanteLorLibrary.Web;

namespace LanteLor.State.Actions
{
    public class ValnovanConnectStatusAction : IAction
    {
        public ValnovanConnectStatus ValnovanConnectStatus { get; private set; }

        public ValnovanConnectStatusAction(ValnovanConnectStatus valnovanConnectStatus)
        {
            ValnovanConnectStatus = valnovanConnectStatus;
        }
    }
}
