/*
 * LiteDB document storing a note's text under the Guid that an attachment entry's ResourceId
 * points to.
 */
using LiteDB;
using System;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class ProvisionalNoteAttachmentLiteDb
    {
        [BsonId]
        public Guid Id { get; set; }

        public string Content { get; set; }
    }
}
