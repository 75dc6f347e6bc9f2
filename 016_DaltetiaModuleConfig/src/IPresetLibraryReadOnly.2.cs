/*
 * Sets and reports a single read-only flag.
 */
namespace Daltetia.ModuleConfig
{
    public interface IPresetLibraryReadOnly
    {
        void SetReadOnly(bool flag);
        bool IsReadOnly { get; }
    }
}
