namespace Daltetia.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    /// <summary>
    /// Raw and serializable version of <see href="System.OperatingSystem"/>
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Id} {MachineName} {Platform} {VersionString} Processors:{ProcessorCount} Is64Bit:{Is64BitOperatingSystem}")]
    public sealed class MachineInfo
    {
        /// <summary>
        /// Gets or sets the identifier of machine.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is 64 bit operating system.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is 64 bit operating system otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute]
        public bool Is64BitOperatingSystem { get; set; }

        /// <summary>
        /// Gets the name of the machine.
        /// </summary>
        /// <value>
        /// The name of the machine.
        /// </value>
        [XmlAttribute]
        public string MachineName { get; set; }

        /// <summary>
        /// Gets the number of physical proccesor of the underlying hardware.
        /// </summary>
        /// <value>
        /// The processor count.
        /// </value>
        [XmlAttribute]
        public int ProcessorCount { get; set; }

        /// <summary>
        /// Gets or sets the time stamp at which file was generated on.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        [XmlAttribute]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets the version string of .net runtime version
        /// </summary>
        /// <value>
        /// The version string.
        /// </value>
        [XmlAttribute]
        public string VersionString { get; set; }

        /// <summary>
        /// Gets or sets the platform of the operating system.
        /// </summary>
        /// <value>
        /// The platform identifier.
        /// </value>
        [XmlAttribute]
        public PlatformID Platform { get; set; }
    }
}
