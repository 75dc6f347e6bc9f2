/*
 * Restores the main window to the position, size and state last saved in user settings. Resolve
 * supplies the saved rectangle, or the primary screen's working area when no screen fully contains
 * that rectangle.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IRestoreWindowStateProvider))]
    sealed internal class RestoreWindowStateProvider : RestoreWindowStateProviderBase, IRestoreWindowStateProvider
    {
        public void Execute(Window window)
        {
            // Must run first, because it fills the AppWindowState and ActualLocation values used
            // below.
            Resolve();

            try
            {
                switch (AppWindowState.State)
                {
                    case WindowState.Normal:
                        // A Manual startup location stops WPF from replacing the restored Left and
                        // Top.
                        window.WindowStartupLocation = WindowStartupLocation.Manual;
                        window.WindowState = WindowState.Normal;
                        window.Left = ActualLocation.Left;
                        window.Top = ActualLocation.Top;
                        window.Width = ActualLocation.Width;
                        window.Height = ActualLocation.Height;
                        break;
                    // A window saved as minimized reopens maximized. It is moved to its saved
                    // origin first, so it lands on the saved screen before it maximizes.
                    case WindowState.Minimized:
                        window.Left = ActualLocation.Left;
                        window.Top = ActualLocation.Top;
                        window.WindowState = WindowState.Maximized;
                        break;
                    case WindowState.Maximized:
                        window.Left = ActualLocation.Left;
                        window.Top = ActualLocation.Top;
                        window.WindowState = WindowState.Maximized;
                        break;
                    default:
                        // Any other stored state opens maximized wherever the window already is.
                        window.WindowState = WindowState.Maximized;
                        break;
                }
            }
            catch (Exception)
            {
                // If anything above throws, the window falls back to being maximized and centered
                // on the primary screen.
                window.Left = Screen.PrimaryScreen.WorkingArea.Left;
                window.Top = Screen.PrimaryScreen.WorkingArea.Top;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.WindowState = WindowState.Maximized;
            }
        }
    }
}
