namespace Daltetia.ModuleConfig;

public interface IDriveModulePresetLibraryAmendable
{
    RepositoryConstraints Constraints { get; }
    /// <summary>
    /// Overloaded: this one takes a whole RootFolder tree, the other a single preset.
    /// </summary>
    void Update(RootFolder folder);
    int CopyPreset(int id);
    /// <summary>
    /// Copies by id, or copies a given preset into a slot.
    /// </summary>
    int CopyPreset(IDriveModuleLibraryPreset preset, int slotNumber);
    /// <summary>
    /// Update an existing preset.
    /// </summary>
    /// <param name="config">The configuration of the preset.</param>
    void Update(IDriveModuleLibraryPreset config);
    /// <summary>
    /// Insert a new preset.
    /// </summary>
    /// <param name="config">The configuration of the new preset.</param>
    IDriveModuleLibraryPreset Insert(NewDriveModuleLibraryPreset config);
}
