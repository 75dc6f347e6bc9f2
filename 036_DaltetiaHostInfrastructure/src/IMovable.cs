/*
 * Contract for an item that moves by absolute point or by vector, optionally with a width and
 * height. It is told when it is resized or released, and Extent gives its bounding Rect.
 */
using System.Windows;

namespace Daltetia.Host.Infrastructure
{
    public interface IMovable {
        void Move(Point point);
        void Move(Vector vector);
        void Move(Vector vector, double width, double height);
        void Resized(Size newSize);
        void Released();
        void Released(double width, double height);

        Rect Extent {get;}
    }
}
