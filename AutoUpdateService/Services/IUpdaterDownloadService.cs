/*
 * Reads the appcast's application entry and downloads the update file into a folder, returning the
 * file's path.
 */
using AutoUpdateService.Appcast;
using System;
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public interface IUpdaterDownloadService
    {
        Task<IApplicationDataModel> DownloadAppcastJson(string url);

        Task<string> DownloadUpdate(Uri url, string destination);
    }
}
