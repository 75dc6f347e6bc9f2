/*
 * Applies the saved window placement to a WPF window when it opens. It first calls Resolve from
 * the base class to load or create the stored state and to pick a screen, then maps the saved
 * WindowState onto the window. A saved Minimized state reopens as maximized, so the window never
 * starts hidden. Any exception during this falls back to a maximized window on the primary screen.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IRestoreWindowStateProvider))]
    internal sealed class RestoreWindowStateProvider : RestoreWindowStateProviderBase, IRestoreWindowStateProvider
    {
        #region IRestoreWindowStateProvider Members

        public void Execute(Window window)
        {
            // Resolve must run first; it fills AppWindowState and ActualLocation, which the switch
            // reads.
            Resolve();

            try
            {
                switch (AppWindowState.State)
                {
                    case WindowState.Normal:

                        // Manual startup location is needed or WPF ignores the Left and Top set
                        // below.
                        window.WindowStartupLocation = WindowStartupLocation.Manual;
                        window.WindowState = WindowState.Normal;
                        window.Left = ActualLocation.Left;
                        window.Top = ActualLocation.Top;
                        window.Width = ActualLocation.Width;
                        window.Height = ActualLocation.Height;
                        break;

                    // Only the top-left corner is restored here and the window is maximized, so it
                    // reopens on the saved monitor rather than minimized.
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

                    // Any other WindowState value also opens maximized, with no position set.
                    default:
                        window.WindowState = WindowState.Maximized;
                        break;
                }
            }
            catch (Exception)
            {
                // Fallback places the window at the primary screen's working area and centres it
                // before maximizing.
                window.Left = Screen.PrimaryScreen.WorkingArea.Left;
                window.Top = Screen.PrimaryScreen.WorkingArea.Top;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.WindowState = WindowState.Maximized;
            }
        }

        #endregion
    }
}
