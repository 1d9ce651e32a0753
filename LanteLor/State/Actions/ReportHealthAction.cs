/*
 * Redux action carrying a transaction id string, passed in as txid and stored unchanged.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class ReportHealthAction : IAction
    {
        public string TransactionId { get; private set; }

        public ReportHealthAction(string txid)
        {
            TransactionId = txid;
        }
    }
}
