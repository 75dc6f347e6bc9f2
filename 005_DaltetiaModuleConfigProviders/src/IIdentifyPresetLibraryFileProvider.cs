/*
 * Reports which kind of preset library the file at a given path holds.
 */
namespace Daltetia.ModuleConfig.Providers
{
    public interface IIdentifyPresetLibraryFileProvider
    {
        PresetLibraryFileIdentity Identify( string path );
    }
}
