using Redux;
using LanteLor.State;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ValnovanConnectRegister.xaml
    /// </summary>
    public partial class ValnovanConnectRegister : Page
    {
        private readonly IStore<AppState> store;
        private readonly ValnovanConnectService valnovanConnectService;

        public ValnovanConnectRegister(IStore<AppState> store, ValnovanConnectService valnovanConnectService)
        {
            this.store = store;
            this.valnovanConnectService = valnovanConnectService;

            InitializeComponent();
        }

        private async void AddHostnameButton_Click(object sender, RoutedEventArgs args)
        {
            AppState appState = store.GetState();
            var status = appState.ValnovanConnectStatus;
            int port = status.Port;

            // Can return null. The button is enabled only for non-null results, and the Enter key
            // path checks the same flag.
            string targetDngUrl = ValidateTargetServer(registerHostname.Text);

            bool success = await valnovanConnectService.SendConfig(targetDngUrl, port);
            if (success)
            {
                // Any existing copy of the target and any blank entries are dropped, then the
                // target is appended last, so it appears exactly once.
                List<string> servers = status.Status.RegisteredScopes.Where(s => s != targetDngUrl && !string.IsNullOrWhiteSpace(s)).ToList();
                servers.Add(targetDngUrl);

                NavigationService.Navigate(new ValnovanConnectRegisteredServers(store, valnovanConnectService, servers));
            }
        }

        private void RegisterHostname_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return && addHostname.IsEnabled)
            {
                AddHostnameButton_Click(this, new RoutedEventArgs());
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs args)
        {
            NavigationService.Navigate(new ValnovanConnectHome(store, valnovanConnectService));
        }

        private void RegisterHostname_TextChanged(object sender, TextChangedEventArgs args)
        {
            addHostname.IsEnabled = ValidateTargetServer(registerHostname.Text) != null;
        }

        private string ValidateTargetServer(string server) {
            string targetDngUrl = server.Trim();
            // Since we accept input that uses the scheme (https://) or
            // without that we want to check even if the user is not done typing.
            if (!targetDngUrl.Contains("."))
            {
                return null;
            }

            // Do not accept http:// entry
            if (targetDngUrl.StartsWith("http://"))
            {
                return null;
            }

            // Make sure address starts with https://
            if (!targetDngUrl.StartsWith("https://")) {
                targetDngUrl = "https://" + targetDngUrl;
            }

            // Create the URL to parse the parts out
            Uri targetDngUri;
            try
            {
                targetDngUri = new Uri(targetDngUrl);
            }
            catch
            {
                return null;
            }

            // Check if there is a suffix, that suffix should be "/" and
            // that there is no fragment.
            if (targetDngUri.PathAndQuery != "/" || targetDngUri.Fragment != "")
            {
                return null;
            }

            // Rebuild the address from the host part, always using https
            return "https://" + targetDngUri.Host;
        }
    }
}
