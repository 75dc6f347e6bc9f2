/*
 * Supplies frozen solid brushes used as defaults by the controls: a faint dark-gray background at
 * 20% opacity and red brushes for the LED and meter. Every read builds a new instance.
 */
using System.Windows.Media;

namespace Daltetia.Controls
{
    public static class DefaultBrushes
    {
        public static Brush BackgroundBrush 
        {
            get
            {
                SolidColorBrush brush = new SolidColorBrush(Colors.DarkGray)
                {
                    Opacity = 0.2,
                };
                // Freezing makes the brush unchangeable and usable from any thread, so it can
                // serve as a shared dependency-property default.
                brush.Freeze();
                return brush;
            }
        }

        public static Brush ProtectionLEDBrush
        {
            get
            {
                SolidColorBrush brush = new SolidColorBrush(Colors.Red);
                brush.Freeze();
                return brush;
            }
        }

        public static Brush ProtectionMeterBrush
        {
            get
            {
                SolidColorBrush brush = new SolidColorBrush(Colors.Red);
                brush.Freeze();
                return brush;
            }
        }
    }
}
