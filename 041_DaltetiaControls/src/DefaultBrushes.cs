/*
 * Supplies frozen solid brushes for backgrounds and protection indicators. Every read of a getter
 * builds a new brush instance, so two reads never return the same object.
 */
using System.Windows.Media;


namespace Daltetia.Controls;


public static class DefaultBrushes
{
    public static Brush BackgroundBrush
    {
        get
        {
            var brush = new SolidColorBrush(Colors.DarkGray)
            {
                Opacity = 0.2
            };

            // A frozen brush can be shared across threads and used as a dependency property
            // default.
            brush.Freeze();

            return brush;
        }
    }


    public static Brush ProtectionLEDBrush
    {
        get
        {
            var brush = new SolidColorBrush(Colors.Red);
            brush.Freeze();

            return brush;
        }
    }



    public static Brush ProtectionMeterBrush
    {
        get
        {
            var brush = new SolidColorBrush(Colors.Red);
            brush.Freeze();

            return brush;
        }
    }
}
