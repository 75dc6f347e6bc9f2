/*
 * Maps one update-log entry to a LiteDB document: the ObjectId is the document key and every other
 * property is stored as a field of the same name.
 */
using LiteDB;
using System;

namespace Daltetia.Database.Providers
{
    public sealed class LiteDbUpdateLogItem : IDatabaseUpdateLogItem
    {
        [BsonId]
        public ObjectId Id { get; set; }
        [BsonField]
        public int Step { get; set; }
        [BsonField]
        public string Description { get; set; }
        [BsonField]
        public string Notes { get; set; }
        [BsonField]
        public DateTime TimeStamp { get; set; }
        [BsonField]
        public AdaptationAction Adaptation { get; set; }
        [BsonField]
        public string OriginalDatabaseBackupFilePath { get; set; }
    }
}
