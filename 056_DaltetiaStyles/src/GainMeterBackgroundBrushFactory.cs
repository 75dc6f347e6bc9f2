/*
 * Builds semi-transparent vertical gradient brushes for a meter background, orange at the top
 * through yellow to lime green, using stop offsets from mutable static fields that each factory
 * instance checks once.
 */
using System;
using System.Windows.Media;

namespace Daltetia.Styles
{
    public sealed class GainMeterBackgroundBrushFactory
    {
        public static double OrangeOffset = 0.065;
        public static double YellowOffset = 0.150;
        public static double LimeGreenOffset = 0.785;
        
        private readonly GradientStopCollection _defaultGradientStops;

        public GainMeterBackgroundBrushFactory()
        {
            // The static offsets can change before construction, and an exact double comparison
            // means any total other than 1.0 throws.
            if (OrangeOffset + YellowOffset + LimeGreenOffset != 1.0)
                throw new InvalidOperationException("Gradient stop offsets must sum to 1.0");
            _defaultGradientStops = new GradientStopCollection
            {
                new GradientStop(Colors.Orange, OrangeOffset),
                new GradientStop(Colors.Yellow, YellowOffset),
                new GradientStop(Colors.LimeGreen, LimeGreenOffset)
            };
        }

        public Brush Create(System.Windows.Size element)
        {
            // Absolute mapping with both points at x = Height runs the gradient straight down in
            // pixels, so for a height of 200 orange sits at y = 13; every brush shares one stop
            // collection.
            var back = new LinearGradientBrush
            {
                EndPoint = new System.Windows.Point(element.Height, element.Height),
                StartPoint = new System.Windows.Point(element.Height, 0),
                MappingMode = BrushMappingMode.Absolute,
                GradientStops = _defaultGradientStops,
                Opacity = 0.75
            };

            return back;

        }
    }
}
