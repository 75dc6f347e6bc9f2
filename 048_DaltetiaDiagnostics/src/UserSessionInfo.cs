namespace Daltetia.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable snapshot of the running process and the user who started it. Every property is
    /// written as an XML attribute, so renaming a property renames the attribute and breaks reading
    /// of files already written.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Id: {Id} {UserDomainName}\\{UserName}    Started:{SessionStartedOn}")]
    public sealed class UserSessionInfo
    {
        /// <summary>
        /// Gets the identifier of running process.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the user who ran the program.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        [XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the name of the user domain (if it's a domain user).
        /// </summary>
        /// <value>
        /// The name of the user domain.
        /// </value>
        [XmlAttribute]
        public string UserDomainName { get; set; }

        /// <summary>
        /// Gets or sets the session started on.
        /// </summary>
        /// <value>
        /// The session started on.
        /// </value>
        [XmlAttribute]
        public DateTime SessionStartedOn { get; set; }
    }
}
