namespace Daltetia.ModuleConfig.Providers
{
    using System;
    using LiteDB;

    /// <summary>
    /// LiteDb Model which contains info about the Master library.
    /// </summary>
    [Serializable]
    public sealed class LibraryInfoLiteDb
    {
        #region Public Properties

        [BsonId]
        public int Id { get; set; }

        public int VersionNumber { get; set; }
        
        public bool IsBeta { get; set; }

        public Guid RepositoryId { get; set; }

        /// <summary>
        /// Set by the constructor, so it is never null on a freshly created instance.
        /// </summary>
        public LibraryNacentInfo NacentInfo { get; set; }

        #endregion Public Properties
        #region Constructors

        public LibraryInfoLiteDb()
        {
            this.NacentInfo = new LibraryNacentInfo();
        }

        #endregion Constructors
    }

    /// <summary>
    /// Header information on each drive database upgrade
    /// </summary>
    public sealed class DatabaseUpgradeHistoryItem
    {
        /// <summary>
        /// ID of user
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// ID of device
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// When the upgrade was performed
        /// </summary>
        public DateTime AppliedOn { get; set; }

        /// <summary>
        /// Version prior to the upgrade
        /// </summary>
        public int FromVersion { get; set; }
        
        /// <summary>
        /// Version after the upgrade
        /// </summary>
        public int ToVersion { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        public string Notes { get; set; }
    }

    /// <summary>
    /// Records who created a library and on which machine.
    /// </summary>
    public sealed class LibraryNacentInfo
    {
        /// <summary>
        /// ID of user
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// ID of device
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// When the library was created.
        /// </summary>
        public DateTime CreatedOn { get; set; }
    }
}
