namespace LanteLor.State
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Actions;
    using Common.Logging;
    using LanteLorLibrary.Command;
    using LanteLorLibrary.Communication;
    using LanteLorLibrary.Health;
    using LanteLorLibrary.Remediation.RemediationEntities;
    using LanteLorLibrary.Toast;
    using LanteLorLibrary.Utilities.Services;
    using LanteLorLibrary.Web;
    using Redux;
    using System.Reactive.Linq;
    using WpfApplication = System.Windows.Application;
    using System.Threading;
    using Resources;
    using Models;

    /// <summary>
    /// Builds the async redux thunks that run health checks, report and sign health data, register
    /// keys, send notifications and close the app. Every action is dispatched through the UI
    /// thread.
    /// </summary>
    public class ActionCreator : IActionCreator
    {
        private static ILog logger = LogManager.GetLogger<ActionCreator>();
        private readonly IToastService ToastService;
        public IDeviceHealthReporter DeviceHealthReporter { get; private set; }

        public ActionCreator(IDeviceHealthReporter reporterService, IToastService toastService)
        {
            DeviceHealthReporter = reporterService;
            this.ToastService = toastService;
        }

        /// <summary>
        /// Generates a health check payload with data from lantelor_library.
        /// </summary>
        public AsyncActionCreator<AppState> PerformHealthCheck(
            bool checkForOsUpdates = false,
            CommunicationScheme communicationScheme = null,
            string httpOrigin = null,
            string browserFilename = null,
            string desktopSessionKey = null
        ) => async (reduxDispatch, getState) =>
        {
            // we should already know the OS status if we are not refreshing
            if (!checkForOsUpdates)
            {
                // The result is discarded, so this branch changes no state.
                _ = getState()?.HealthState?.HealthCheckData?.IsOperatingSystemUpToDate;
            }

            logger.Debug($"dispatching perform health check action");
            // dispatch a PerformHealthCheckAction
            DispatchToUIThread(() =>
            {
                // Marks the check as running, so that CloseApp waits while it runs. The flag is
                // cleared again when HealthCheckAction is reduced.
                reduxDispatch(new PerformHealthCheckAction());
            });

            logger.Debug($"action creator requesting health check");
            var data = await DeviceHealthReporter.PerformHealthCheck(
                "",
                checkForOsUpdates,
                communicationScheme,
                httpOrigin,
                browserFilename,
                desktopSessionKey: desktopSessionKey
            );

            logger.Debug($"dispatching health check result action");
            // Dispatcher.Invoke is synchronous, so the state already holds the new data when this
            // thunk's task completes.
            DispatchToUIThread(() =>
            {
                // dispatch a HealthCheckAction
                reduxDispatch(new HealthCheckAction(data));
            });
        };

        /// <summary>
        /// Runs a health check, then reports the result. The payload is signed when both keys are
        /// present and sent unsigned otherwise, or when signing fails. ReportHealthAction is
        /// dispatched only after the report call returns.
        /// </summary>
        public AsyncActionCreator<AppState> ReportHealthData(
            HealthReportCommand healthReportCommand,
            IRpcClientService rpcClientService,
            ISerializeService serializeService
        ) => async (reduxDispatch, getState) =>
            {
                // Set up the health check retry
                var uiTimer = new System.Timers.Timer();
                // Every 5000 ms while the chained health check is pending, the timer fires the
                // retry handler. AutoReset keeps it firing until it is disabled below.
                uiTimer.Interval = 5000;

                HealthCheckRetry healthCheckRetry = new HealthCheckRetry(
                    healthReportCommand.ServiceUri,
                    healthReportCommand.TransactionID.ToString(),
                    healthReportCommand.CommunicationScheme,
                    uiTimer,
                    this.DeviceHealthReporter);

                uiTimer.Elapsed += healthCheckRetry.elapsedTimerHandler;
                uiTimer.AutoReset = true;
                uiTimer.Enabled = true;

                // Chain the task to check and get the health data from the device
                logger.Debug($"chain the perform health check action creator");
                await this.PerformHealthCheck(
                    communicationScheme: healthReportCommand.CommunicationScheme,
                    httpOrigin: healthReportCommand.HttpOrigin,
                    browserFilename: healthReportCommand.BrowserFilename,
                    desktopSessionKey: healthReportCommand.DesktopSessionKey
                )(reduxDispatch, getState);

                // The timer is stopped only after the chained check has returned.
                uiTimer.Enabled = false;
                logger.Debug($"copy the health data object");
                // This snapshot is taken after the chained check, so it includes that check's
                // result merged into the state.
                var healthData = new HealthCheckData(
                    healthReportCommand.TransactionID.ToString(),
                    healthReportCommand.BrowserLabel,
                    healthReportCommand.BrowserVersion,
                    healthReportCommand.BrowserProcessName,
                    getState().HealthState.HealthCheckData
                );
                var isSigned = false;

                var aKey = healthReportCommand.AKey;
                var uKey = healthReportCommand.UKey;
                var serviceUri = healthReportCommand.ServiceUri;

                if (!String.IsNullOrEmpty(aKey) && !String.IsNullOrEmpty(uKey))
                {
                    try
                    {
                        logger.Info($"signing health data");
                        logger.Debug($"retrieving compkey");
                        var compKey = await rpcClientService.GetComputerKey(aKey);

                        // The computer key is set before serializing, so it is part of the signed
                        // bytes.
                        healthData.ComputerKey = compKey;
                        var healthDataStr = serializeService.WriteObjectToString(healthData);
                        var healthDataBytes = System.Text.Encoding.UTF8.GetBytes(healthDataStr);
                        // The base64 text and the signature cover the same UTF-8 bytes. The
                        // signature is over the raw bytes, not the base64 string.
                        var base64Payload = Convert.ToBase64String(healthDataBytes);

                        var signedHealthData = await rpcClientService.SignPayload(aKey, uKey, healthDataBytes);

                        var newPayload = new SecureHealthPayload
                        {
                            Payload = new SecurePayload(base64Payload, signedHealthData)
                        };

                        logger.Debug($"sending signed health payload");
                        await DeviceHealthReporter.ReportSecureHealthPayload(serviceUri, newPayload);

                        // This is set only after the secure report succeeds. Any failure above
                        // falls through to the unsigned send.
                        isSigned = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Failed to sign health payload. Will send unsigned payload instead", ex);
                        logger.Debug($"Clearing out compkey");
                        // The unsigned payload must not carry the computer key that was fetched
                        // for signing.
                        healthData.ComputerKey = null;
                    }
                }

                if (!isSigned)
                {
                    logger.Debug($"sending unsigned health payload");
                    await DeviceHealthReporter.ReportHealthData(serviceUri, healthData);
                }

                logger.Debug($"dispatching health report complete action");
                DispatchToUIThread(() =>
                {
                    reduxDispatch(new ReportHealthAction(healthReportCommand.TransactionID.ToString()));
                });
            };

        /// <summary>
        /// Tries to shutdown the app. Will retry the shutdown for a specified interval.
        /// </summary>
        /// <param name="callingProcessFileName">The file name of the process that was calling the DHA executable.</param>
        /// <param name="closeAppRetryInterval">The interval at which this method will wait if a health check is still running, before trying again.</param>
        public AsyncActionCreator<AppState> CloseApp(
            string callingProcessFileName,
            int closeAppRetryInterval
        ) => async (reduxDispatch, getState) =>
        {
            try
            {
                var shutDownAttempts = 0;

                // Wait until any currently running health check is complete
                while (getState().HealthState.PerformingHealthCheck && shutDownAttempts++ < 11)
                {
                    logger.Debug($"Waiting until the health check is complete");
                    // The total wait is at most 11 × closeAppRetryInterval milliseconds.
                    await Task.Delay(closeAppRetryInterval);
                }

                logger.Debug($"Waited for running health check, performing shutdown");
                DispatchToUIThread(() =>
                {
                    // App will no longer perform health check
                    reduxDispatch(new CloseApplicationAction(shutDownAttempts));
                });
            }
            catch (Exception ex)
            {
                logger.Error($"Encountered an error when attempting to shut down app.", ex);
            }
        };

        /// <summary>
        /// Triggers a device notification for an update.
        /// </summary>
        public AsyncActionCreator<AppState> NotifyUpdate() => async (reduxDispatch, getState) =>
        {
            try
            {
                // Attempt the notification
                var success = await ToastService.GenerateUpdateNotificationToast(
                    LocalizationResources.Notification_Update_Title,
                    LocalizationResources.Notification_Update_Caption,
                    null
                );
                DispatchToUIThread(() =>
                {
                    // dispatch a NotifyUpdateAction
                    reduxDispatch(new NotifyUpdateAction(success));
                });
            }
            catch (Exception ex)
            {
                logger.Error($"Encountered an error when attempting to trigger an update notification.", ex);
            }
        };

        /// <summary>
        /// Generates a new key pair and posts a signed registration payload to the provided endpoint.
        /// </summary>
        /// <param name="url"> the url to use in http request</param>
        /// <param name="txid"> the transaction id</param>
        /// <param name="browserLabel"> the label of the browser</param>
        /// <param name="browserVersion">the version of the brower</param>
        /// <param name="browserProcessName">the process name of the browser</param>
        public AsyncActionCreator<AppState> Register(IRpcClientService rpcClientService,
            ISerializeService serializeService, string akey, string ukey, string compkey,
            bool isComputerPublicKeyMissing, string txid, Uri url, string browserLabel,
            string browserVersion, string browserProcessName) => async (reduxDispatch, getState) =>
        {
            bool startedRegistration = false;
            try
            {
                // Get the current state of the application in case something has changed by the time this is called
                logger.Debug($"performing registration health check");
                // This refreshes the state so the registration carries current health data. It
                // does not check for OS updates.
                await PerformHealthCheck().Invoke(reduxDispatch, getState);

                // Copy the health data obj
                var healthCheckData = new HealthCheckData(
                    txid,
                    browserLabel,
                    browserVersion,
                    browserProcessName,
                    getState().HealthState.HealthCheckData
                );

                logger.Debug($"making request to generate new key pair");
                var (generatedAkey, generatedUkey) = await rpcClientService.Register(akey, ukey, compkey, isComputerPublicKeyMissing);
                // This is set only once new keys exist, so cleanup runs only for failures after
                // key generation.
                startedRegistration = true;

                var registrationData = new RegistrationData(
                    txid.ToString(), generatedAkey, generatedUkey, compkey, ukey, healthCheckData);

                var payload = serializeService.WriteObjectToString(registrationData);
                var bytes = System.Text.Encoding.UTF8.GetBytes(payload);
                var unsignedPayloadBase64 = Convert.ToBase64String(bytes);

                logger.Debug($"making request to sign registration payload");
                // The payload is signed with the akey and ukey passed in, not the generated pair.
                var payloadSignatures = await rpcClientService.SignPayload(akey, ukey, bytes);

                var securePayloadContent = new SecurePayload(unsignedPayloadBase64, payloadSignatures);
                var securePayload = new SecureHealthPayload
                {
                    Payload = securePayloadContent,
                };

                logger.Debug($"sending registration payload to {url.AbsoluteUri}");
                await DeviceHealthReporter.ReportSecureHealthPayload(url, securePayload);
            }
            catch (Exception ex)
            {
                // Every error is swallowed here. No action is dispatched on either success or
                // failure.
                logger.Error($"Error while attempting to register {akey}:{ukey}", ex);
                if (startedRegistration)
                {
                    logger.Info($"Cleaning up generated keys");
                    // Cleanup receives the original akey and ukey. CleanupRegistrationData never
                    // throws and returns false on error.
                    var cleanupResult = await CleanupRegistrationData(rpcClientService, akey, ukey);
                    logger.Debug($"Registration data cleanup result for {akey}:{ukey} is {cleanupResult}");
                }
            }
        };

        /// <summary>
        /// Invokes cleanup data using the rpc rclient service in case registration fails.
        /// </summary>
        /// <param name="akey">The previously used registration akey.</param>
        /// <param name="ukey">The previously used registration ukey.</param>
        private async Task<bool> CleanupRegistrationData(IRpcClientService rpcClientService, string akey, string ukey)
        {
            try
            {
                return await rpcClientService.CleanupRegistrationData(akey, ukey);
            }
            catch (Exception ex)
            {
                logger.Error($"Error while attempting to cleanup registration data for {akey}:{ukey}", ex);
                return false;
            }
        }

        /// <summary>
        /// Wraps a plain action so it can be chained like the async creators. The thunk completes
        /// synchronously.
        /// </summary>
        public AsyncActionCreator<AppState> AsyncAction(IAction action) => async (reduxDispatch, getState) =>
        {
            DispatchToUIThread(() =>
            {
                reduxDispatch(action);
            });
        };

        /// <summary>
        /// Helper method, dispatches an action back to the UI thread, to avoid redux cross thread exception.
        /// If we are not currently in the UI thread, invokes that action on the UI thread.
        /// If we already are in the UI thread, simply invokes the passed in callback.
        /// </summary>
        private void DispatchToUIThread(Action callback)
        {
            // This is null when no WPF Application exists, as in unit tests.
            var currentDispatcher = WpfApplication.Current?.Dispatcher;
            if (currentDispatcher != null)
            {
                // Invoke blocks the calling thread until the callback has run on the UI thread. If
                // it is called from the UI thread, it runs inline.
                currentDispatcher.Invoke(() =>
                {
                    callback();
                });
            }
            else
            {
                // There are some unit tests that call into action creators
                // In theory, this should never happen, since we should only be calling this
                // method from even handlers in production
                // but it is needed to avoid the Dispatcher not initialized exception
                callback();
            }
        }
    }
}
