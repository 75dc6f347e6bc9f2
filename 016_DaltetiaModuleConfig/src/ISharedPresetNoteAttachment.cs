namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents a shared note on a preset
    /// </summary>
    public interface ISharedPresetNoteAttachment
    {
        /// <summary>
        /// user displayed title for shared note
        /// </summary>
        string Title { get; }
        /// <summary>
        /// user content in the shared note
        /// </summary>
        string Content { get; }
    }
}
