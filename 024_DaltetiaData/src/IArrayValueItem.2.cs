/*
 * Contract for an item exposing a double Value at an integer Index.
 */
namespace Daltetia.Data
{
    public interface IArrayValueItem
    {
        double Value { get; }

        int Index { get; }
    }
}
