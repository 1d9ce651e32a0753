using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services
{
    public interface IResourcesService
    {
        /// <summary>The CA certificates that the vendor service's server certificate must chain to.</summary>
        X509Certificate2Collection LoadPinnedCaCertificatesFromResources();
    }
}
