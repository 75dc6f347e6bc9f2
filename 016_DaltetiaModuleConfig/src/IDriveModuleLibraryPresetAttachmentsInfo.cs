/*
 * Describes a preset's attachments by PresetId, with a long Size and the attachment entries.
 */
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModuleLibraryPresetAttachmentsInfo
    {
        int PresetId { get; }

        bool Count { get; }

        long Size { get; }

        IEnumerable<IPresetAttachmentInfo> Attachments { get; }
    }
}
