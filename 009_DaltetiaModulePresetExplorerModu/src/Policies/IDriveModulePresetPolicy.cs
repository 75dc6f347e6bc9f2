namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using Daltetia.Host.Infrastructure;
    using Daltetia.ModuleConfig;

    /// <summary>
    /// Preset policy.
    /// </summary>
    public interface IDriveModulePresetPolicy
    {
        /// <summary>
        /// The apply.
        /// </summary>
        /// <param name="preset">
        /// The config.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        void Apply(IDriveModuleLibraryPreset preset, DriveModule target);

        /// <summary>
        /// Validates the specified target.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="target">The target.</param>
        /// <returns>Validation message.</returns>
        string Validate(IDriveModuleLibraryPreset preset, DriveModule target);
    }
}
