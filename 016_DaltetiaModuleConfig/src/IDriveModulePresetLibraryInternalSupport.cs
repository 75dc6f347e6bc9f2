namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Provides preset library support of features which are not available via the public interface.
    /// </summary>
    public interface IDriveModulePresetLibraryInternalSupport
    {
        /// <summary>
        /// Returns a RootFolder for the given id.
        /// </summary>
        RootFolder RevertFolderTreeTo(int id);
    }
}
