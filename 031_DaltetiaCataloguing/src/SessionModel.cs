using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// A saved session in the catalogue tree. Its device states are stored apart, in the
    /// "sessionDevices" collection, and are filled into Devices when the tree is read.
    /// </summary>
    public class SessionModel : SessionTreeItem
    {
        public DateTime Created { get; set; }
        public DateTime LastEdited { get; set; }
        public string CreatedBy { get; set; }
        public string LastEditedBy { get; set; }
        public IList<DeviceInfoState> Devices { get; set; }
        public List<byte[]> Screenshots { get; set; }
        public Dictionary<string, string> RackLocationNameMap { get; set; }

        /// <summary>
        /// Session database files in the split form: one entry per usage name.
        /// </summary>
        public Dictionary<string, SessionDatabaseInformation> SessionDatabaseFilesByUsage { get; set; } =
            new Dictionary<string, SessionDatabaseInformation>();

        /// <summary>
        /// Session database files as one flat list, as older builds stored them. Empty once split.
        /// </summary>
        [BsonField("SessionDatabaseFiles")]
        public List<SessionDatabaseInformation> UnsplitSessionDatabaseFiles { get; set; } =
            new List<SessionDatabaseInformation>();

        /// <summary>
        /// Decides whether a new name may be taken; a refused name leaves the current one.
        /// </summary>
        [BsonIgnore]
        public Func<string, bool> ValidateNameFunc { get; set; }

        public override string Name
        {
            get => base.Name;
            set
            {
                if (ValidateNameFunc != null && !ValidateNameFunc(value)) return;
                base.Name = value;
            }
        }

        /// <summary>
        /// All the session's database files: the split entries, then any not split yet.
        /// </summary>
        [BsonIgnore]
        public IEnumerable<SessionDatabaseInformation> SessionDatabaseFiles =>
            (SessionDatabaseFilesByUsage?.Values ?? Enumerable.Empty<SessionDatabaseInformation>())
                .Concat(UnsplitSessionDatabaseFiles ?? Enumerable.Empty<SessionDatabaseInformation>())
                .ToList();

        /// <summary>
        /// Replaces all the session's database files with the given ones, in split form. Null
        /// entries are skipped; a later file with the same usage replaces an earlier one.
        /// </summary>
        public void SetAllSessionDatabaseFiles(IEnumerable<SessionDatabaseInformation> files)
        {
            SessionDatabaseFilesByUsage = new Dictionary<string, SessionDatabaseInformation>();
            UnsplitSessionDatabaseFiles = new List<SessionDatabaseInformation>();
            AddSplit(files);
        }

        /// <summary>
        /// Takes the other session's database files in the form they are stored in.
        /// </summary>
        public void CopySessionDatabaseFilesFrom(SessionModel other)
        {
            SessionDatabaseFilesByUsage = other?.SessionDatabaseFilesByUsage == null
                ? new Dictionary<string, SessionDatabaseInformation>()
                : new Dictionary<string, SessionDatabaseInformation>(other.SessionDatabaseFilesByUsage);
            UnsplitSessionDatabaseFiles = other?.UnsplitSessionDatabaseFiles == null
                ? new List<SessionDatabaseInformation>()
                : new List<SessionDatabaseInformation>(other.UnsplitSessionDatabaseFiles);
        }

        /// <summary>
        /// True while files stored as a flat list are still to be split.
        /// </summary>
        public bool NeedsResplit() => UnsplitSessionDatabaseFiles?.Count > 0;

        /// <summary>
        /// Moves the flat-list files into the split form, after the entries already split.
        /// </summary>
        public void ResplitSessionDatabaseFiles()
        {
            if (!NeedsResplit()) return;
            var unsplit = UnsplitSessionDatabaseFiles;
            UnsplitSessionDatabaseFiles = new List<SessionDatabaseInformation>();
            if (SessionDatabaseFilesByUsage == null)
                SessionDatabaseFilesByUsage = new Dictionary<string, SessionDatabaseInformation>();
            AddSplit(unsplit);
        }

        private void AddSplit(IEnumerable<SessionDatabaseInformation> files)
        {
            if (files == null) return;
            foreach (var file in files.Where(f => f != null))
            {
                SessionDatabaseFilesByUsage[file.UsageName ?? string.Empty] = file;
            }
        }
    }
}
