/*
 * Contract for items moved by an absolute Point or a relative Vector, resized, and exposing their
 * Rect extent.
 */
using System.Windows;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public interface IMovable
    {
        void Move(Point point);
        void Move(Vector vector);
        void Resized(Size newSize);
        void Released();
        Rect Extent { get; }
    }
}
