/*
 * Contract with parameterless Add, Remove and Get members, none returning a value.
 */
namespace Daltetia.Host.Infrastructure;

public interface IGroupingUtility
{
    void Add();
    void Remove();
    void Get();
}
