/*
 * Contract that removes views from the Prism region with the given name.
 */
using Prism.Regions;

namespace Daltetia.Host.Infrastructure;

public interface IRegionViewRemovalProvider {
    void RemoveAll(string regionName);
}
