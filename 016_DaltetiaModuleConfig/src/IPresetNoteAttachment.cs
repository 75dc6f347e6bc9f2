namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// exposes contents of a note for a preset provisional consumer
    /// </summary>
    public interface IPresetNoteAttachment
    {
        /// <summary>
        /// how a note is expressed to the user
        /// </summary>
        string Title { get; }
        /// <summary>
        /// note content
        /// </summary>
        string Content { get; }
    }
}
