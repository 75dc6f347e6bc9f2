/*
 * The window placement kept in application settings: its WindowState and its screen rectangle in
 * whole pixels.
 */
using System.Drawing;
using System.Windows;

namespace Daltetia.Session.Providers
{
    [System.Serializable()]
    public sealed class WindowStateSession
    {
        public WindowState State { get; set; }

        public Rectangle Location { get; set; }
    }
}
