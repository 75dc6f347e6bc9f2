/*
 * Opens an archive file for reading asynchronously and returns a result object rather than a
 * reader.
 */
using System.Threading.Tasks;

namespace Daltetia.IO
{
    public interface IArchiveReaderFactoryProvider
    {
        Task<IOpenArchiveReaderResult> OpenAsync(string filePath);
    }
}
