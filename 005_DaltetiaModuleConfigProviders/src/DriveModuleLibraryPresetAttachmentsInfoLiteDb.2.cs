/*
 * LiteDB document that stores the attachment list of one preset, keyed by PresetId as the BSON id.
 */
using System.Collections.ObjectModel;
using LiteDB;
using Daltetia.Diagnostics;
using Daltetia.Modularity.Utility;
using Daltetia.Security;

namespace Daltetia.ModuleConfig.Providers {
    using System.Collections.Concurrent;

    internal sealed class DriveModuleLibraryPresetAttachmentsInfoLiteDb {
        [BsonId]
        public int PresetId { get; set; }
        public Collection<PresetAttachmentInfoLiteDb> Attachments { get; set; }

        /// <summary>
        /// New instances start with an empty, non-null attachment collection.
        /// </summary>
        public DriveModuleLibraryPresetAttachmentsInfoLiteDb() {
            Attachments = new Collection<PresetAttachmentInfoLiteDb>();
        }
    }
}
