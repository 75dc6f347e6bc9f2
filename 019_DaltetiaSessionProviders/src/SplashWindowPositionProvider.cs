/*
 * Centers the splash window using the size of the screen that Resolve picks.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;

namespace Daltetia.Session.Providers
{
    [Export(typeof(ISplashWindowPositionProvider))]
    sealed internal class SplashWindowPositionProvider:RestoreWindowStateProviderBase, ISplashWindowPositionProvider
    {
        public void Execute(Window window)
        {
            Resolve();

            var screenInfo = TargetScreen.Bounds;

            var xDir = System.Math.Sign(screenInfo.X);
            var yDir = System.Math.Sign(screenInfo.Y);

            var dirX = xDir==0 ? 1 : xDir;
            var dirY = yDir==0 ? 1 : yDir;

            // The sign turns the screen size negative for screens at negative origins. For a
            // screen at X 0 and 1920 wide, a 600-wide window gets Left (1920 - 600) / 2 = 660.
            var centerX = (dirX * screenInfo.Width - window.Width) / 2.0;

            var centerY = (dirY * screenInfo.Height - window.Height) / 2.0;

            window.WindowStartupLocation = WindowStartupLocation.Manual;

            window.Left = centerX;

            window.Top = centerY;
        }
    }
}
