using LanteLorLibrary.Web;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Utilities
{
    public static class WebUtilities
    {
        /// <summary>
        /// Streams the resource at the URI into a new file at the destination path.
        /// </summary>
        public static async Task DownloadFile(IBaseHTTPClient httpClient, Uri uri, string destinationPath,
            CancellationToken cancellationToken)
        {
            using (var source = await httpClient.GetStream(uri, cancellationToken))
            using (var destination = File.Create(destinationPath))
            {
                await source.CopyToAsync(destination, 81920, cancellationToken);
            }
        }
    }
}
