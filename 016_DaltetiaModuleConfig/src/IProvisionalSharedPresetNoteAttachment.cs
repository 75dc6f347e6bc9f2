using System;
using System.Collections.ObjectModel;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// represents a provisional note that is shared across presets
    /// </summary>
    public interface IProvisionalSharedPresetNoteAttachment
    {
        /// <summary>
        /// user displayed title
        /// </summary>
        String Title { get; set; }
        /// <summary>
        /// user content in note
        /// </summary>
        String Content { get; set; }
        /// <summary>
        /// keywords associated with content
        /// </summary>
        Collection<String> Keywords { get; }
    }
}
