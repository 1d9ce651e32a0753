/*
 * Lists the registered connect servers and keeps that list in step with ValnovanConnectStatus in
 * the store. The constructor fills the list from the hostnames it is given and subscribes to
 * status changes. Loading the page binds the list, starts a status fetch whose result is
 * dispatched to the store, and applies the current state at once. Deleting a server clears the
 * service config, dispatches a status without that hostname and returns to the registration page.
 */
using LanteLor.State.Actions;
using LanteLorLibrary.Utilities.Services;
using Redux;
using LanteLor.State;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ValnovanConnectRegisteredServers.xaml
    /// </summary>
    public partial class ValnovanConnectRegisteredServers : Page
    {
        /// <summary>
        /// Two items are equal when their hostnames are equal, which lets HandleState compare the
        /// old and new lists with Except.
        /// </summary>
        public class RegisteredServerItem : IEquatable<RegisteredServerItem>
        {
            public string ServerHostname { get; set; }
            public string ServerHostnameNoScheme => ServerHostname.Remove(0, "https://".Length);
            public bool Equals(RegisteredServerItem item) => ServerHostname == item?.ServerHostname;
            public override bool Equals(object obj) => Equals(obj as RegisteredServerItem);
            /// <summary>
            /// Throws on a null hostname; items built by RegisteredScopesToItems never have one.
            /// </summary>
            public override int GetHashCode() => ServerHostname.GetHashCode();
        }

        private readonly IStore<AppState> store;
        private readonly ValnovanConnectService valnovanConnectService;
        private IDisposable valnovanConnectStatusSubscription;
        private ObservableCollection<RegisteredServerItem> registeredServers;

        /// <summary>
        /// Dispatching the fetched status lets the constructor's subscription hand it to
        /// HandleState when it differs from the previous value.
        /// </summary>
        private async Task GetValnovanConnectStatus()
        {
            var status = await valnovanConnectService.GetStatus();
            store.Dispatch(new ValnovanConnectStatusAction(status));
        }

        public ValnovanConnectRegisteredServers(IStore<AppState> store, ValnovanConnectService valnovanConnectService, List<string> registeredServers)
        {
            this.store = store;
            this.valnovanConnectService = valnovanConnectService;
            this.registeredServers = RegisteredScopesToItems(registeredServers);

            InitializeComponent();

            // The anonymous wrapper compares by its single member, so only a ValnovanConnectStatus
            // that differs by Equals reaches HandleState. registeredServers is assigned before
            // this line, so HandleState never finds it null.
            valnovanConnectStatusSubscription = store
                .DistinctUntilChanged(state => new { state.ValnovanConnectStatus })
                .Subscribe((state) =>
                {
                    HandleState(state);
                });
        }

        private void Page_Unloaded(object sender, RoutedEventArgs args)
        {
            valnovanConnectStatusSubscription.Dispose();
        }

        private void Page_Loaded(object sender, RoutedEventArgs args)
        {
            if (store != null)
            {
                registeredServersList.ItemsSource = registeredServers;
                // Dispatcher.Invoke returns the fetch's Task without awaiting it, so the current
                // state below is applied before the fetched status arrives.
                Dispatcher.Invoke(GetValnovanConnectStatus);
                HandleState(store.GetState());
            }
        }

        private async void DeleteButton_Click(object sender, RoutedEventArgs args)
        {
            RegisteredServerItem registeredServerItem = (sender as Button).DataContext as RegisteredServerItem;
            string deletedHostname = registeredServerItem.ServerHostname;
            AppState appState = store.GetState();
            var status = appState.ValnovanConnectStatus;
            int port = status.Port;
            // ClearConfig is given only the port. The store is then updated locally with the
            // remaining scopes and the old version, without fetching a new status.
            await valnovanConnectService.ClearConfig(port);

            var registeredScopes = status.Status.RegisteredScopes.Where(s => s != deletedHostname).ToList();
            var valnovanConnectStatus = new LanteLorLibrary.Web.ValnovanConnectStatus(new LanteLorLibrary.Web.ValnovanConnectStatusResponse()
            {
                RegisteredScopes = registeredScopes,
                Version = appState.ValnovanConnectStatus.Status.Version
            }, port);
            store.Dispatch(new ValnovanConnectStatusAction(valnovanConnectStatus));

            NavigationService.Navigate(new ValnovanConnectRegister(store, valnovanConnectService));
        }

        private void HandleState(AppState appState)
        {
            LanteLorLibrary.Web.ValnovanConnectStatus status = appState.ValnovanConnectStatus;
            if (status == null)
            {
                return;
            }

            var incomingItems = RegisteredScopesToItems(status.Status.RegisteredScopes);
            // Symmetric difference by hostname: a current list {a, b} and an incoming list {b, c}
            // give {c, a}, so the list is rebuilt as [b, c]. The same hostnames in another order,
            // or extra duplicates, count as no change.
            var differences = incomingItems.Except(registeredServers).Concat(registeredServers.Except(incomingItems));

            if (differences.Any())
            {
                // Need to do this to maintain ordering to handle API responses that are not ordered alphabetically
                registeredServers.Clear();
                // Refilling the same collection instead of replacing it keeps the ItemsSource
                // binding set in Page_Loaded.
                foreach (var item in incomingItems)
                {
                    registeredServers.Add(item);
                }
            }
        }

        private ObservableCollection<RegisteredServerItem> RegisteredScopesToItems(List<string> servers)
        {
            // Null and whitespace-only entries are dropped, while order and duplicates are kept.
            return new ObservableCollection<RegisteredServerItem>(servers.Where(s => !string.IsNullOrWhiteSpace(s)).Select(r => new RegisteredServerItem
            {
                ServerHostname = r,
            }).ToList());
        }
    }
}
