using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    /// <summary>
    /// Authenticode checks of files against the running app.
    /// </summary>
    public interface IAuthenticodeCertificateService
    {
        /// <summary>
        /// Checks that the file is validly signed by the same publisher as the running app.
        /// </summary>
        AuthenticodeCertCheckResult CheckSignatureMatchesCurrentApp(string filePath);
    }
}
