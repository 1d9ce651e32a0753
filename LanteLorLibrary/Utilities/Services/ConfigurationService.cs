/*
 * Gathers the app's own settings behind one interface by forwarding to other services: launch at
 * login comes from ProcessUtilities using the registry and process services, and the updater state
 * comes from the injected updater state service.
 */
using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly IProcessService processService;
        private readonly IRegistryService registryService;
        private readonly IAutoUpdaterStateService autoUpdaterStateService;

        public ConfigurationService(IProcessService processService, IRegistryService registryService, IAutoUpdaterStateService autoUpdaterStateService)
        {
            this.processService = processService;
            this.registryService = registryService;
            this.autoUpdaterStateService = autoUpdaterStateService;
        }

        public bool GetLaunchAtLogin()
        {
            return ProcessUtilities.GetLaunchAtLogin(registryService, processService);
        }

        public AutoUpdaterState GetAutoUpdaterState()
        {
            return autoUpdaterStateService.GetAutoUpdaterState();
        }
    }
}
