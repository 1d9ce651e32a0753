/*
 * Declares PackageService as an IPackageService implementation with no members of its own.
 */
namespace LanteLorLibrary.Utilities.Services
{
    public class PackageService : IPackageService
    {
    }
}
