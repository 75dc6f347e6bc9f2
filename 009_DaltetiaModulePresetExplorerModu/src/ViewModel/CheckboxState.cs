namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// State of the select-all checkbox over a device's preset slots: all slots, some of them, or
    /// none selected.
    /// </summary>
    public enum CheckboxState
    {
        Deselect,
        Indeterminate,
        Select
    }
}
