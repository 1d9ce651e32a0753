using Common.Logging;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.Pages;
using LanteLor.Properties;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLor.Utilities.Extensions;
using LanteLorLibrary.Command;
using LanteLorLibrary.Communication;
using LanteLorLibrary.Communication.NamedPipes;
using LanteLorLibrary.Communication.Rpc;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.DesktopSessions.Utilities.Services;
using LanteLorLibrary.Health;
using LanteLorLibrary.Toast;
using LanteLorLibrary.Update;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using LanteLorLibrary.Web;
using LanteLorLibrary.WiFi;
using Microsoft.Shell;
using Redux;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Timer = System.Timers.Timer;

namespace LanteLor
{
    public partial class App : Application, ISingleInstanceApp, IUriHandler
    {
        private static readonly ILog logger = LogManager.GetLogger<App>();
        private HttpServer httpServer;
        private HttpServer httpsServer;

        private MainWindowStateUpdater windowStateUpdater;
        private SystemTrayIcon TrayIcon;
        private IDisposable CloseAppStateSubscription;

        public string LaunchUri { get; set; }
        public IList<string> LaunchArguments { get; set; }
        public ISecurityAgentScanner SecurityAgentScanner { get; private set; }
        public IHealthInformationService HealthInformationService { get; private set; }
        public IDeviceHealthReporter DeviceHealthReporter { get; private set; }
        public IBaseHTTPClient ValnovanHTTPClient { get; private set; }
        public IBaseHTTPClient LocalHTTPClient { get; private set; }
        public ValnovanConnectService ValnovanConnectService { get; private set; }
        public IUpdateService UpdateService { get; private set; }
        public IActionCreator ActionCreator { get; private set; }
        public CommandProcessor CommandProcessor { get; private set; }
        public ToastService ToastService { get; private set; }
        public static IToastNotificationWrapper ToastNotificationWrapper { get; private set; }
        public IEncryptionStateService EncryptionStateService { get; private set; }
        public IRegistryService RegistryService { get; private set; }
        public IResourcesService ResourcesService { get; private set; }
        public IWmiService WmiService { get; private set; }
        public IFileService FileService { get; private set; }
        public ISystemService SystemService { get; private set; }
        public IPackageService PackageService { get; private set; }
        public IProcessService ProcessService { get; private set; }
        public ITimeService TimeService { get; private set; }
        public ISerializeService SerializeService { get; private set; }
        public IUserService UserService { get; private set; }
        public IPasswordPresenceCache PasswordPresenceCache { get; private set; }
        public IPasswordService PasswordService { get; private set; }
        public IWin32Wrapper DllImportWrapper { get; private set; }
        public IMarshalWrapper MarshalWrapper { get; private set; }
        public ISignedCmsService SignedCmsService { get; private set; }
        public IServerCertificateService ServerCertificateService { get; private set; }
        public IConfigurationService ConfigurationService { get; private set; }
        public IAuthenticodeCertificateService AuthenticodeCertificateService { get; private set; }
        public IConnectionService ConnectionService { get; private set; }
        public IHealthDataCache HealthDataCache { get; private set; }
        public IWiFiService WiFiService { get; private set; }
        public IHashingService HashingService { get; private set; }
        public IProcessInfoService ProcessInfoService { get; private set; }
        public IRpcClientService RpcClientService { get; private set; }
        public IAutoUpdaterStateService AutoUpdaterStateService { get; private set; }
        public IFileSignatureVerifier FileSignatureVerifier { get; private set; }
        public IDesktopSessionService DesktopSessionService { get; private set; }
        public ITpmConnector TpmConnector { get; private set; }
        private Timer OnlineUpdatesTimer;
        public IStore<AppState> Store { get; } = new Store<AppState>(
            AppStateReducer.Execute,
            new AppState(),
            Array.Empty<Middleware<AppState>>()
        );
        private bool MinimizeWindowToTaskBar;
        private bool QuitShutsAppDown;
        private LanteLorLibrary.Health.HealthCheckUiData MockHealthCheckUiData;
        private WiFiScanner WiFiScanner;

