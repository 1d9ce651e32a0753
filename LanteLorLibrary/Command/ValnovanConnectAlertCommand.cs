namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to show a Valnovan Connect alert, e.g. route "error" with message "CertificateError".
    /// </summary>
    public class ValnovanConnectAlertCommand : ICommand
    {
        public CommandType Type => CommandType.ValnovanConnectAlert;
        public string ValnovanConnectRoute { get; set; }
        public string ValnovanConnectMessage { get; set; }
    }
}
