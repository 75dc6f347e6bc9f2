/*
 * LiteDB record for a note: a Guid document id and text content.
 */
using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    sealed class NoteAttachmentLiteDb
    {
        [BsonId]
        public Guid Id { get; set; }
        public string  Content { get; set; }    
    }
}
