namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// State of a select-all checkbox: none, all or some of its items are checked.
    /// </summary>
    internal enum CheckboxState
    {
        Normal,
        Checked,
        Indeterminate
    }
}
