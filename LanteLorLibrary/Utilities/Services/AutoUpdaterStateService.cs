using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The state of the automatic updater.
    /// </summary>
    public interface IAutoUpdaterStateService
    {
        AutoUpdaterState GetAutoUpdaterState();
    }

    /// <summary>
    /// Reads the updater's switch, HKLM\SOFTWARE\Valnovan\LanteLor\AutoUpdater\ShouldAutomaticallyUpdate ("0" is off),
    /// and whether its service, LanteLorUpdateService, is installed.
    /// </summary>
    public class AutoUpdaterStateService : IAutoUpdaterStateService
    {
        public const string UpdaterServiceName = "LanteLorUpdateService";
        private readonly ISystemService systemService;
        private readonly IRegistryService registryService;

        /// <param name="registryService">Reads the switch; null for <see cref="RegistryService"/>.</param>
        public AutoUpdaterStateService(ISystemService systemService, IRegistryService registryService = null)
        {
            this.systemService = systemService;
            this.registryService = registryService ?? new RegistryService();
        }

        public AutoUpdaterState GetAutoUpdaterState()
        {
            if (!systemService.IsServiceInstalled(UpdaterServiceName))
            {
                return AutoUpdaterState.DISABLED;
            }

            return UpdateRegistryUtilities.ShouldAutomaticallyUpdate(registryService) ? AutoUpdaterState.ENABLED : AutoUpdaterState.DISABLED_BY_USER;
        }
    }
}
