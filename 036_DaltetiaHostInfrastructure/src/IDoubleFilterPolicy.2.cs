/*
 * Contract exposing minimum and maximum bounds and mapping an input double to an output.
 */
namespace Daltetia.Host.Infrastructure;

public interface IDoubleFilterPolicy
{
    double MinValue { get; }
    double MaxValue { get; }
    double Parse(double value);
}
