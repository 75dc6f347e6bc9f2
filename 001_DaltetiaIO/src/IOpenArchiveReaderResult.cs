namespace Daltetia.IO
{
    /// <summary>
    /// The caller owns Provider and must close it.
    /// </summary>
    public interface IOpenArchiveReaderResult
    {
        /// <summary>
        /// Identifies the type of content inside an intermediate format.
        /// This value does not indicate the validity of the archive only that the file is a intermediate format archive file
        /// </summary>
        ArchiveContentType ContentType { get; }

        /// <summary>
        /// The caller must close and dispose this provider.
        /// </summary>
        IArchiveProvider Provider { get; }
    }
}
