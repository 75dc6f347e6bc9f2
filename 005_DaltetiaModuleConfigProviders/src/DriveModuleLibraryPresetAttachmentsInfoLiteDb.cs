
/*
 * Holds the attachment list for one preset as a LiteDB document keyed by PresetId; a new instance
 * starts with an empty collection, not null.
 */
using System.Collections.ObjectModel;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class DriveModuleLibraryPresetAttachmentsInfoLiteDb
    {
        [LiteDB.BsonId]
        public int PresetId { get; set; }

        public Collection<PresetAttachmentInfoLiteDb> Attachments { get; set; }

        public DriveModuleLibraryPresetAttachmentsInfoLiteDb()
        {
            Attachments = new Collection<PresetAttachmentInfoLiteDb>();
        }
    }
}
