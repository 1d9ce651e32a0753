/*
 * Installer checks for package signing, installer service state and the global mutex, plus log
 * rotation.
 */
namespace AutoUpdateService.Services
{
    public interface IMsiService
    {
        bool IsSigned(string msiFilePath);

        bool IsInstallerServiceRunning();

        bool IsGlobalMutexAvailable();
        void RotateMsiExecLogfile();
    }
}
