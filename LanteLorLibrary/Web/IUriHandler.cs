using LanteLorLibrary.Command;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// Receives the URIs and commands that reach the app (the app itself implements it).
    /// </summary>
    public interface IUriHandler
    {
        /// <returns>whether the URI named a command that was handled</returns>
        Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null);

        Task<bool> HandleCommand(ICommand command);
    }
}
