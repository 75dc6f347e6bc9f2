/*
 * Contract with parameterless void Add, Remove and Get members.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface IGroupingUtility {
        void Add();
        void Remove();
        void Get();
    }
}
