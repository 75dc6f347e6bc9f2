namespace Daltetia.IO
{
    /// <summary>
    /// Defines a provider for creating IArchiveProvider instances. The consumer of this
    /// provider must provide a file path and a representative name for instance creation.
    /// The principal difference between the two Create method overloads is the lifetime
    /// of the resulting archive. In the first overload (Create), the archive persists ad infinitum on the target
    /// file system whereas the second overload (CreateTemporary) the resulting file is considered
    /// temporary and will be removed once the archive provider has been closed and subsequently disposed.
    /// </summary>
    public interface IArchiveFactoryProvider
    {
        /// <summary>
        /// Create keeps the file after use; CreateTemporary's file is removed once the archive is
        /// closed and disposed.
        /// </summary>
        IArchiveProvider Create(string filePath, string name);

        IArchiveProvider CreateTemporary(string name);
    }
}
