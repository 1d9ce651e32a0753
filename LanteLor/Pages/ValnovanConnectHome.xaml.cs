/*
 * Entry page of the connect flow. It holds the store and the connect service only to pass them on,
 * and its get started button navigates to the registration page with both of them.
 */
using LanteLor.State;
using LanteLorLibrary.Utilities.Services;
using Redux;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ValnovanConnectHome.xaml
    /// </summary>
    public partial class ValnovanConnectHome : Page
    {
        private readonly IStore<AppState> store;
        private readonly ValnovanConnectService valnovanConnectService;

        public ValnovanConnectHome(IStore<AppState> store, ValnovanConnectService valnovanConnectService)
        {
            this.store = store;
            this.valnovanConnectService = valnovanConnectService;

            InitializeComponent();
        }

        private void GetStartedButton_Click(object sender, RoutedEventArgs args)
        {
            NavigationService.Navigate(new ValnovanConnectRegister(store, valnovanConnectService));
        }
    }
}
