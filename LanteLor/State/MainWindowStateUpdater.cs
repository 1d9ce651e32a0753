/*
 * Gives state-driven code a few operations on the main window: hiding its flyout, and navigating
 * its main frame to the ActionRequired or ValnovanConnectAlert page.
 */
using LanteLor.Pages;

namespace LanteLor.State
{
    public class MainWindowStateUpdater : WindowStateUpdater<MainWindow>
    {
        public MainWindowStateUpdater(MainWindow incomingWindow = null) : base(incomingWindow) { }

        public void HideFlyout()
        {
            window.flyout.Hide();
        }

        public void SetNavigation(ActionRequired newPage)
        {
            window.mainFrame.Navigate(newPage);
        }

        public void SetNavigation(ValnovanConnectAlert newPage)
        {
            window.mainFrame.Navigate(newPage);
        }
    }
}
