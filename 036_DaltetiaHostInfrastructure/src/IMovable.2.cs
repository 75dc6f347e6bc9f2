/*
 * Contract for an item moved by point or by vector, optionally with a size, which is told when it
 * is resized or released and exposes its extent rectangle.
 */
namespace Daltetia.Host.Infrastructure;

using System.Windows;

public interface IMovable
{
    void Move(Point point);
    void Move(Vector vector);
    void Move(Vector vector, double width, double height);
    void Resized(Size newSize);
    void Released();
    void Released(double width, double height);
    Rect Extent { get; }
}
