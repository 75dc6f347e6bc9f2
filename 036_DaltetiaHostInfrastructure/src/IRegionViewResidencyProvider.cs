/*
 * Contract that asks whether a named region holds any views, or any view of type T.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface IRegionViewResidencyProvider {
        bool ContainsViewOfType<T>(string regionName);
        bool ContainsViews(string regionName);
    }
}
