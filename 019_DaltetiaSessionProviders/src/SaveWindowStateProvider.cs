/*
 * Writes the window's current state and bounds into the stored window settings and saves them. The
 * bounds are truncated to whole pixels.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ISaveWindowStateProvider))]
    sealed internal class SaveWindowStateProvider : ISaveWindowStateProvider
    {
        public void Save(Window window)
        {
            var location = new System.Drawing.Rectangle((int) window.Left,
                (int) window.Top,
                (int) window.Width,
                (int) window.Height);

            var sets = Properties.Settings.Default;
            // Changes the existing settings object, so a WindowState must already be stored.
            // Resolve writes one when it is missing.
            var state = sets.WindowState;

            state.State = window.WindowState;
            state.Location = location;

            sets.Save();
        }
    }
}
