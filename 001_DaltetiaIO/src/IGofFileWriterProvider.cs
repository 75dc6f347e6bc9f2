/*
 * Writes prepared Gof file contents to a given file location.
 */
namespace Daltetia.IO
{
    public interface IGofFileWriterProvider
    {
        void Save(string gofFileContents, string fileLocation);
    }
}
