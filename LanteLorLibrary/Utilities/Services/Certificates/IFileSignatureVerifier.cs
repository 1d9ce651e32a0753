namespace LanteLorLibrary.Utilities.Services.Certificates
{
    /// <summary>
    /// The Authenticode trust check of a file (WinVerifyTrust).
    /// </summary>
    public interface IFileSignatureVerifier
    {
        bool IsSignatureValid(string filePath);
    }
}
