/*
 * Decides whether a file is signed by the same Authenticode certificate as the running executable.
 * Both the app and the file take the same path: the injected verifier checks the signature, the
 * Win32 wrapper reads the embedded signature bytes, and the CMS service decodes them to the first
 * signer's certificate. The two certificates are then compared by thumbprint.
 */
using Common.Logging;
using LanteLorLibrary.Enums;
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    public class AuthenticodeCertificateService : IAuthenticodeCertificateService
    {
        private static readonly ILog logger = LogManager.GetLogger<AuthenticodeCertificateService>();

        private readonly IWin32Wrapper Win32Wrapper;
        private readonly IMarshalWrapper MarshalWrapper;
        private readonly ISignedCmsService SignedCmsService;
        private readonly IFileSignatureVerifier FileSignatureVerifier;

        public AuthenticodeCertificateService(IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper,
            ISignedCmsService signedCmsService, IFileSignatureVerifier fileSignatureVerifier)
        {
            Win32Wrapper = win32Wrapper;
            MarshalWrapper = marshalWrapper;
            SignedCmsService = signedCmsService;
            FileSignatureVerifier = fileSignatureVerifier;
        }

        public AuthenticodeCertCheckResult CheckSignatureMatchesCurrentApp(string filePath)
        {
            // The running app is checked first, so an unsigned or invalid app gives
            // UpdaterUnsignedOrInvalid rather than Fail, whatever the file holds.
            var appSigner = GetValidSignerCertificate(new ProcessAdapter(Process.GetCurrentProcess()).FileName);
            if (appSigner == null)
            {
                return AuthenticodeCertCheckResult.UpdaterUnsignedOrInvalid;
            }

            var fileSigner = GetValidSignerCertificate(filePath);
            // Thumbprints are compared ignoring case, and a file with no valid signature or with a
            // different signer gives Fail.
            if (fileSigner == null || !string.Equals(fileSigner.Thumbprint, appSigner.Thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticodeCertCheckResult.Fail;
            }

            return AuthenticodeCertCheckResult.Success;
        }

        /// <summary>
        /// The signer certificate of a file whose Authenticode signature is valid, else null.
        /// </summary>
        private X509Certificate2 GetValidSignerCertificate(string filePath)
        {
            // A null or empty path is treated as unsigned, so neither the verifier nor the wrapper
            // receives it.
            if (string.IsNullOrEmpty(filePath) || !FileSignatureVerifier.IsSignatureValid(filePath))
            {
                logger.Info($"The Authenticode signature of {filePath} is missing or invalid");
                return null;
            }

            var signature = Win32Wrapper.GetEmbeddedSignature(filePath);
            if (signature == null)
            {
                logger.Error($"Unable to read the Authenticode signature of {filePath} (error {MarshalWrapper.GetLastWin32Error()})");
                return null;
            }

            // Gives null when the decoded signature has no signer info.
            return SignedCmsService.GetSignerCertificate(signature);
        }
    }
}
