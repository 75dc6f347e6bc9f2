/*
 * Contract returning a deep copy of the implementer, typed as object.
 */
namespace Daltetia.Host.Infrastructure;

public interface IDeepCopy
{
    object Copy();
}
