using Common.Logging;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLorLibrary.Remediation;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using Redux;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for RemediationInstructions.xaml
    /// </summary>
    public partial class RemediationInstructions : Page
    {
        private IStore<AppState> store;

        /// <summary>
        /// Instructions and CustomMessage are read once here. Nothing subscribes to the store, so
        /// later state changes do not reach this page.
        /// </summary>
        public RemediationInstructions(IStore<AppState> store, RemediationEntity entity)
        {
            this.store = store;
            this.RemediationEntity = entity;

            var appState = store.GetState();
            this.Instructions = appState.RemediationResources.FindByEntity(this.RemediationEntity);
            
            // Comparing with true gives null whenever RemediationState or its messages are null or
            // have no entry for this entity, so the indexer is only reached for a present key.
            this.CustomMessage = (appState.RemediationState?.RemediationMessages?.ContainsKey(this.RemediationEntity) == true)
                ? appState.RemediationState?.RemediationMessages[this.RemediationEntity]
                : null;

            InitializeComponent();
        }

        /// <summary>
        /// Returns the remediation entity displayed on this page
        /// Used to get the associated instructions for this remediation
        /// </summary>
        public RemediationEntity RemediationEntity { get; private set; }
        /// <summary>
        /// Gets the remediation instructions for this remediation entity
        /// </summary>
        public Models.RemediationInstructions Instructions { get; private set; }
        /// <summary>
        /// Returns a custom status message to be displayed for this remediation if it exists.
        /// </summary>
        public string CustomMessage { get; private set; }

        /// <summary>
        /// When back button is clicked, navigate back
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Link text to remediate the RemediationEntity
        /// </summary>
        private void LinkText_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new ProcessService, with null for both arguments, just for this
            // remediation.
            var processService = new ProcessService(null, null);
            var remediator = new Remediator(processService);
            remediator.RemediateEntity(this.RemediationEntity);
        }

        /// <summary>
        /// Help text for user if they cannot remediate 
        /// </summary>
        private void HelpText_Click(object sender, RoutedEventArgs e)
        {
            // The overview links back to this page, so each round trip adds two more pages to the
            // back history.
            NavigationService.Navigate(new RemediationOverview(store, RemediationEntity));
        }
    }
}
