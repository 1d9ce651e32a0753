/*
 * Wraps one WPF window of type T and moves it between hidden, minimized and normal states; every
 * method does nothing when no window was supplied or found.
 */
using System.Linq;
using System.Windows;

namespace LanteLor.State
{
    public class WindowStateUpdater<T> where T : Window
    {
        protected T window;
        public WindowStateUpdater(T defaultWindow = null)
        {
            // The lookup runs once here, so a window of type T opened later is never picked up.
            window = defaultWindow ?? Application.Current.Windows.OfType<T>().FirstOrDefault();
        }

        public WindowState? GetCurrentState()
        {
            return window?.WindowState;
        }

        public void ToggleWindow()
        {
            // Only the Normal state minimizes; Maximized or Minimized windows go to ShowWindow,
            // which keeps Maximized as is.
            if (window?.WindowState == WindowState.Normal)
            {
                MinimizeWindow();
            }
            else
            {
                ShowWindow();
            }
        }

        public void ShowWindow()
        {
            if (window != null)
            {
                if (!window.IsVisible)
                {
                    window.Show();
                }
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            }
        }

        public void MinimizeWindow(bool minimizeToTaskbar = false)
        {
            // Repeated calls step down: the first minimizes, the next hides; minimizeToTaskbar
            // stops at minimized.
            if (window?.WindowState == WindowState.Minimized && !minimizeToTaskbar)
            {
                // When already minimized, hide the window entirely.
                window.Hide();
            }
            else if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        public void BringWindowToFront()
        {
            if (window != null)
            {
                ShowWindow();

                // Setting Topmost on then off raises the window above others without leaving it
                // pinned on top.
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            }
        }
    }
}
