namespace Daltetia.Diagnostics
{
    using System;
    using System.IO;

    using Daltetia.IO;

    /// <summary>
    /// Adds details of a file to an exception's data, using keys prefixed with "file" by default.
    /// </summary>
    public interface IAppendFileInfoToExceptionDataProvider
    {
        /// <summary>
        /// Try to append file info to exception data.
        /// </summary>
        /// <param name="fileInfo">The <see cref="FileInfo"/>.</param>
        /// <param name="exception">The Exception.</param>
        /// <param name="dataKeyPrefix">The data key prefix.</param>
        void Append(
            FileInfo fileInfo,
            Exception exception,
            string dataKeyPrefix = "file");
    }
}
