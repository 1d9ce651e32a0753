using Common.Logging;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Health;
using LanteLorLibrary.Remediation;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using Redux;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for HealthCheck.xaml
    /// .cs file for the HealthCheck page in the application
    /// Holds data and logic for determining health state and displaying health check items
    /// </summary>
    public partial class HealthCheck : Page
    {
        private static ILog logger = LogManager.GetLogger<HealthCheck>();

        private IDisposable healthStateSubscription;
        private IRegistryService RegistryService;
        private IStore<AppState> store;

        /// <summary>
        /// The store is not read here. Loading and subscribing happen in Page_Loaded, so they
        /// follow the page's lifetime.
        /// </summary>
        public HealthCheck(IStore<AppState> store, IActionCreator actionCreator, IRegistryService registryService)
        {
            this.store = store;
            HealthItems = new ObservableCollection<HealthCheckItemModel>();
            ActionCreator = actionCreator;
            RegistryService = registryService;
            InitializeComponent();
        }

        public IActionCreator ActionCreator { get; private set; }
        public ObservableCollection<HealthCheckItemModel> HealthItems { get; private set; }

        #region Dependency Properties

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            private set { SetValue(DeviceNameProperty, value); }
        }
        /// <summary>
        /// Registered with a private setter, so only HandleState changes the displayed name.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName",
            typeof(string), typeof(HealthCheck), new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Called when the page is unloaded
        /// Performs any necessary cleanup such as unsubscribing from store events
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription made in Page_Loaded. Each Loaded creates a new one, so
            // every Unloaded must dispose the last.
            healthStateSubscription.Dispose();
        }

        /// <summary>
        /// Called when the page is loaded
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Debug("loading health check page");
            if (store != null)
            {
                // Trigger health check so new data is loaded 
                store.Dispatch(ActionCreator.PerformHealthCheck());
                // Handle the current app state
                HandleState(store.GetState());
                // Subscribe to changes in the store's state
                healthStateSubscription = store
                    .DistinctUntilChanged(state => new { deviceName = state.DeviceName, healthState = state.HealthState })
                    .Subscribe(state =>
                    {
                        // The anonymous key compares member by member. Changes elsewhere in the
                        // state, such as remediation state, do not re-render the page.
                        HandleState(state);
                    });
                // After operations are completed, clear remediation state
                store.Dispatch(new ClearRemediationStateAction());
            }
        }

        /// <summary>
        /// Navigate to remediation instructions attached to item clicked
        /// </summary>
        private void HealthCheckItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as HealthCheckItem).DataContext as HealthCheckItemModel;
            // Ok items do nothing when clicked.
            if (item.HealthStatus != HealthStatus.Ok)
            {
                // A supplied callback runs instead of navigating to the instructions page.
                if(item.ExternalRemediation)
                {
                    item.ExternalRemediationCallback();
                }
                else
                {
                    NavigationService.Navigate(new RemediationInstructions(store, item.RemediationEntity));
                }
            }
        }

        #region Handle State Methods

        /// <summary>
        /// Handle the new application state
        /// </summary>
        private void HandleState(AppState appState)
        {
            // The device name updates even while a check is still running.
            DeviceName = appState.DeviceName;
            HandleHealthState(appState.HealthState);
        }

        /// <summary>
        /// Handle the new HealthState
        /// Updates the UI depending  on whether or not a health check is
        /// currently being performed. If a health check has completed, call 
        /// `UpdateHealthCheck` method to display the updated health check data
        /// </summary>
        private void HandleHealthState(HealthState healthState)
        {
            // If health check is being performed show loading screen
            if (healthState.PerformingHealthCheck)
            {
                logger.Debug("updating UI to reflect performing health check");
                // The previous items stay in HealthItems but are hidden until new data arrives.
                HealthCheckLoading();
            }
            else
            {
                // Update UI if new health check data has arrived
                if (healthState.HealthCheckData != null && healthState.HealthCheckData.IsOperatingSystemUpToDate != null)
                {
                    // Reached only when IsOperatingSystemUpToDate has a value. Data without it
                    // counts as not yet arrived and leaves the UI unchanged.
                    logger.Debug("updating UI to reflect new health check data");
                    UpdateHealthCheck(healthState.HealthCheckData);
                }
            }
        }
        #endregion

        #region UI Update Methods

        /// <summary>
        /// Displays a loading screen while health data is being retrieved
        /// </summary>
        private void HealthCheckLoading()
        {
            // Both the item list and the good message are hidden, so only the loading text shows.
            updateItemsControl.Visibility = Visibility.Collapsed;
            healthCheckGoodText.Visibility = Visibility.Collapsed;
            loadingText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Updates the UI after a health check to display different health items or display a default message if no health items are shown.
        /// </summary>
        private void UpdateHealthCheck(IHealthCheckData data)
        {
            // Rebuilt from scratch on every update. The order of the additions below fixes the
            // display order: updates, password, encryption, firewall.
            HealthItems.Clear();
            var healthStatusResources = store.GetState().HealthStatusResources;

            if(RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Updates, RegistryService))
            {
                // Only an explicit true counts as up to date; false and null are both Critical.
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Updates, healthStatusResources, (data.IsOperatingSystemUpToDate == true) ?
                HealthStatus.Ok : HealthStatus.Critical));
            }

            // The password row needs both visibility and the password check not being disabled.
            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Password, RegistryService) && !RegistryUtilities.IsPasswordCheckDisabled(RegistryService))
            {
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Password, healthStatusResources, 
                    data.IsPasswordSet == true ? HealthStatus.Ok : HealthStatus.Critical));
            }

            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Encryption, RegistryService))
            {
                // Encryption support is queried on each update rather than read from the health
                // data.
                var stateService = new EncryptionStateService();
                var encryptionSupported = stateService.IsEncryptionSupported();

                if (!encryptionSupported)
                {
                    // Inside this branch encryptionSupported is false, so the unsupported row is
                    // always Critical.
                    HealthItems.Add(new HealthCheckItemModel(
                        RemediationEntity.EncryptionUnsupported, 
                        healthStatusResources, 
                        encryptionSupported ? HealthStatus.Ok : HealthStatus.Critical)
                    );
                }
                else
                {
                    HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Encryption, healthStatusResources, 
                        data.IsEncryptionEnabled ? HealthStatus.Ok : HealthStatus.Critical));
                }
            }

            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Firewall, RegistryService))
            {
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Firewall, healthStatusResources,
                    data.IsFirewallEnabled ? HealthStatus.Ok : HealthStatus.Critical));
            }

            // Hidden before choosing between the list and the good message, so exactly one of them
            // ends up visible.
            loadingText.Visibility = Visibility.Collapsed;

            // If no health items are shown, show looking good page
            if (HealthItems.Count == 0)
            {
                // Reached when every entity is hidden by the registry settings, not when every
                // item is Ok.
                healthCheckGoodText.Visibility = Visibility.Visible;
                updateItemsControl.Visibility = Visibility.Collapsed;
            }
            else 
            {
                healthCheckGoodText.Visibility = Visibility.Collapsed;
                updateItemsControl.Visibility = Visibility.Visible;
            }
            
        }
        #endregion
    }
}
