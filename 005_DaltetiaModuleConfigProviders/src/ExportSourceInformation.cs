/*
 * A record of where an export came from, written once per export into the ExportSource collection
 * by InsertSourceInfo. The constructor fills Description, so every new record carries the same
 * fixed text, and Id is marked as the LiteDB document key.
 */
using LiteDB;
using System;

namespace Daltetia.ModuleConfig.Providers
{
    [Serializable]
    public sealed class ExportSourceInformation : IExportSourceInformation
    {
        public ExportSourceInformation()
        {
            Description = "Provides information about who and where the export was created";
        }

        [BsonId]
        public int Id { get; set; }
        
        public string Name { get; set; }
        public Guid SourceLibraryId { get; set; }
        public string MachineName { get; set; }
        public PlatformID Platform { get; set; }
        public string VersionString { get; set; }
        public bool Is64BitOperatingSystem { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Description { get; set; }
    }
}
