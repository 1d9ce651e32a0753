/*
 * Fills one HealthCheckData per call. The device and app facts come first, then each service fact
 * through Collect, then the optional desktop session facts, then the Windows update answer, then
 * the Valnovan Connect version. Collect and the two try blocks log a failure and leave that fact
 * at its default, so the remaining facts are still gathered. Only the update and Valnovan Connect
 * steps are awaited. Everything before them runs synchronously on the caller's thread.
 */
using Common.Logging;
using LanteLorLibrary.DesktopSessions.Utilities.Services;
using LanteLorLibrary.Update;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Collects each fact through its service. Every service but the assembly may be null (the abbreviated health check
    /// passes null for several); then its facts stay null, as do the facts whose service fails. No fact comes from the
    /// file, package and Authenticode services yet; the constructor takes them as the app passes them.
    /// </summary>
    public class HealthInformationService : IHealthInformationService
    {
        /// <summary>
        /// Static because the static Collect logs through it as well as the instance code.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger<HealthInformationService>();
        private readonly Assembly assembly;
        private readonly IUpdateService updateService;
        private readonly ISecurityAgentScanner securityAgentScanner;
        private readonly IRegistryService registryService;
        private readonly IWmiService wmiService;
        private readonly IEncryptionStateService encryptionStateService;
        private readonly ISystemService systemService;
        private readonly IPasswordService passwordService;
        private readonly IUserService userService;
        private readonly IHealthDataCache healthDataCache;
        private readonly ValnovanConnectService valnovanConnectService;
        private readonly IDesktopSessionService desktopSessionService;
        private readonly ITpmConnector tpmConnector;

        public HealthInformationService(Assembly assembly,
            IUpdateService updateService,
            ISecurityAgentScanner securityAgentScanner,
            IRegistryService registryService,
            IWmiService wmiService,
            IEncryptionStateService encryptionStateService,
            IFileService fileService,
            ISystemService systemService,
            IPackageService packageService,
            IPasswordService passwordService,
            IUserService userService,
            IHealthDataCache healthDataCache,
            ValnovanConnectService valnovanConnectService,
            IDesktopSessionService desktopSessionService,
            ITpmConnector tpmConnector,
            IAuthenticodeCertificateService authenticodeCertificateService)
        {
            this.assembly = assembly;
            this.updateService = updateService;
            this.securityAgentScanner = securityAgentScanner;
            this.registryService = registryService;
            this.wmiService = wmiService;
            this.encryptionStateService = encryptionStateService;
            this.systemService = systemService;
            this.passwordService = passwordService;
            this.userService = userService;
            this.healthDataCache = healthDataCache;
            this.valnovanConnectService = valnovanConnectService;
            this.desktopSessionService = desktopSessionService;
            this.tpmConnector = tpmConnector;
        }

        /// <summary>The product name of the assembly (its AssemblyProduct), else its simple name.</summary>
        public string GetApplicationName()
        {
            return assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
        }

        public string GetApplicationVersion()
        {
            return assembly.GetName().Version.ToString();
        }

        public async Task<HealthCheckData> GetHealthCheckData(bool checkForOsUpdates, string desktopSessionKey)
        {
            // DeviceName, ApplicationName and ApplicationVersion are not wrapped in Collect, so an
            // exception from them leaves the method instead of becoming a null fact.
            var data = new HealthCheckData
            {
                DeviceName = Environment.MachineName,
                ApplicationName = GetApplicationName(),
                ApplicationVersion = GetApplicationVersion(),
                OperatingSystemName = Collect("OS name", () => systemService?.RetrieveOperatingSystemCaption(wmiService)),
                OperatingSystemVersion = Collect("OS version", () => systemService == null || registryService == null
                    ? null : RegistryUtilities.GetWindowsVersion(systemService, registryService)?.ToString()),
                UserName = Collect("user name", () => userService?.GetCurrentUserName()),
                IsPasswordSet = Collect("password", () => passwordService?.IsPasswordSet()),
                EncryptionEnabled = Collect("encryption", () => encryptionStateService?.IsEncryptionEnabled()),
                FirewallEnabled = Collect("firewall", () => registryService == null ? null : (bool?)RegistryUtilities.IsFirewallEnabled(registryService)),
                SecurityAgents = Collect("security agents", () => securityAgentScanner?.GetSecurityAgents()),
                IsTpmPresent = Collect("TPM", () => tpmConnector?.IsTpmPresent()),
                WiFiNetworks = healthDataCache?.WiFiNetworks?.ToList()
            };

            // The desktop session facts are filled only when the caller passes a key, a registry
            // service exists, and the DesktopSessionsDisabled setting (policy first, then the
            // user's) is off. That setting is read outside Collect, so a registry failure there
            // propagates.
            if (desktopSessionKey != null && registryService != null && !RegistryUtilities.GetDesktopSessionsDisabled(registryService))
            {
                data.DesktopSessionKey = desktopSessionKey;
                data.DesktopSessionId = Collect("desktop session", () => desktopSessionService?.GetCurrentSessionId());
            }

            if (updateService != null)
            {
                try
                {
                    // With checkForOsUpdates false and an earlier answer of true, no search runs
                    // and true is reported. With no earlier answer, an offline search runs first.
                    // If it still leaves no answer, the fact stays null.
                    if (checkForOsUpdates || updateService.IsOperatingSystemUpToDate == null)
                    {
                        await updateService.CheckForUpdates(false);
                    }

                    data.IsOperatingSystemUpToDate = updateService.IsOperatingSystemUpToDate;
                }
                catch (Exception e)
                {
                    // An exception from the search skips the assignment, so the fact stays null
                    // even when an earlier answer exists.
                    logger.Error("Could not collect the OS updates health fact", e);
                }
            }

            if (valnovanConnectService != null)
            {
                try
                {
                    // A null status, or a status without its inner Status, gives a null version
                    // without an exception.
                    data.ValnovanConnectVersion = (await valnovanConnectService.GetStatus())?.Status?.Version;
                }
                catch (Exception e)
                {
                    logger.Error("Could not collect the Valnovan Connect health fact", e);
                }
            }

            return data;
        }

        /// <summary>
        /// The fact <paramref name="collect"/> reads; its default (null) when that fails.
        /// </summary>
        private static T Collect<T>(string fact, Func<T> collect)
        {
            try
            {
                return collect();
            }
            catch (Exception e)
            {
                logger.Error($"Could not collect the {fact} health fact", e);
                return default(T);
            }
        }
    }
}
