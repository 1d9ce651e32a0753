using System;

namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to register the device: make keys for (akey, ukey) and post a signed registration payload to the URL.
    /// </summary>
    public class RegisterCommand : ICommand
    {
        public CommandType Type => CommandType.Register;
        public string AccountKey { get; set; }
        public string UserKey { get; set; }
        public string ComputerKey { get; set; }
        public bool IsComputerPublicKeyMissing { get; set; }
        public string TransactionId { get; set; }
        public Uri Url { get; set; }
        public string BrowserLabel { get; set; }
        public string BrowserVersion { get; set; }
        public string BrowserProcessName { get; set; }
    }
}
