// Stand-in for WinVerifyTrust (wintrust.dll): there is no code signing here, so an existing file counts as
// validly signed (by the one local test publisher, see Win32Wrapper.GetEmbeddedSignature) and a missing file as unsigned.
using System.IO;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    public class FileSignatureVerifier : IFileSignatureVerifier
    {
        public bool IsSignatureValid(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
