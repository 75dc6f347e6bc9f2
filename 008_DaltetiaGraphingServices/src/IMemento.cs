/*
 * Contract for a saved state that puts itself back through Restore.
 */
namespace Daltetia.Graphing.Services
{
    public interface IMemento
    {
        void Restore();
    }
}
