/*
 * Reports the updater's state in one of three ways: DISABLED when the updater service is not
 * installed, otherwise ENABLED or DISABLED_BY_USER according to the registry switch read through
 * UpdateRegistryUtilities.
 */
using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Reads the updater's switch, HKLM\SOFTWARE\Valnovan\LanteLor\AutoUpdater\ShouldAutomaticallyUpdate ("0" is off),
    /// and whether its service, LanteLorUpdateService, is installed.
    /// </summary>
    public class AutoUpdaterStateService : IAutoUpdaterStateService
    {
        public const string UpdaterServiceName = "LanteLorUpdateService";
        private readonly ISystemService systemService;
        private readonly IRegistryService registryService;

        public AutoUpdaterStateService(ISystemService systemService)
        {
            this.systemService = systemService;
            this.registryService = new RegistryService();
        }

        public AutoUpdaterState GetAutoUpdaterState()
        {
            // Installation is checked first, so without the service the switch is never read and
            // the result is DISABLED whatever the registry holds.
            if (!systemService.IsServiceInstalled(UpdaterServiceName))
            {
                return AutoUpdaterState.DISABLED;
            }

            return UpdateRegistryUtilities.ShouldAutomaticallyUpdate(registryService) ? AutoUpdaterState.ENABLED : AutoUpdaterState.DISABLED_BY_USER;
        }
    }
}
