/*
 * Handles the network side of updating. Both methods use the injected HTTP client and the
 * cancellation token fixed at construction. One reads the appcast JSON into AppcastDataModel; the
 * other saves the update file into a given folder.
 */
using AutoUpdateService.Appcast;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Web;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public class UpdaterDownloadService : IUpdaterDownloadService
    {
        private readonly IBaseHTTPClient HttpClient;
        private readonly CancellationToken CancellationToken;

        public UpdaterDownloadService(
            IBaseHTTPClient httpClient,
            CancellationToken cancellationToken
        )
        {
            HttpClient = httpClient;
            CancellationToken = cancellationToken;
        }

        public async Task<IApplicationDataModel> DownloadAppcastJson(string url)
        {
            // The Uri constructor throws UriFormatException for text that is not an absolute URI.
            Uri uri = new Uri(url);
            AppcastDataModel model = await HttpClient.GetJson<AppcastDataModel>(uri, CancellationToken);
            // Gives null instead of throwing when no model came back.
            return model?.Application;
        }

        public async Task<string> DownloadUpdate(Uri uri, string destination)
        {
            // LocalPath leaves out any query string, so a URL path ending in /files/setup.msi
            // gives setup.msi.
            string fileName = System.IO.Path.GetFileName(uri.LocalPath);
            string downloadPath = $@"{destination}\{fileName}";

            await WebUtilities.DownloadFile(
                HttpClient,
                uri,
                downloadPath,
                CancellationToken
            );

            return downloadPath;
        }
    }
}
