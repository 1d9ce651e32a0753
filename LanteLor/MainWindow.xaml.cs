/*
 * Code-behind for the main window. It takes its services and action creator through the
 * constructor, and it picks up the running App only once the window has loaded. On load it asks
 * the app's connect service for its status and dispatches the result into the app's Redux store,
 * then shows a HealthCheck page in mainFrame. Selecting a flyout menu item clears the frame's
 * history and navigates to a page built from the store and services, or shuts the app down.
 * Restoring the window while HealthCheck is showing refreshes the status and dispatches a new
 * health check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanteLor.Components;
using LanteLor.Pages;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Web;
using Redux;

namespace LanteLor
{
    /// <inheritdoc />
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {

        /// <summary>
        /// This flag specifies whether the window will lock to the bottom right corner.
        /// </summary>
        public bool LockWindow;
        
        // Services
        private readonly IProcessService processService;
        private readonly IRegistryService registryService;
        private readonly ITimeService timeService;
        private readonly IFileService fileService;
        private readonly ISystemService systemService;

        // Application
        private App app;
        
        public MainWindow(IActionCreator actionCreator, IRegistryService registryService, IProcessService processService, ITimeService timeService, IFileService fileService, ISystemService systemService)
        {
            ActionCreator = actionCreator;
            this.registryService = registryService;
            this.processService = processService;
            this.timeService = timeService;
            this.fileService = fileService;
            this.systemService = systemService;

            InitializeComponent();
            // The subscription has to come after InitializeComponent, because that call is what
            // creates the flyout control.
            flyout.MenuItemClicked += Flyout_MenuItemClicked;
        }

        private void Window_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            if(Application.Current is App app) {
                // The app field is only assigned here, so the later handlers that use app.Store
                // depend on this having run first.
                this.app = app;

                // Invoke returns the async method's task without it being awaited here, so loading
                // carries on and the status action is dispatched later, when the request
                // completes.
                Dispatcher.Invoke(GetValnovanConnectStatus);

                mainFrame.Navigate(new HealthCheck(app.Store, ActionCreator, registryService));

            }

            
            // Pins the window to the bottom-right of the work area, which leaves out the taskbar;
            // for example, a right edge of 1920 and a Width of 400 gives Left = 1520.
            if (LockWindow)
            {
                var workingArea = SystemParameters.WorkArea;
                Left = workingArea.Right - Width;
                Top = workingArea.Bottom - Height;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A locked window must stay where it is, and DragMove is only valid while the left
            // button is pressed.
            if (LockWindow || e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            
            DragMove();

        }
        
        private async Task GetValnovanConnectStatus()
        {
            var store = app.Store;
            var status = await app.ValnovanConnectService.GetStatus();
            store.Dispatch(new ValnovanConnectStatusAction(status));
        }
        
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The refresh only happens when the window returns to Normal and the frame is
            // currently showing HealthCheck; the null check covers the case of no frame.
            if (WindowState != WindowState.Normal ||
                !(mainFrame?.Content is HealthCheck)) return;
            
            Dispatcher.Invoke(GetValnovanConnectStatus);
            app.Store.Dispatch(ActionCreator.PerformHealthCheck(true));
        }

        public IActionCreator ActionCreator { get; private set; }

        private void FlyoutButton_Click(object sender, RoutedEventArgs e) {
            flyout.Show(app.Store);
        }

        private void Flyout_MenuItemClicked(NavigationFlyout.MenuItems item) {
            switch (item) {
                case NavigationFlyout.MenuItems.Home:
                    FlyoutNavigate(new HealthCheck(app.Store, ActionCreator, registryService));
                    break;
                case NavigationFlyout.MenuItems.ValnovanConnect: //launch frame
                    // Blank scope entries are dropped first, so a list such as ["", "x"] counts as
                    // 1 and opens the registered-servers page, while an all-blank list opens the
                    // home page.
                    var registeredScopes = app.Store.GetState().ValnovanConnectStatus.Status.RegisteredScopes.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                    if (registeredScopes.Count > 0)
                    {
                        FlyoutNavigate(new ValnovanConnectRegisteredServers(app.Store, app.ValnovanConnectService, registeredScopes));
                    }
                    else
                    {
                        FlyoutNavigate(new ValnovanConnectHome(app.Store, app.ValnovanConnectService));
                    }
                    break;
                case NavigationFlyout.MenuItems.Preferences:
                    FlyoutNavigate(new Preferences(app.Store, registryService, processService, fileService, systemService));
                    break;
                case NavigationFlyout.MenuItems.Quit: //quit the app
                    Application.Current.Shutdown();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the back stack before navigating flyout pages
        /// </summary>
        private void FlyoutNavigate(System.Windows.Controls.Page p) {
            // Clearing the history first means flyout navigation never leaves pages to go back to;
            // the flyout is hidden once the new page is requested.
            FrameExtensions.ClearBackStack(mainFrame);
            mainFrame.Navigate(p);
            flyout.Hide();
        }


    }
}
