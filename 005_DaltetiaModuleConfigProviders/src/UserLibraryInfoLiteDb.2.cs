/*
 * LiteDB document for a user library: who created it, on which machine and when, its repository
 * GUID, and a read-only flag that SetReadOnly reads and writes on the record with id 1.
 */
namespace Daltetia.ModuleConfig.Providers
{
    using System;
    using LiteDB;

    /// <summary>
    /// LiteDb Model which contains info about the user library.
    /// </summary>
    [Serializable]
    public sealed class UserLibraryInfoLiteDb
    {
        #region Public Properties
        
        [BsonId]
        public int Id { get; set; }

        public string UserName { get; set; }

        public Guid RepositoryId { get; set; }

        public string MachineName { get; set; }
        
        public DateTime CreatedOn { get; set; }

        public bool ReadOnly { get; set; }

        #endregion Public Properties
    }
}
