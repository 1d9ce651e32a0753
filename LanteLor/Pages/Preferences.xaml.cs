/*
 * Preferences page that shows the app name, version and build date and lets the user toggle launch
 * at login, verbose logging, desktop sessions and automatic updates. Control values are read from
 * the store and registry on each load, and each checkbox click writes its setting straight back
 * through the registry, process or system service. The auto-update toggle runs one elevated
 * command line and then re-reads the state, so the checkbox shows what actually took effect.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Redux;
using Common.Logging;
using System.Globalization;
using System.Threading;

using LanteLor.State;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Enums;
using LanteLor.Models;
using LanteLor.Resources;

namespace LanteLor.Pages
{
    public partial class Preferences : System.Windows.Controls.Page
    {
        private static readonly ILog logger = Common.Logging.LogManager.GetLogger<Preferences>();
        private readonly IStore<AppState> store;
        private readonly IRegistryService registryService;
        private readonly IProcessService processService;
        private readonly IFileService fileService;
        private readonly ISystemService systemService;
        private readonly IAutoUpdaterStateService autoUpdaterService;

        /// <summary>
        /// Plain properties with no change notification, so the constructor assigns both before
        /// InitializeComponent builds the page.
        /// </summary>
        public bool AutoUpdateOptionVisible { get; internal set; }
        public bool DesktopSessionsPreferenceVisible { get; internal set; }

        public Preferences(IStore<AppState> store, IRegistryService registryService, IProcessService processService, IFileService fileService, ISystemService systemService)
        {
            this.store = store;
            this.registryService = registryService;
            this.processService = processService;
            this.fileService = fileService;
            this.systemService = systemService;
            autoUpdaterService = new AutoUpdaterStateService(systemService);

            // Only DISABLED hides the option; ENABLED, DISABLED_BY_USER and any other state keep
            // it visible.
            var autoUpdaterStateLoadingResult = autoUpdaterService.GetAutoUpdaterState();
            AutoUpdateOptionVisible = autoUpdaterStateLoadingResult != AutoUpdaterState.DISABLED;

            DesktopSessionsPreferenceVisible = shouldDisplayDesktopSessionsPreference();

            InitializeComponent();
        }

        /// <summary>
        /// Runs on every Loaded event, so returning to the page refreshes the controls from the
        /// store and registry.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SetElementDefaults();
        }

        private void Page_Unloaded(Object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Acts only when the updater is ENABLED or DISABLED_BY_USER; in any other state the click
        /// changes nothing. The description follows the clicked value at once and is corrected
        /// after the toggle re-reads the real state.
        /// </summary>
        private void autoUpdatesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var updatingState = autoUpdaterService.GetAutoUpdaterState();

            // If automatic updating hasn't been permanently disabled by the administrator, we enable the checkbox
            if (updatingState == AutoUpdaterState.ENABLED || updatingState == AutoUpdaterState.DISABLED_BY_USER)
            {
                ToggleAutoUpdatesDescription(autoUpdatesCheckBox.IsChecked == true);
                ToggleAutoUpdatesSetting();
            }
        }

        private void launchAtLoginCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true maps an unset (null) checkbox value to false.
            ProcessUtilities.SetLaunchAtLogin(launchAtLoginCheckBox.IsChecked == true, registryService, processService);
        }

        private void verboseLoggingCheckBox_Click(object sender, RoutedEventArgs e)
        {
            logger.Debug($"Toggled verbose logging: {verboseLoggingCheckBox.IsChecked == true}");
            var shouldEnableVerboseLogging = verboseLoggingCheckBox.IsChecked == true;
            // The new level takes effect in the running logger immediately and is also stored in
            // the registry so it persists.
            NLogLogLevel.SetVerboseLogging(shouldEnableVerboseLogging);
            RegistryUtilities.SetVerboseLoggingEnabled(shouldEnableVerboseLogging, registryService);
        }

        private void desktopSessionsEnabledCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The registry keeps a disabled flag, so the value is inverted: checked writes false,
            // unchecked or null writes true.
            RegistryUtilities.SetDesktopSessionsDisabled(!(desktopSessionsEnabledCheckBox.IsChecked == true), registryService);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void HyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            processService.OpenWebpageUsingUrl(e.Uri.AbsoluteUri);
            // Marking the event handled keeps the page's navigation host from also following the
            // link; the URL goes to the process service instead.
            e.Handled = true;
        }

        private void SetElementDefaults()
        {
            // All setup sits in one try block, so a failure part-way is logged and leaves the
            // later controls at their XAML defaults.
            try
            {
            var state = store.GetState();

            var installedVersion = state.ApplicationVersion;

            var name = state.ApplicationName;
            appName.Text = name;
            appName.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);

            version.Text = installedVersion ?? "";

                // Spanish matches by language, so es-MX and es-ES both qualify, while the other
                // three need an exact culture name; fr-CA, for example, falls to the en-US branch.
                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "es" ||
                    CultureInfo.CurrentCulture.Name == "ja-JP" ||
                    CultureInfo.CurrentCulture.Name == "fr-FR" ||
                    CultureInfo.CurrentCulture.Name == "de-DE")
                {
                    updatedDate.Text = fileService.GetAssemblyUpdatedDate(Assembly.GetExecutingAssembly()) ?? "";
                }
                else // date format is localized, and if not one of the above exceptions, takes a US date format ie) 5/10/2022
                {
                    // The thread culture is switched to en-US only around the date lookup and then
                    // restored, so the rest of the page keeps the user's culture.
                    var culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    updatedDate.Text = fileService.GetAssemblyUpdatedDate(Assembly.GetExecutingAssembly()) ?? "";
                    Thread.CurrentThread.CurrentCulture = culture;
                }

            launchAtLoginCheckBox.IsChecked = ProcessUtilities.GetLaunchAtLogin(registryService, processService);
            verboseLoggingCheckBox.IsChecked = RegistryUtilities.GetVerboseLoggingEnabled(registryService);
            // When IsVerboseLoggingSetByAdmin reports true, the box still shows the value but
            // cannot be changed.
            verboseLoggingCheckBox.IsEnabled = !RegistryUtilities.IsVerboseLoggingSetByAdmin(registryService);
            // Inverted for the same reason as in the click handler: the registry stores a disabled
            // flag.
            desktopSessionsEnabledCheckBox.IsChecked = !RegistryUtilities.GetDesktopSessionsDisabled(registryService);

            var autoUpdaterStateForUISetting = autoUpdaterService.GetAutoUpdaterState();
                // ENABLED and DISABLED_BY_USER give an editable checkbox; any other state,
                // DISABLED included, disables it and shows the service-missing text.
                if (autoUpdaterStateForUISetting == AutoUpdaterState.ENABLED)
                {
                    autoUpdatesCheckBox.IsChecked = true;
                    ToggleAutoUpdatesDescription(autoUpdatesCheckBox.IsChecked == true);
                }
                else if (autoUpdaterStateForUISetting == AutoUpdaterState.DISABLED_BY_USER)
                {
                    autoUpdatesCheckBox.IsChecked = false;
                    ToggleAutoUpdatesDescription(autoUpdatesCheckBox.IsChecked == true);
                }
                else
                {
                    autoUpdatesCheckBox.IsEnabled = false;
                    autoUpdatesDescription.Text = LocalizationResources.Preferences_AutoUpdatesServiceMissingDescription;
                }

                // Defensively re-setting verbose logging preference
                RegistryUtilities.SetVerboseLoggingEnabled(verboseLoggingCheckBox.IsChecked == true, registryService);

                releaseNotesLink.NavigateUri = new Uri($"https://docs.vendor.example/device-health-notes#application-for-windows-10-and-11");
                privacyLink.NavigateUri = new Uri("https://legal.vendor.example/privacy-full.html");
                dataFaqLink.NavigateUri = new Uri("https://help.vendor.example/article/5566");
            }
            catch (Exception ex)
            {
                logger.Error($"Error initializing preferences page", ex);
            }
        }

        /// <summary>
        /// Read only in the constructor, so later page loads do not refresh the visibility.
        /// </summary>
        private bool shouldDisplayDesktopSessionsPreference()
        {
            return RegistryUtilities.GetDesktopSessionsPreferenceVisible(registryService);
        }

        private void ToggleAutoUpdatesDescription(bool selected)
        {
            autoUpdatesDescription.Text = selected ?
                LocalizationResources.Preferences_AutoUpdatesEnabledDescription :
                LocalizationResources.Preferences_AutoUpdatesDisabledDescription;
        }

        /// <summary>
        /// Flips whatever state the service reports, not the checkbox value: ENABLED writes "0" and
        /// disables the update service, any other state writes "1" and enables it.
        /// </summary>
        private void ToggleAutoUpdatesSetting()
        {
            bool enabled = autoUpdaterService.GetAutoUpdaterState() == AutoUpdaterState.ENABLED;
            var toggleState = enabled ? "0" : "1";

            string setRegistryValueCommand = UpdateRegistryUtilities.GetSetRegistryValueCommand
            (
                "HKLM\\SOFTWARE\\Valnovan\\LanteLor\\AutoUpdater",
                "ShouldAutomaticallyUpdate",
                toggleState
            );

            string toggleClientUpdateServiceCommand = enabled ? systemService.GetDisableServiceCommand(
                "LanteLorUpdateService"
            ) : systemService.GetEnableServiceCommand(
                "LanteLorUpdateService"
            );

            // Both commands run in one elevated cmd.exe call joined by &&, so the service change
            // runs only if the registry write succeeds; exceptions are logged and not rethrown, so
            // the re-read below still runs.
            try
            {
                // The service is only allowed to turn the update service on/off if that's the first command ran
                processService.RunCommandWithAdminElevation("cmd.exe", "/c " + setRegistryValueCommand + " && " + toggleClientUpdateServiceCommand);
            }
            catch (Exception e)
            {
                logger.Error($"Failed to toggle the automatic updates setting. Message: {e.Message}", e);
            }

            // Getting the state again and setting UI elements based on this to update in case of registry error
            enabled = autoUpdaterService.GetAutoUpdaterState() == AutoUpdaterState.ENABLED;
            // Because the state is re-read, a failed or cancelled change leaves the checkbox and
            // description matching the real state rather than the click.
            ToggleAutoUpdatesDescription(enabled);
            autoUpdatesCheckBox.IsChecked = enabled;
        }
    }
}
