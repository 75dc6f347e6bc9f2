/*
 * Stores the window's current state and rectangle in application settings so the restore providers
 * can reapply them at the next start.
 */
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ISaveWindowStateProvider))]
    internal sealed class SaveWindowStateProvider : ISaveWindowStateProvider
    {
        #region ISaveWindowStateProvider Members

        public void Save(Window window)
        {
            // Casting to int truncates, so a Left of 100.7 is stored as 100.
            var rect = new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);

            var settings = Properties.Settings.Default;
            // The stored WindowStateSession must already exist; Resolve in the restore base class
            // creates it when missing.
            var sessionInfo = settings.WindowState;
            sessionInfo.State = window.WindowState;
            sessionInfo.Location = rect;

            settings.Save();
        }

        #endregion
    }
}
