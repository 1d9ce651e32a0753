namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Installed-package information for the health check. No caller asks it anything yet.
    /// </summary>
    public interface IPackageService
    {
    }
}
