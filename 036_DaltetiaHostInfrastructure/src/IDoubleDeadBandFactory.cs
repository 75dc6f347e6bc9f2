/*
 * Generic factory contract that builds a T from a double and an enabled flag.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface IDoubleDeadBandFactory<T> {
        T Create(double hideValueType, bool enabled);
    }
}
