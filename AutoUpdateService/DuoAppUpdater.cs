/*
 * Runs one update check by handing a fixed appcast address and the configured DSA public key to
 * the injected updater service, logging when it starts and finishes. Any exception from the check
 * is logged and swallowed, so awaiting Run never faults.
 */
using AutoUpdateService.Services;
using Common.Logging;
using Common.Logging.Configuration;
using Common.Logging.Simple;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Threading.Tasks;

namespace AutoUpdateService
{
    /// <summary>
    /// Holds no state beyond the injected service, so a fresh instance can be built for every
    /// check.
    /// </summary>
    public class DuoAppUpdater
    {
        private static readonly ILog logger = LogManager.GetLogger<DuoAppUpdater>();

        private readonly IUpdaterService UpdaterService;

        public DuoAppUpdater(IUpdaterService updaterService)
        {
            UpdaterService = updaterService;
        }

        public async Task Run()
        {
            try
            {
                logger.Info("Checking for updates...");
                
                var url = "https://dl.melmerex.com/LanteLor-appcast-v3-windows-latest.json";

                await UpdaterService.Update(url, Constants.AutoUpdater.DsaPublicKey);

                logger.Info("Finished update check.");
            }
            catch (Exception e)
            {
                logger.Error("Error retrieving updates enabled status", e);
            }
        }
    }
}
