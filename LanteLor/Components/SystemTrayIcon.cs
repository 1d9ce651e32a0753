/*
 * Owns the notification-area icon. The constructor makes it visible, attaches a two-item context
 * menu (Show and Quit) and loads an icon picked by the registry light-theme check. Left clicks
 * toggle the main window through the shared window-state updater, the Show item only shows it, and
 * Quit shuts the WPF application down. The icon stays in the notification area until
 * DestroyNotificationIcon is called.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Common.Logging;
using LanteLor.State;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLor.Resources;

namespace LanteLor.Components
{
    public class SystemTrayIcon
    {
        private static readonly ILog logger = Common.Logging.LogManager.GetLogger<App>();
        private readonly NotifyIcon notifyIcon;
        private readonly ContextMenu systemTrayMenu;
        private readonly IRegistryService registryService;
        private MainWindowStateUpdater windowStateUpdater;

        public SystemTrayIcon(string applicationName, MainWindowStateUpdater windowStateUpdater, IRegistryService registryService)
        {
            this.windowStateUpdater = windowStateUpdater;
            this.registryService = registryService;
            notifyIcon = new NotifyIcon
            {
                Text = applicationName,
                Visible = true
            };

            systemTrayMenu = new ContextMenu();
            var showMoreMenuItem = new MenuItem()
            {
                Text = $"{LocalizationResources.SystemTrayMenu_Show} {applicationName}",
            };
            showMoreMenuItem.Click += SystemTrayMenuShowOption;
            var closeMenuItem = new MenuItem()
            {
                Text = LocalizationResources.SystemTrayMenu_Quit ?? ""
            };
            closeMenuItem.Click += SystemTrayMenuQuitOption;
            systemTrayMenu.MenuItems.AddRange(new MenuItem[] { showMoreMenuItem, closeMenuItem });
            // Only left clicks toggle the window; the context menu is attached separately below,
            // so right clicks are left to it.
            notifyIcon.MouseClick += new MouseEventHandler((sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    NotifyIconLeftClick(sender, args);
                }
            });

            // The dark-variant icon is the default; the light one is used only when the
            // light-theme check returns true.
            var iconFileName = "tray-valnovan-logo-dark.ico";
            if (RegistryUtilities.IsLightThemeEnabled(registryService))
            {
                iconFileName = "tray-valnovan-logo-light.ico";
            }

            notifyIcon.ContextMenu = systemTrayMenu;
            LoadSystemTrayIconByName(iconFileName);
        }

        private void LoadSystemTrayIconByName(String iconName)
        {
            // The pack URI loads the icon from resources compiled into the application rather than
            // from disk; the stream is disposed once the Icon has been built from it.
            var iconUri = new Uri($"pack://application:,,,/Assets/{iconName}");
            using (var iconStream = System.Windows.Application.GetResourceStream(iconUri).Stream)
            {
                notifyIcon.Icon = new Icon(iconStream);
            }
        }

        private void NotifyIconLeftClick(object sender, EventArgs args)
        {
            windowStateUpdater.ToggleWindow();
        }

        private void SystemTrayMenuShowOption(object sender, EventArgs args)
        {
            windowStateUpdater.ShowWindow();
        }

        private void SystemTrayMenuQuitOption(object sender, EventArgs args)
        {
            // Shuts down without calling DestroyNotificationIcon, so whoever owns this object has
            // to do that.
            System.Windows.Application.Current.Shutdown();
        }

        public void DestroyNotificationIcon()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }
        }

    }
}
