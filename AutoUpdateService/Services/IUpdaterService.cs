/*
 * Runs one pass that checks for an update and installs it, returning whether the pass ended
 * without error.
 */
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public interface IUpdaterService
    {
        Task<bool> Update(string appcastUrl, string dsaPublicKey);
    }
}
