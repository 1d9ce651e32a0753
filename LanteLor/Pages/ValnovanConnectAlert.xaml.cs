/*
 * Shows a result alert, taking the title, description and icon from the route and message passed
 * to the constructor, and goes to the health check page when OK is clicked. The store, action
 * creator and registry service are kept only to build that health check page.
 */
using LanteLor;
using LanteLor.Resources;
using LanteLor.State;
using LanteLorLibrary.Utilities.Services;
using Redux;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ValnovanConnectAlert.xaml
    /// </summary>
    public partial class ValnovanConnectAlert : Page
    {
        /// <summary>
        /// The Redux store holding the state of the application.
        /// </summary>
        private IStore<AppState> Store;

        /// <summary>
        /// Action creator for state actions.
        /// </summary>
        private IActionCreator ActionCreator;

        /// <summary>
        /// Service for reading the registry.
        /// </summary>
        private IRegistryService RegistryService;

        private readonly string route;
        private readonly string message;

        public ValnovanConnectAlert(
            IStore<AppState> store,
            IActionCreator actionCreator,
            IRegistryService registryService,
            string route,
            string message
        )
        {
            this.Store = store;
            this.ActionCreator = actionCreator;
            this.RegistryService = registryService;
            this.route = route;
            this.message = message;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first character of route is capitalized, so route "error" with message
            // "Failed" looks up "ValnovanConnect_Alert_Error_Failed_Title" and the matching
            // "_Description". An empty route throws here, and a resource name that isn't found
            // leaves the text null.
            var capitalizedRoute = char.ToUpper(route[0]) + route.Substring(1);
            var resourcePrefix = $"ValnovanConnect_Alert_{capitalizedRoute}_{message}";
            alertTitle.Text = LocalizationResources.ResourceManager.GetString($"{resourcePrefix}_Title");
            alertDescription.Text = LocalizationResources.ResourceManager.GetString($"{resourcePrefix}_Description");
            alertImage.Source = Resources[GetAlertImage()] as System.Windows.Media.ImageSource;

        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new HealthCheck(Store, ActionCreator, RegistryService));
        }

        private string GetAlertImage()
        {
            string alertImage = null;
            // The comparison is exact and case-sensitive: only "error" gives the critical icon,
            // and every other route, "Error" included, gives the check icon. The result must name
            // a drawing image in the page resources, or Source is set to null.
            if (route == "error")
            {
                alertImage = "critical";
            }
            else
            {
                alertImage = "check";
            }
            return $"valnovan_icon_{alertImage}DrawingImage";
        }
    }
}
