/*
 * Sets and reports a read-only state for a preset library.
 */
namespace Daltetia.ModuleConfig
{
    public interface IPresetLibraryReadOnly
    {
        void SetReadOnly(bool flag);
        bool IsReadOnly { get; }
    }
}
