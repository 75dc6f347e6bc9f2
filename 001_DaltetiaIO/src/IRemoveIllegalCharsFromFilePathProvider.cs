/*
 * Returns the given file path with illegal characters removed.
 */
namespace Daltetia.IO
{
    public interface IRemoveIllegalCharsFromFilePathProvider
    {
        string Parse(string filepath);
    }
}
