using System;

namespace Daltetia.Database
{
    /// <summary>
    /// Thrown when a file is not a repository this application can open (empty, or of a foreign
    /// format). FilePath is the path the open was asked for.
    /// </summary>
    public class RepositoryNotSupportedException : Exception
    {
        public RepositoryNotSupportedException(string message, string filePath, Exception innerException)
            : base(message, innerException)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
