namespace Daltetia.IO
{
    /// <summary>
    /// Enumerates the possible representations of intermediate format archive content.
    /// </summary>
    public enum ArchiveContentType
    {
        /// <summary>
        /// Unknown content
        /// </summary>
        Unknown,
        /// <summary>
        /// Device clone archive
        /// </summary>
        DeviceClone,
        /// <summary>
        /// Device factory settings archive
        /// </summary>
        DeviceFactorySettings,
        /// <summary>
        /// Device settings archive
        /// </summary>
        DeviceSettings,
        /// <summary>
        /// Diagnostics archive
        /// </summary>
        Diagnostics
    }
}
