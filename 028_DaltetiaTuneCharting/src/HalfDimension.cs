/*
 * Stores half of an element's ActualWidth and ActualHeight as read at construction; later resizing
 * does not update them.
 */
using System.Windows;

namespace Daltetia.Tune.Charting
{
    internal sealed class HalfDimension
    {
        public HalfDimension(FrameworkElement elememt)
        {
            HalfWidth = elememt.ActualWidth / 2;
            HalfHeight = elememt.ActualHeight / 2;
        }

        public double HalfWidth { get; }

        public double HalfHeight { get; }
    }
}