        public App(string launchUri)
        {
            this.LaunchUri = launchUri;
            this.MigrateUserSettings();

            this.RegistryService = new RegistryService();

            //figure out if verbose logging is enabled. We're doing this here, instead of in
            //Configure Logging, because I'm hesitant to change logging initiation before a release
            NLogLogLevel.SetVerboseLogging(RegistryUtilities.GetVerboseLoggingEnabled(this.RegistryService));

            this.FileService = new FileService();
            this.SerializeService = new SerializeService();
            this.ResourcesService = new ResourcesService(this.FileService);

            var pinnedCertificates = this.ResourcesService.LoadPinnedCaCertificatesFromResources();
            try
            {

                //initialize the information maps for actions
                var remediationResources = RemediationResources.LoadFromResource(
                    new Uri("pack://application:,,,/resources/remediation.resources.json"),
                    this.FileService,
                    this.SerializeService);
                if (remediationResources != null)
                {
                    this.Store.Dispatch(new SetRemediationResourcesAction(remediationResources));
                }
            }
            catch (Exception e)
            {
                logger.Error("Unable to load remediation resources from executable, a compile time error has occurred.", e);
            }

            try
            {

                var healthStatusResources = new HealthStatusResources();
                healthStatusResources.LoadFromResource(
                    new Uri("pack://application:,,,/resources/healthstatus.resources.json"),
                    this.FileService,
                    this.SerializeService);
                this.Store.Dispatch(new SetHealthStatusResourcesAction(healthStatusResources));

            }
            catch (Exception e)
            {
                logger.Error("Unable to load health status resources from executable, a compile time error has occurred.", e);
            }


            Dictionary<string, SecurityAgentLabelMapping> securityAgents = new Dictionary<string, SecurityAgentLabelMapping>();
            try
            {
                securityAgents = SecurityAgentResources.LoadFromResource(
                    new Uri("pack://application:,,,/resources/security.agents.json"),
                    this.FileService,
                    this.SerializeService);
            }
            catch (Exception e)
            {
                logger.Error("Unable to load security agents from executable, a compile time error has occurred.", e);
            }

            logger.Info("application started successfully, loading dependencies");

            this.ServerCertificateService = new ServerCertificateService(pinnedCertificates);

            this.UpdateService = new UpdateService(new UpdateApi());
            this.ConnectionService = new ConnectionService(null);
            this.ProcessInfoService = new ProcessInfoService(null, null);
            this.ProcessService = new ProcessService(null, null);
            this.DllImportWrapper = new Win32Wrapper();
            this.MarshalWrapper = new MarshalWrapper();
            this.SignedCmsService = new SignedCmsService();
            this.FileSignatureVerifier = new FileSignatureVerifier();
            this.AuthenticodeCertificateService = new AuthenticodeCertificateService(
                this.DllImportWrapper,
                this.MarshalWrapper,
                this.SignedCmsService,
                this.FileSignatureVerifier);

            //Disable HTTP Keep-Alive for services to avoid hang during update process
            ServicePointManager.MaxServicePointIdleTime = 0;

            this.ValnovanHTTPClient = new ValnovanHTTPClient(
                this.SerializeService,
                this.ServerCertificateService,
                this.AuthenticodeCertificateService,
                this.ConnectionService,
                this.ProcessInfoService,
                this.ProcessService,
                null);

            this.LocalHTTPClient = new LocalHTTPClient(
                this.SerializeService,
                this.AuthenticodeCertificateService,
                this.ConnectionService,
                this.ProcessInfoService,
                this.ProcessService,
                null);

            this.ValnovanConnectService = new ValnovanConnectService(this.LocalHTTPClient,
                LanteLorLibrary.Configuration.Constants.ValnovanConnect.HttpListenerPortRange);

            this.WmiService = new WmiService();
            this.SystemService = new SystemService();
            this.PackageService = new PackageService();
            this.TimeService = new TimeService();
            this.SecurityAgentScanner = new SecurityAgentScanner(
                this.WmiService,
                this.RegistryService,
                securityAgents);

            this.EncryptionStateService = new EncryptionStateService();

            this.UserService = new UserService(this.ProcessService,
                                               this.RegistryService,
                                               null,
                                               null);

            this.PasswordPresenceCache = new PasswordPresenceCache(this.UserService, null);
            this.PasswordService = new PasswordService(this.UserService, this.PasswordPresenceCache);

            this.AutoUpdaterStateService = new AutoUpdaterStateService(this.SystemService);
            this.ConfigurationService = new ConfigurationService(
                this.ProcessService,
                this.RegistryService,
                this.AutoUpdaterStateService);
            this.HealthDataCache = new HealthDataCache();

            this.HashingService = new HashingService();
            this.TpmConnector = new TpmConnector();
            this.DesktopSessionService = new DesktopSessionService(null);

            this.HealthInformationService = new HealthInformationService(Assembly.GetExecutingAssembly(),
                this.UpdateService,
                this.SecurityAgentScanner,
                this.RegistryService,
                this.WmiService,
                this.EncryptionStateService,
                this.FileService,
                this.SystemService,
                this.PackageService,
                this.PasswordService,
                this.UserService,
                this.HealthDataCache,
                this.ValnovanConnectService,
                this.DesktopSessionService,
                this.TpmConnector,
                this.AuthenticodeCertificateService);

            ToastNotificationWrapper = new ToastNotificationWrapper();
            this.ToastService = new ToastService(ToastNotificationWrapper, this.ProcessService);

            this.DeviceHealthReporter = new DeviceHealthReporter(this.HealthInformationService,
                this.ValnovanHTTPClient,
                this.SerializeService,
                this.ConfigurationService);
            this.ActionCreator = new ActionCreator(this.DeviceHealthReporter, this.ToastService);

            var rpcConnectionFactory = new RpcConnectionFactory(
                new NamedPipeService(new NamedPipeConnectionFactory(),
                    this.DllImportWrapper,
                    this.AuthenticodeCertificateService,
                    this.ProcessService),
                this.SerializeService);

            this.RpcClientService = new RpcClientService(rpcConnectionFactory);

            this.CommandProcessor = new CommandProcessor(this.ValnovanHTTPClient,
                                                         this.ActionCreator,
                                                         this.Store,
                                                         this.EncryptionStateService,
                                                         this.RpcClientService,
                                                         this.SerializeService);

            if (LanteLorLibrary.Utilities.RegistryUtilities.GetOnlineWindowsUpdatesEnabled(this.RegistryService))
            {
                this.OnlineUpdatesTimer = new Timer(7.2E+6); // 2 hours
                this.OnlineUpdatesTimer.Elapsed += async (sender, e) => { await this.HandleOnlineUpdatesTimer(); };
                this.OnlineUpdatesTimer.Start();
            }

            // The call to GetAndStoreSalt must come before the WiFiScanner initialization to insure that
            // there will be a salt available (a new one will be generated if needed).
            var salt = this.UserService.GetAndStoreSalt();
            this.WiFiService = new WiFiService(this.HashingService, null);
            this.WiFiScanner = new WiFiScanner(salt, this.WiFiService, this.HealthDataCache, new TimerAdapter());
            this.WiFiScanner.StartBackgroundScan();
        }

