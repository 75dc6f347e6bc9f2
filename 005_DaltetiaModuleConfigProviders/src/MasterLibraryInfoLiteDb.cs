using System;
using LiteDB;


namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Class MasterLibraryInfoLiteDb.
    /// </summary>
    [Serializable]
    public sealed class MasterLibraryInfoLiteDb
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [BsonId]
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the name of the repository.
        /// </summary>
        /// <value>The name of the repository.</value>
        public string RepositoryName { get; set; }
        /// <summary>
        /// Gets or sets the authorisation code.
        /// </summary>
        /// <value>The authorisation code.</value>
        [Obsolete]
        public string AuthorisationCode { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the repository identifier.
        /// </summary>
        /// <value>The repository identifier.</value>
        public Guid RepositoryId { get; set; }
        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        public string MachineName { get; set; }

        /// <summary>
        /// Copied onto every inserted or updated preset's authorisation.
        /// </summary>
        public string AccountId { get; set; }

        public int HideLevel { get; set; }

        public DateTime CreatedOn { get; set; }

        public MasterLibraryInfoLiteDb()
        {
            Publications = new System.Collections.ObjectModel.Collection<PublicationInfo>();
        }

        /// <summary>
        /// Set in the constructor so a new record never has a null list.
        /// </summary>
        public System.Collections.ObjectModel.Collection<PublicationInfo> Publications
        {
            get; set;
        }
    }

    /// <summary>
    /// Class PublicLibraryInfoLiteDb.
    /// </summary>
    [Serializable]
    public sealed class PublicLibraryInfoLiteDb
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [BsonId]
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the name of the repository.
        /// </summary>
        /// <value>The name of the repository.</value>
        public string RepositoryName { get; set; }
        /// <summary>
        /// Gets or sets the version no.
        /// </summary>
        /// <value>The version no.</value>
        public string VersionNo { get; set; }
        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        public string CompanyName { get; set; }
        /// <summary>
        /// Gets or sets the company URL.
        /// </summary>
        /// <value>The company URL.</value>
        public string CompanyUrl { get; set; }
        /// <summary>
        /// Gets or sets the authorisation code.
        /// </summary>
        /// <value>The authorisation code.</value>
        public string AuthorisationCode { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the repository identifier.
        /// </summary>
        /// <value>The repository identifier.</value>
        public Guid RepositoryId { get; set; }
        /// <summary>
        /// Gets or sets the master repository identifier.
        /// </summary>
        /// <value>The master repository identifier.</value>
        public Guid MasterRepositoryId { get; set; }
        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        public string MachineName { get; set; }

        /// <summary>
        /// Account of the published library copy.
        /// </summary>
        public string AccountId { get; set; }

        public DateTime CreatedOn { get; set; }
    }
}
