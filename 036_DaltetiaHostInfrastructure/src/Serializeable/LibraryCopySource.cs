using System;

namespace Daltetia.Host.Infrastructure.Serializeable
{
    /// <summary>
    /// Serializable source descriptions for copy operations.
    /// </summary>
    [Serializable]
    public class LibraryCopySource
    {
        public LibrarySource Source { get; set; }
        public Guid LibraryId { get; set; }
        /// <summary>
        /// Location is the folder on disk holding the source files; Source and LibraryId identify
        /// the library.
        /// </summary>
        public string Location { get; set; } //this is the source location of the library files on the disk
    }

    [Serializable]
    public class FolderCopySource
    {
        public string Path { get; set; }
        public string Location { get; set; } //this is the source location of the library files on the disk
        /// <summary>
        /// IncludeRoot says whether the folder at Path is copied itself or only its contents.
        /// </summary>
        public bool IncludeRoot { get; set; }
    }

    [Serializable]
    public class PresetCopySource
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string Location { get; set; } //this is the source location of the library files on the disk

    }
}