        private static void PerformAbbreviatedHealthCheck(string logFilePath)
        {
            IFileService fileService = new FileService();
            ISerializeService serializeService = new SerializeService();
            Dictionary<string, SecurityAgentLabelMapping> securityAgents = new Dictionary<string, SecurityAgentLabelMapping>();
            try
            {
                securityAgents = SecurityAgentResources.LoadFromResource(
                    new Uri("pack://application:,,,/resources/security.agents.json"),
                    fileService,
                    serializeService);
            }
            catch (Exception e)
            {
                logger.Error("Unable to load security agents from executable, a compile time error has occurred.", e);
            }

            logger.Info("starting abbreviated health check, loading dependencies");

            IProcessService processServiceAbbreviatedHealthCheck = new ProcessService(null, null);
            IRegistryService registryServiceAbbreviatedHealthCheck = new RegistryService();
            IWmiService wmiServiceAbbreviatedHealthCheck = new WmiService();
            ISystemService systemServiceAbbreviatedHealthCheck = new SystemService();
            ISecurityAgentScanner securityAgentScannerAbbreviatedHealthCheck = new SecurityAgentScanner(
                wmiServiceAbbreviatedHealthCheck,
                registryServiceAbbreviatedHealthCheck,
                securityAgents);
            IEncryptionStateService encryptionStateServiceAbbreviatedHealthCheck = new EncryptionStateService();
            IUserService userServiceAbbreviatedHealthCheck = new UserService(processServiceAbbreviatedHealthCheck,
                                               registryServiceAbbreviatedHealthCheck,
                                               null,
                                               null);

            IPasswordPresenceCache passwordPresenceCacheAbbreviatedHealthCheck = new PasswordPresenceCache(userServiceAbbreviatedHealthCheck, null);
            IPasswordService passwordServiceAbbreviatedHealthCheck = new PasswordService(userServiceAbbreviatedHealthCheck, passwordPresenceCacheAbbreviatedHealthCheck);

            var deviceHealthReporter = new DeviceHealthReporter(new HealthInformationService(Assembly.GetExecutingAssembly(),
                    null,
                    securityAgentScannerAbbreviatedHealthCheck,
                    registryServiceAbbreviatedHealthCheck,
                    wmiServiceAbbreviatedHealthCheck,
                    encryptionStateServiceAbbreviatedHealthCheck,
                    fileService,
                    systemServiceAbbreviatedHealthCheck,
                    null,
                    passwordServiceAbbreviatedHealthCheck,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null),
                null, null, null);
            string nonIdentifyingHealthCheckDataString = deviceHealthReporter.PerformAbbreviatedHealthCheck().GetNonIdentifyingHealthCheckData();
            fileService.WriteToLogFile(nonIdentifyingHealthCheckDataString, logFilePath);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            //ensure some security for loading DLLs
            SecurityUtilities.EnforceSecureLoadLibraries(new Win32Wrapper());

            //exit early if running from a temp execution location
            EnsureRunningFromProgramFiles();

            //Parse for a launch URI and output file path
            var uriToLaunch = "";
            var logFilePath = "";
            if (args.Length > 0)
            {
                //a valid uri will always be the first arg and the only arg if
                //no other flags are provided
                if (args.Length == 1 && !args[0].StartsWith("--"))
                {
                    uriToLaunch = args[0];
                }
                else if (args[0] == "--health-check")
                {
                    if (args.Length == 2)
                    {
                        logFilePath = args[1];
                    }
                    else
                    {
                        logger.Error("Unexpected argument count");
                    }
                }
            }

            //take different startup actions based on flags
            if (!string.IsNullOrWhiteSpace(logFilePath))
            {
                //we're running certtest
                //don't think about creating app, toast service, or window state updater
                //just return results
                try
                {
                    App.PerformAbbreviatedHealthCheck(logFilePath);
                }
                catch (Exception e)
                {
                    logger.Error("Error getting health check information and exporting to file", e);
                }
                return;
            }

            //don't allow a second instance of the app from here on out
            if (SingleInstance<App>.InitializeAsFirstInstance("LanteLor") == false)
            {
                //can't use windowStateUpdater here because it's specific to main window
                var toastService = new ToastService(new ToastNotificationWrapper(), new ProcessService(null, null));
                toastService.ToastGenericRequest("AppRunningGroup",
                    "AlreadyRunningTag",
                    "LanteLor Application is Running",
                    "The LanteLor application is running.",
                    null);
                logger.Info("Attempted to start the application when it was already running.");
                return;
            }

            var application = new App(uriToLaunch);
            if (application.ProcessService.IsAdministrator())
            {
                logger.Info("Application is currently running as administrator");
            }

            application.InitializeComponent();
            application.Run();

            // Allow single instance code to perform cleanup operations
            SingleInstance<App>.Cleanup();
        }

