/*
 * Offsets a rectangle by half a device pixel and shrinks it by the same half, clamped at zero. At
 * 150% scaling a device pixel is 1/1.5 ≈ 0.667 DIP, so the edges move by 0.333 DIP.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Daltetia.Controls
{
    public sealed class PixelAlignedShapesProvider
    {
        public Rect GetRect(FrameworkElement element, Rect bounds)
        {
            DpiScale dpiScale = VisualTreeHelper.GetDpi(element);
            double pixelWidth = 1.0 / dpiScale.DpiScaleX;
            double pixelHeight = 1.0 / dpiScale.DpiScaleY;
            return new Rect(
                bounds.Left + pixelWidth / 2.0,
                bounds.Top + pixelHeight / 2.0,
                Math.Max(0.0, bounds.Width - pixelWidth / 2.0),
                Math.Max(0.0, bounds.Height - pixelHeight / 2.0));
        }
    }
}
