namespace Daltetia.ModulePreset.Explorer.Module.DevicePresets
{
    /// <summary>
    /// Determines if the user can drag a preset.
    /// </summary>
    public sealed class CanDragPreset
    {
        /// <summary>
        /// Gets or sets a value indicating whether [multiple presets selected].
        /// </summary>
        /// <value>
        /// <c>true</c> if [multiple presets selected]; otherwise, <c>false</c>.
        /// </value>
        public bool MultiplePresetsSelected { get; set; }
    }
}
