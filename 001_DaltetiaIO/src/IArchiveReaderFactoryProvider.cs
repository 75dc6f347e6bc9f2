/*
 * Asynchronously opens an archive file, yielding its provider and detected content type.
 */
using System.Threading.Tasks;

namespace Daltetia.IO
{
    public interface IArchiveReaderFactoryProvider
    {
        Task<IOpenArchiveReaderResult> OpenAsync(string filePath);
    }
}
