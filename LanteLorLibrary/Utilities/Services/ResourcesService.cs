/*
 * Builds a collection of pinned CA certificates from this library's embedded resources. It selects
 * every manifest resource whose name starts with the prefix and reads each one's bytes through the
 * file service.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services
{
    public class ResourcesService : IResourcesService
    {
        private const string PinnedCaCertificatesPrefix = "LanteLorLibrary.Resources.PinnedCaCertificates.";

        private readonly IFileService FileService;

        public ResourcesService(IFileService fileService)
        {
            FileService = fileService;
        }

        /// <summary>
        /// Every certificate embedded in this library under Resources/PinnedCaCertificates.
        /// </summary>
        public X509Certificate2Collection LoadPinnedCaCertificatesFromResources()
        {
            var assembly = typeof(ResourcesService).Assembly;
            var certificates = new X509Certificate2Collection();
            // Manifest resource names use dots for folders, so the prefix selects everything under
            // that folder. When nothing matches, the result is an empty collection.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(PinnedCaCertificatesPrefix)))
            {
                certificates.Add(new X509Certificate2(FileService.LoadResourceFromAssembly(assembly, name)));
            }
            return certificates;
        }
    }
}
