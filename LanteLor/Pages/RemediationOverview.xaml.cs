/*
 * Shows the details for one remediation entity. The constructor takes the entity's image key and
 * instructions from the store's current state, and for some entities it adds facts about the
 * machine or swaps in another entity. For the Windows version entity it reads the installed
 * version through the registry helpers and takes the required version from remediation state. For
 * the encryption entity it switches to the unsupported entity when the support check fails. While
 * the page is loaded, a store subscription looks up the instructions again whenever
 * RemediationResources changes, and unloading the page disposes that subscription.
 */
using Common.Logging;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.State;
using LanteLorLibrary.Remediation;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using Redux;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for RemediationOverview.xaml
    /// </summary>
    public partial class RemediationOverview : Page
    {
        private static ILog logger = LogManager.GetLogger<RemediationOverview>();

        /// <summary>
        /// These are dependency properties rather than plain properties, so XAML bindings see
        /// ImageKey and Instructions change after the constructor, for example in the encryption
        /// override or from the store subscription.
        /// </summary>
        public static readonly DependencyProperty ImageKeyProperty =
            DependencyProperty.Register(nameof(ImageKey), typeof(string), typeof(RemediationOverview), new PropertyMetadata(null));

        public static readonly DependencyProperty InstructionsProperty =
            DependencyProperty.Register(nameof(Instructions), typeof(Models.RemediationInstructions), typeof(RemediationOverview), new PropertyMetadata(null));

        private IStore<AppState> store;
        private System.IDisposable storeSubscription;

        public RemediationEntity RemediationEntity { get; private set; }

        public string VersionString { get; private set; }

        public string RequiredVersion { get; private set; }

        public string ImageKey
        {
            get { return (string) GetValue(ImageKeyProperty); }
            set { SetValue(ImageKeyProperty, value); }
        }

        /// <summary>
        /// Qualified with Models to keep it apart from the RemediationInstructions type that
        /// NavText_Click constructs.
        /// </summary>
        public Models.RemediationInstructions Instructions
        {
            get { return (Models.RemediationInstructions) GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }

        public RemediationOverview(IStore<AppState> store, RemediationEntity entity)
        {
            this.store = store;
            RemediationEntity = entity;
            AppState state = store.GetState();
            ImageKey = RemediationEntities.ResourceKeyForEntity(RemediationEntity);
            Instructions = state.RemediationResources.FindByEntity(RemediationEntity);
            switch (RemediationEntity)
            {
                case RemediationEntity.WindowsVersion:
                    var systemService = new SystemService();
                    var registryService = new RegistryService();
                    // VersionString is filled only for this entity, and RequiredVersion is null
                    // when RemediationState is null.
                    VersionString = RegistryUtilities.GetWindowsVersion(systemService, registryService).HumanReadable();
                    RequiredVersion = state.RemediationState?.RequiredVersion;
                    break;

                case RemediationEntity.Encryption:
                    // When encryption is supported, the entity and image key stay as set above;
                    // otherwise the entity becomes EncryptionUnsupported and the image key is
                    // recomputed for it.
                    if (new EncryptionStateService().IsEncryptionSupported())
                    {
                        break;
                    }
                    logger.Debug($"Bitlocker is not supported by this version of Windows, overriding encryption remediation");
                    RemediationEntity = RemediationEntity.EncryptionUnsupported;
                    ImageKey = RemediationEntities.ResourceKeyForEntity(RemediationEntity);
                    break;

                default:
                    VersionString = null;
                    break;
            }

            InitializeComponent();
        }

        /// <summary>
        /// Handles the event that occurs when the back button is clicked.
        /// </summary>
        /// <param name="sender">The object that the click event was sent from.</param>
        /// <param name="e">The arguments related to the click event.</param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Handles the event that occurs when the nav text is clicked.
        /// </summary>
        /// <param name="sender">The object that the click event was sent from.</param>
        /// <param name="e">The arguments related to the click event.</param>
        private void NavText_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new RemediationInstructions(store, RemediationEntity));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a new RemediationResources value passes DistinctUntilChanged, so other store
            // changes don't repeat the lookup. The lookup uses the current RemediationEntity,
            // which after the encryption override is EncryptionUnsupported.
            storeSubscription = store
                   .DistinctUntilChanged(state => state.RemediationResources)
                   .Select(state => state.RemediationResources)
                   .Subscribe((state) =>
                   {
                       Instructions = state.FindByEntity(RemediationEntity);
                   });
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription made in Page_Loaded. Each load creates a new
            // subscription, so each unload must release it to stop updates reaching a page that is
            // no longer shown.
            storeSubscription.Dispose();
        }
    }
}
