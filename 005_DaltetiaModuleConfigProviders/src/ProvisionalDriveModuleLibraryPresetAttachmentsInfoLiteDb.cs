/*
 * LiteDB document holding one preset's provisional attachment list, keyed by PresetId. Attachments
 * is the current list, DeletedAttachments collects entries removed since the last Commit, and
 * IsAltered marks unsaved work. Both collections start empty.
 */
using LiteDB;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb
    {
        [BsonId]
        public int PresetId { get; set; }

        public bool IsAltered { get; set; }

        public Collection<PresetAttachmentInfoLiteDb> Attachments { get; set; }

        public Collection<PresetAttachmentInfoLiteDb> DeletedAttachments { get; set; }

        public ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb()
        {
            Attachments = new Collection<PresetAttachmentInfoLiteDb>();
            DeletedAttachments = new Collection<PresetAttachmentInfoLiteDb>();
        }
    }
}
