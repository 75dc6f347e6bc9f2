namespace Daltetia.ModuleConfig;

/// <summary>
/// Edit limits of a library, exposed by IDriveModulePresetLibraryAmendable.Constraints.
/// </summary>
public sealed class RepositoryConstraints
{
    public int MaxFolderLevel { get; set; }
}
