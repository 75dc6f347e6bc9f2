/*
 * Contract removing all views from the region with the given name.
 */
namespace Daltetia.Host.Infrastructure;

public interface IRegionViewRemovalProvider
{
    void RemoveAll(string regionName);
}
