namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The status of the local Valnovan Connect service and the port it answered on.
    /// </summary>
    public class ValnovanConnectStatus
    {
        public ValnovanConnectStatus(ValnovanConnectStatusResponse status, int port)
        {
            this.Status = status;
            this.Port = port;
        }

        public ValnovanConnectStatusResponse Status { get; }
        public int Port { get; }
    }
}