        public Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null)
        {
            var wasHandled = true;

            logger.Debug($"processing uri string: {uri}");
            try
            {
                var command = CommandParser.ParseUriString(uri, additionalParams);

                if (command != null)
                {

                    return this.HandleCommand(command);
                }

                logger.Warn("Command type not handled: " + uri.Host);
                wasHandled = false;
            }
            catch (Exception e)
            {
                logger.Error("exception encountered while handling uri arguments", e);
                wasHandled = false;
            }

            return Task.FromResult(wasHandled);
        }

        public Task<bool> HandleCommand(LanteLorLibrary.Command.ICommand command)
        {
            if (command == null)
            {
                logger.Error("HandleCommand received a null command");
                return Task.FromResult(false);
            }

            try
            {
                //since health check is AD heavy, do that in another thread and remain responsive
                //otherwise, potentially create UI element in current thread
                if (command is HealthReportCommand)
                {
                    Task.Run(async () =>
                    {
                        await this.ProcessCommand(command);
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(async () =>
                    {
                        await this.ProcessCommand(command);
                    });
                }
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                logger.Error("exception encountered during processing of command", e);
                return Task.FromResult(false);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //get application name, in case we need it
            string healthApplicationName = this.HealthInformationService.GetApplicationName();
            string healthApplicationVersion = this.HealthInformationService.GetApplicationVersion();
            logger.Info($"Starting application with version {healthApplicationVersion}");

            IWindowsVersion windowsVersion = RegistryUtilities.GetWindowsVersion(this.SystemService, this.RegistryService);
            string windowsName = SystemService.RetrieveOperatingSystemCaption(WmiService);
            logger.Info($"Windows version {windowsName} {windowsVersion}");

            this.Store.Dispatch(new ApplicationNameAction(healthApplicationName));
            this.Store.Dispatch(new ApplicationVersionAction(healthApplicationVersion));

            MainWindow mainWindow = new MainWindow(this.ActionCreator, this.RegistryService, this.ProcessService, this.TimeService, this.FileService, this.SystemService);
            windowStateUpdater = new MainWindowStateUpdater(mainWindow);
            windowStateUpdater.MinimizeWindow(false);
            mainWindow.StateChanged += this.MainWindow_StateChanged;
            mainWindow.Deactivated += this.MainWindow_Deactivated;
            mainWindow.Closing += this.MainWindow_Closing;

            this.TrayIcon = new SystemTrayIcon(healthApplicationName, this.windowStateUpdater, this.RegistryService);
            this.CloseAppStateSubscription = this.Store
                .DistinctUntilChanged(state => new StateComparer<CloseAppState>(state.CloseAppState))
                .Subscribe(state => this.CloseApp(state.CloseAppState.CloseApplicationCalled));

            //set up http and https servers to listen for health check urls
            this.CreateHttpsServer();
            this.CreateHttpServer();

            //start app and minimize if boot and setting
            if (this.MinimizeWindowToTaskBar)
            {
                mainWindow.Show();
            }

            //handle any uri commands after app starts
            if (!string.IsNullOrEmpty(this.LaunchUri))
            {
                this.HandleUri(this.LaunchUri);
            }

            if (Settings.Default.IsFirstRun == true)
            {
                logger.Debug("recording the first run of the application");
                Settings.Default.IsFirstRun = false;
                Settings.Default.Save();
            }
        }

        private void CloseApp(bool shouldCloseApp)
        {
            if (shouldCloseApp)
            {
                App.Current.Shutdown();
            }
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);
            this.Exit -= this.Application_Exit;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                this.OnlineUpdatesTimer?.Dispose();
                this.CloseAppStateSubscription.Dispose();
                this.TrayIcon.DestroyNotificationIcon();
                this.CleanupHttpsServer();
                this.CleanupHttpServer();
                this.WiFiScanner.Stop();
            }
            catch (Exception ex)
            {
                logger?.Error("Failed to properly shut down the app.", ex);
            }
        }


        #region UI COMMAND Handling

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.windowStateUpdater.GetCurrentState() == WindowState.Minimized)
            {
                this.windowStateUpdater.MinimizeWindow(this.MinimizeWindowToTaskBar);
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            this.windowStateUpdater.HideFlyout();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //every call to close should result in nothing but miniziming to the task bar, unless
            //quit has been selected from the system tray
            if (!this.QuitShutsAppDown)
            {
                e.Cancel = true;
                //We need to be sure to change the state, and NOT just set the visibilty to false
                //to allow state change to happen in the flyout menu
                this.windowStateUpdater.MinimizeWindow(this.MinimizeWindowToTaskBar);
            }
        }

