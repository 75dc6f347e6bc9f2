/*
 * Loads the saved window state and chooses the screen it belongs to, for the providers that place
 * windows. When no state is stored, or reading it fails, a maximized default covering the primary
 * screen is written and saved. Callers must call Resolve before reading TargetScreen,
 * ActualLocation or AppWindowState.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Daltetia.Session.Providers
{
    internal abstract class RestoreWindowStateProviderBase
    {
        protected Screen TargetScreen { get; private set; }
        protected System.Drawing.Rectangle ActualLocation { get; private set; }
        protected WindowStateSession AppWindowState { get; private set; }

        protected void Resolve()
        {
            Func<WindowStateSession> initialState = () => new WindowStateSession
            {
                Location = Screen.PrimaryScreen.Bounds,
                State = WindowState.Maximized
            };

            // A failed read of the setting is handled like a missing one and replaced by the
            // default.
            try
            {
                if( Properties.Settings.Default.WindowState == null )
                {
                    Properties.Settings.Default.WindowState = initialState();
                    Properties.Settings.Default.Save();
                }
            }
            catch
            {
                Properties.Settings.Default.WindowState = initialState();
                Properties.Settings.Default.Save();
            }

            AppWindowState = Properties.Settings.Default.WindowState;

            // Rectangle.Contains(Rectangle) requires the whole saved area to lie inside one
            // screen. A rectangle spanning two monitors, or sitting on a removed one, therefore
            // falls back to the primary working area.
            var targetScreen = Screen.AllScreens.FirstOrDefault(d => d.Bounds.Contains(AppWindowState.Location));

            if (targetScreen == null)
            {
                ActualLocation = Screen.PrimaryScreen.WorkingArea;
                TargetScreen = Screen.PrimaryScreen;
            }
            else
            {
                TargetScreen = targetScreen;
                ActualLocation = AppWindowState.Location;
            }
        }
    }
}
