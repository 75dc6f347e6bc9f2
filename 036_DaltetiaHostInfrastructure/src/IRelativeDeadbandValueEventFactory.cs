/*
 * Generic factory that builds a T from a double value and an enabled flag.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface IRelativeDeadbandValueEventFactory<T> {
        T Create(double value, bool enabled);
    }
}