        protected void CreateHttpsServer()
        {
            try
            {
                this.httpsServer = new HttpServer(this,
                                                  "https://127.0.0.1",
                                                  Constants.HttpsListenerPortRange,
                                                  this.AuthenticodeCertificateService,
                                                  this.ConnectionService,
                                                  this.ProcessService,
                                                  this.ProcessInfoService);
                this.httpsServer.Start();
            }
            catch (Exception e)
            {
                logger.Error("Error starting HttpsServer", e);
                this.httpsServer = null;
            }
        }

        protected void CreateHttpServer()
        {
            try
            {
                this.httpServer = new HttpServer(this,
                                                 "http://127.0.0.1",
                                                 Constants.HttpListenerPortRange,
                                                 this.AuthenticodeCertificateService,
                                                 this.ConnectionService,
                                                 this.ProcessService,
                                                 this.ProcessInfoService);
                this.httpServer.Start();
            }
            catch (Exception e)
            {
                logger.Error("Error starting HttpServer", e);
                this.httpServer = null;
            }
        }

        protected void CleanupHttpsServer()
        {
            if (this.httpsServer != null)
            {
                this.httpsServer.Stop();
            }
        }

        protected void CleanupHttpServer()
        {
            if (this.httpServer != null)
            {
                this.httpServer.Stop();
            }
        }

