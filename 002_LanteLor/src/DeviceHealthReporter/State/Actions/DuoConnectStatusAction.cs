using Redux;
using LanteLorLibrary.Web;

namespace LanteLor.State.Actions
{
    public class DuoConnectStatusAction : IAction
    {
        public DuoConnectStatus DuoConnectStatus { get; private set; }

        public DuoConnectStatusAction(DuoConnectStatus duoConnectStatus)
        {
            DuoConnectStatus = duoConnectStatus;
        }
    }
}
