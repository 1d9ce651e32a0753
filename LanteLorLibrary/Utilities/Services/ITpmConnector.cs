namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The connection to the device's TPM.
    /// </summary>
    public interface ITpmConnector
    {
        bool IsTpmPresent();
    }
}
