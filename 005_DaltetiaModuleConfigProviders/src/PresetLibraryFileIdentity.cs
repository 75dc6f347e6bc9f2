namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// What <see cref="IIdentifyPresetLibraryFileProvider.Identify"/> finds in a database file.
    /// </summary>
    public enum PresetLibraryFileIdentity
    {
        Unknown,
        UserLibrary,
        MasterLibrary
    }
}
