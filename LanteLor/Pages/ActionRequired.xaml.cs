using LanteLor.Components;
using LanteLor.Models;
using LanteLor.State;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;
using Redux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ActionRequired.xaml
    /// </summary>
    public partial class ActionRequired : Page
    {
        /// <summary>
        /// The redux store for the overall screen.
        /// </summary>
        private IStore<AppState> store;

        /// <summary>
        /// Action Creator to be used
        /// </summary>
        private IActionCreator actionCreator;

        /// <summary>
        /// The list of states that are acting as failures.
        /// </summary>
        public IList<RemediationEntity> Failures { get; internal set; }

        /// <summary>
        /// The text to show instead of the usual helpdesk text
        /// </summary>
        public string HelpdeskText { get; internal set; }

        public ObservableCollection<HealthCheckItemModel> HealthItems { get; private set; }

        /// <summary>
        /// Everything shown is taken from a snapshot of the state at construction. Later store
        /// changes do not update this page.
        /// </summary>
        public ActionRequired(IStore<AppState> store, IActionCreator actionCreator)
        {
            this.store = store;
            this.actionCreator = actionCreator;

            AppState state = store.GetState();
            Failures = state.RemediationState.Failures;
            HelpdeskText = state.RemediationState.HelpdeskText;

            // Every failure is shown as Critical, whatever the current health data says.
            HealthItems = new ObservableCollection<HealthCheckItemModel>(Failures.Select((entity) => new HealthCheckItemModel(entity, state.HealthStatusResources, HealthStatus.Critical)));

            // Requests a check only when no health data exists yet. The dispatch happens before
            // InitializeComponent.
            if (state?.HealthState?.HealthCheckData == null)
            {
                store.Dispatch(actionCreator.PerformHealthCheck());
            }
            
            InitializeComponent();
        }

        /// <summary>
        /// Handles the click for whenever a user clicks a health check item.
        /// </summary>
        /// <param name="sender">The object that the event was fired on.</param>
        /// <param name="args">The arguments related to the click event.</param>
        private void HealthCheckItem_Click(object sender, RoutedEventArgs args)
        {
            // Each item's DataContext is its HealthCheckItemModel.
            HealthCheckItemModel model = (sender as HealthCheckItem).DataContext as HealthCheckItemModel;
            // Ok items do nothing. External remediation callbacks are not used on this page; every
            // failure navigates to instructions.
            if (model.HealthStatus != HealthStatus.Ok)
            {
                RemediationEntity entity = model.RemediationEntity;
                NavigationService.Navigate(new RemediationInstructions(store, entity));
            }
        }
    }
}
