// Stand-in for the connection to the TPM (TBS / the Microsoft Platform Crypto Provider): the TPM is present or not
// as the host file says ("tpm": { "present": true }).

namespace LanteLorLibrary.Utilities.Services
{
    public class TpmConnector : ITpmConnector
    {
        public bool IsTpmPresent()
        {
            return WindowsHost.Read().Element("tpm")?.Element("present")?.Value == "true";
        }
    }
}
