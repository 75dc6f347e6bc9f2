/*
 * LiteDB document holding a note's text content, keyed by a Guid id.
 */
using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class NoteAttachmentLiteDb
    {
        [BsonId]
        public Guid Id { get; set; }
        public string Content { get; set; }
    }
}
