/*
 * Contract checking whether a named region holds any views, or a view of a given type.
 */
namespace Daltetia.Host.Infrastructure;

public interface IRegionViewResidencyProvider
{
    bool ContainsViewOfType<T>(string regionName);
    bool ContainsViews(string regionName);
}
