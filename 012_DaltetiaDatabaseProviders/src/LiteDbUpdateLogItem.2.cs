/*
 * Maps one update log entry to LiteDB, with an ObjectId key plus the step number, description,
 * notes, timestamp, action and backup path as stored fields.
 */
using System;
using LiteDB;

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