        protected Uri CreateUriAndReportErrors(string uri)
        {
            try
            {
                return new Uri(uri);
            }
            catch (ArgumentNullException ane)
            {
                logger.Error("error: cannot handle null uris from launch", ane);
            }
            catch (UriFormatException ufe)
            {
                logger.Error("exception occurred while processing launch uri", ufe);
            }

            return null;
        }

        protected async Task ProcessCommand(ICommand command)
        {
            var result = await this.CommandProcessor.ProcessCommand(command);
            if (result != null)
            {
                //update state then bring main window to front
                await this.Store.Dispatch(result);

                if (command is StatusCommand)
                {
                    this.windowStateUpdater.ShowWindow();
                    this.windowStateUpdater.SetNavigation(new ActionRequired(this.Store, this.ActionCreator));
                    this.windowStateUpdater.BringWindowToFront();
                }
            }
            if (command is ValnovanConnectAlertCommand)
            {
                ValnovanConnectAlertCommand valnovanConnectAlertCommand = command as ValnovanConnectAlertCommand;
                this.windowStateUpdater.ShowWindow();
                this.windowStateUpdater.SetNavigation(new ValnovanConnectAlert(this.Store, this.ActionCreator, this.RegistryService, valnovanConnectAlertCommand.ValnovanConnectRoute, valnovanConnectAlertCommand.ValnovanConnectMessage));
                this.windowStateUpdater.BringWindowToFront();
            }
        }

        #endregion

        #region Application Specific Methods

        private void HandleUri(string uriString)
        {
            //important to remember this commandline is always going to end in / which becomes an empty string on host.
            var uri = this.CreateUriAndReportErrors(uriString);
            if (uri != null && !string.IsNullOrEmpty(uri.Host))
            {
                this.HandleUri(uri);
            }
        }

        #endregion

        private async Task HandleOnlineUpdatesTimer()
        {
            using (new CodeTimer(logger, "performing online updates check"))
            {
                await this.UpdateService.CheckForUpdates(true);
            }
        }

        private void MigrateUserSettings()
        {
            try
            {
                if (Settings.Default.UpgradeRequired)
                {
                    logger.Info("Migrating user settings from previous app version");
                    Settings.Default.Upgrade();
                    Settings.Default.UpgradeRequired = false;

                    Settings.Default.Save();
                }
            }
            catch (Exception e)
            {
                logger.Error("Error migrating user settings", e);
            }
        }

        private static void EnsureRunningFromProgramFiles()
        {
            var currentProcess = new ProcessAdapter(Process.GetCurrentProcess());
            if (SecurityUtilities.IsRunningFromUnsupportedLocation(currentProcess))
            {
                var message = "Running from unsupported install location.";
#if (!DEBUG)
                logger.Error(message);
#endif
                MessageBox.Show(message, "Device Health Application", MessageBoxButton.OK, MessageBoxImage.Stop);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// This function is used by "The Shell" to enusre that the application
        /// is the only running instantiation of this application.
        /// </summary>
        /// <param name="args">
        /// args[0] is the instance path and args[1] is the first communcation to this instance
        /// </param>
        /// <returns>true for the first instance of the application running</returns>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args.Count > 1)
            {
                // handle uri passed in when already running as single instance
                this.HandleUri(args[1]);
            }

            return true;
        }
    }
}
