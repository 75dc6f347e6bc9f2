/*
 * Exposes a read-only pairing of an integer index with a name.
 */
namespace Daltetia.Branding
{
    public interface IComponentNameInfo
    {
        int Index { get; }

        string Name { get; }
    }
}
