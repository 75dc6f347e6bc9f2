/*
 * Contract for an item that exposes only an integer Index.
 */
namespace Daltetia.Data
{
    public interface IArrayMarkerItem
    {
        int Index { get; }
    }
}
