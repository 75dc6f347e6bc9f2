using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents a provisional note attachment to a preset
    /// </summary>
    public interface IProvisionalPresetNoteAttachment
    {
        /// <summary>
        /// user displayd title for attachment
        /// </summary>
        String Title { get; set; }
        /// <summary>
        /// the note's content
        /// </summary>
        String Content { get; set; }
    }
}
