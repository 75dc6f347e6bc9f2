/*
 * Loads the saved window state from application settings and picks the screen to restore it on.
 * Resolve replaces a missing or unreadable setting with a maximized default covering the primary
 * screen and saves it, so later reads succeed. It then keeps the saved rectangle only if one
 * screen fully contains it; otherwise it falls back to the primary screen's working area.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Daltetia.Session.Providers
{
    internal abstract class RestoreWindowStateProviderBase
    {
        protected Screen TargetScreen { get; private set; }

        protected Rectangle ActualLocation { get; private set; }

        protected WindowStateSession AppWindowState { get; private set; }

        protected void Resolve()
        {
            // Default used for the first run or for a setting that cannot be read: primary screen
            // bounds, maximized.
            WindowStateSession CreateDefaultState() => new WindowStateSession
            {
                Location = Screen.PrimaryScreen.Bounds,
                State = WindowState.Maximized
            };

            // A null setting or an exception while reading it both end with the default being
            // stored and saved.
            try
            {
                var settings = Properties.Settings.Default;

                if (settings.WindowState == null)
                {
                    settings.WindowState = CreateDefaultState();
                    settings.Save();
                }
            }
            catch
            {
                Properties.Settings.Default.WindowState = CreateDefaultState();
                Properties.Settings.Default.Save();
            }
            // At this point this should not fail.
            AppWindowState = Properties.Settings.Default.WindowState;

            // Rectangle.Contains(Rectangle) needs the whole rectangle inside, so a window
            // straddling two monitors or saved on a removed monitor matches no screen.
            var screen = Screen.AllScreens.FirstOrDefault(d => d.Bounds.Contains(AppWindowState.Location));

            if (screen == null)
            {
                // With no matching screen, the primary working area replaces the saved rectangle,
                // so a window never reopens off-screen.
                ActualLocation = Screen.PrimaryScreen.WorkingArea;
                TargetScreen = Screen.PrimaryScreen;
            }
            else
            {
                TargetScreen = screen;
                ActualLocation = AppWindowState.Location;
            }
        }
    }
}
