/*
 * Computes a rectangle inset by half a device pixel, using the element's DPI, so that edges land
 * on pixel boundaries.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Daltetia.Controls;

/// <summary>
/// Helper to produce pixel aligned shapes.
/// </summary>
/// <remarks>
/// See https://msdn.microsoft.com/fr-fr/library/system.windows.shapes.shape.aspx#pixelAlignment
/// </remarks>
public sealed class PixelAlignedShapesProvider
{
    public Rect GetRect(FrameworkElement element, Rect bounds)
    {
        var dpiInfo = VisualTreeHelper.GetDpi(element);
        var pixelSizeX = 1.0 / dpiInfo.DpiScaleX;
        var pixelSizeY = 1.0 / dpiInfo.DpiScaleY;

        // With a DpiScale of 1.25, one pixel is 0.8 units, so (0,0,100,50) becomes
        // (0.4,0.4,99.6,49.6). Width and height never go below zero.
        return new(
            bounds.Left + (pixelSizeX / 2),
            bounds.Top + (pixelSizeY / 2),
            System.Math.Max(0.0D, bounds.Width - (pixelSizeX / 2)),
            System.Math.Max(0.0D, bounds.Height - (pixelSizeY / 2)));
    }
}
