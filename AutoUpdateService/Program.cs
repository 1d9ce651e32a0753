/*
 * Hosts the updater as a Windows service: Main runs the security checks, then hands control to the
 * service control manager. OnStart builds the shared HTTP, file, process, registry and
 * app-communication services once and arms two one-shot timers. The update timer builds the
 * verification and install chain again on each tick, runs one check and re-arms itself, while the
 * notification timer tells the desktop app about a completed update. One cancellation source,
 * cancelled in OnStop, is shared by the HTTP calls and the notification retry delays.
 */
using AutoUpdateService.Services;
using Common.Logging;
using Common.Logging.Configuration;
using Common.Logging.Simple;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services.Certificates;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Web;
using System;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace AutoUpdateService
{
    public class Program
    {
        public static void Main()
        {
            // Runs ahead of ServiceBase.Run so both checks have completed before any service
            // callback executes.
            SecurityUtilities.EnforceSecureLoadLibraries(new Win32Wrapper());

            SecurityUtilities.EnsureServiceIsRunningFromProgramFiles();

            ServiceBase.Run(new ServiceMain());
        }
    }

    class ServiceMain : ServiceBase
    {
        private static readonly ILog logger = LogManager.GetLogger<ServiceMain>();

        private System.Timers.Timer updateTimer;
        private System.Timers.Timer notificationTimer;

        /// <summary>
        /// Created in OnStart and cancelled in OnStop; its token reaches the HTTP layer and the
        /// notification delays, so stopping the service interrupts pending waits and requests.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        
        private IRegistryService RegistryService;
        private IAppCommunicationService AppCommunicationService;

        private IBaseHTTPClient HttpClient;
        private IFileService FileService;
        private IProcessService ProcessService;

        public ServiceMain()
        {
            ServiceName = "LanteLorUpdateService";
        }

        /// <summary>
        /// Setup exceptions are logged, not rethrown, so OnStart returns normally and the service
        /// is reported as running even if some fields or timers were never assigned.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Send the start signal to the service and start the service process.
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                logger.Info($"Service version {version.Major}.{version.Minor}.{version.Build} started.");

                // cancellation token for async http
                cancellationTokenSource = new CancellationTokenSource();

                // setup dependencies
                FileService = new FileService();

                ServerCertificateService certificateService = new ServerCertificateService(
                    new ResourcesService(FileService).LoadPinnedCaCertificatesFromResources());

                var serializeService = new SerializeService();
                var processInfoService = new ProcessInfoService(null, null);

                ProcessService = new ProcessService(null, null);

                HttpClient = new ValnovanHTTPClient(serializeService, certificateService, null,
                    null, processInfoService, ProcessService, null);

                AppCommunicationService = new AppCommunicationService(HttpClient, cancellationTokenSource.Token);
                RegistryService = new RegistryService();

                // these happen on timers now

                updateTimer = new System.Timers.Timer
                {
                    AutoReset = false,
                    Interval = 1.44e+7
                };

                // 1.44e+7 ms is 14,400,000 / 3,600,000 = 4 hours, so the first update check runs
                // four hours after start; with AutoReset false it fires once until
                // OnUpdateElapsedTime restarts it.
                updateTimer.Elapsed += OnUpdateElapsedTime;
                updateTimer.Start();

                notificationTimer = new System.Timers.Timer
                {
                    AutoReset = false,
                    Interval = 10000
                };

                // The 10,000 ms interval puts the notification check ten seconds after start;
                // nothing restarts this timer, so it fires once per service start.
                notificationTimer.Elapsed += OnNotificationElapsedTime;
                notificationTimer.Start();
            }
            catch (Exception e)
            {
                logger.Error("Encountered an error when attempting to start the updater service", e);
            }
        }

        protected override void OnStop()
        {
            try
            {
                logger.Info("Attempting to stop service...");
                updateTimer?.Stop();
                updateTimer?.Dispose();

                notificationTimer?.Stop();
                notificationTimer?.Dispose();

                cancellationTokenSource?.Cancel();
                cancellationTokenSource?.Dispose();
                logger.Info("Service stopped.");
            }
            catch (Exception e)
            {
                logger.Error("Encountered an error when stopping the updater service", e);
            }
        }

        /// <summary>
        /// Returns true only when the registry says a notification is pending and the app accepts
        /// one within ten attempts; no pending notice, ten failures or an exception (including
        /// cancellation, which is logged) all give false.
        /// </summary>
        private bool NotifyIfUpdated()
        {
            try
            {
                if (UpdateRegistryUtilities.ShouldNotifyOfUpdate(RegistryService))
                {
                    logger.Info("Attempting to trigger update notification.");

                    var attempt = 0;

                    // Each of the 10 attempts is preceded by a 2,000 ms delay, so a full failure
                    // costs at least 20 seconds plus request time.
                    while (attempt < 10)
                    {
                        Func<Task<bool>> action = async () =>
                        {
                            // Cancellation during this delay throws; .Result below surfaces it as
                            // an exception caught by the outer handler, ending the retries.
                            await Task.Delay(2000, cancellationTokenSource.Token);

                            var response = await AppCommunicationService.TriggerUpdateNotification();

                            if (response)
                            {
                                // Clearing the flag on success stops later checks from notifying
                                // again for the same update.
                                UpdateRegistryUtilities.SetUpdateNotificationFlag(false, RegistryService);
                                return true;
                            }

                            // The attempt number is read from the enclosing loop, so the first
                            // failure logs attempt #0.
                            logger.Info($"Failed to trigger update notification (attempt #{attempt}). Waiting {2000}ms before trying again...");
                            return false;
                        };

                        if (Task.Run(action, cancellationTokenSource.Token).Result)
                        {
                            return true;
                        }

                        attempt += 1;
                    }
                }
                else
                {
                    logger.Info("No update notification needed.");
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to notify of update", e);
            }

            return false;
        }

        private void OnNotificationElapsedTime(Object source, ElapsedEventArgs e)
        {
            try
            {
                logger.Info("Checking whether to trigger an update notification...");

                NotifyIfUpdated();  // NotifyIfUpdated will respect the necessary timeouts for triggering
            }
            catch (Exception exception)
            {
                logger.Error("Failed to notify user of update.", exception);
            }
        }

        // this is the function that runs on each timer event
        private void OnUpdateElapsedTime(Object source, ElapsedEventArgs e)
        {
            try
            {
                logger.Info("Checking for updates...");

                // The chain is built again on every tick but reuses the HTTP client, file,
                // registry, process and app-communication services from OnStart; if OnStart failed
                // before assigning them, the resulting exception is caught below.
                UpdaterDownloadService updaterDownloadService = new UpdaterDownloadService(HttpClient, cancellationTokenSource.Token);
                
                SystemService systemService = new SystemService();

                var dsaSignatureService = new DsaSignatureService(new HashingService(), Constants.AutoUpdater.DsaPublicKey);

                var win32 = new Win32Wrapper();
                var marshalWrapper = new MarshalWrapper();
                var signedCmsService = new SignedCmsService();
                var fileSignatureVerifier = new FileSignatureVerifier();

                var authenticodeCertService = new AuthenticodeCertificateService(win32, marshalWrapper, signedCmsService, fileSignatureVerifier);

                var serviceController = new ServiceControllerAdapter();
                var mutex = new MutexAdapter();
                var filesystemService = new FilesystemService();

                var msiService = new MsiService(authenticodeCertService, serviceController, mutex, filesystemService);

                var threadAdapter = new ThreadAdapter();

                var updaterService = new UpdaterService(updaterDownloadService, FileService, systemService,
                    RegistryService, dsaSignatureService, ProcessService, AppCommunicationService, msiService, threadAdapter);

                DuoAppUpdater duoAppUpdater = new DuoAppUpdater(updaterService);
                // Wait blocks the timer thread until the check completes, so the re-arm in finally
                // happens only afterwards and checks never overlap.
                duoAppUpdater.Run().Wait();
            }
            catch (Exception exception)
            {
                logger.Error("Got exception", exception);
            }
            finally
            {
                // Because AutoReset is false, Stop then Start begins a fresh four-hour countdown
                // measured from the end of this check, whether it succeeded or threw.
                updateTimer.Stop();
                updateTimer.Start();
            }
        }
    }
}
