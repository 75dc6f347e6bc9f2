using System;

namespace Daltetia.IO
{
    /// <summary>
    /// IArchiveProvider defines the principal contract for an archive provider.
    /// </summary>
    /// <remarks>
    /// It is the responsibility of the implementing client to Close the archive after
    /// use of it is  complete.
    /// </remarks>
    public interface IArchiveProvider : IDisposable
    {
        /// <summary>
        /// Indicates the location of the archive.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Request to close
        /// </summary>
        void Close();
    }

}
