/*
 * Contract that exposes a minimum and a maximum and a Parse that maps one double to another.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface IDoubleFilterPolicy {
        double MinValue { get; }
        double MaxValue { get; }

        double Parse(double value);
    }
}
