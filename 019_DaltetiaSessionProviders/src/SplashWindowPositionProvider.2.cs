/*
 * Centres the splash window on the screen that Resolve picks. Each axis uses the screen's size
 * times the sign of its origin, with a zero origin treated as positive. For example, a 1920×1080
 * screen at (0,0) and a 400×300 window give Left 760 and Top 390; a screen at X −1920 gives Left
 * (−1920 − 400) / 2 = −1160.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ISplashWindowPositionProvider))]
    internal sealed class SplashWindowPositionProvider : RestoreWindowStateProviderBase, ISplashWindowPositionProvider
    {
        #region ISplashWindowPositionProvider Members

        public void Execute(Window window)
        {
            Resolve();
            var targetBounds = TargetScreen.Bounds;

            var signX = Math.Sign(targetBounds.X);
            var signY = Math.Sign(targetBounds.Y);
            var offSetX = signX == 0 ? 1 : signX;
            var offSetY = signY == 0 ? 1 : signY;

            var left = (offSetX * targetBounds.Width - window.Width) / 2.0;
            var top = (offSetY * targetBounds.Height - window.Height) / 2.0;

            // Manual startup location makes WPF use the Left and Top set here.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
        }

        #endregion
    }
}
