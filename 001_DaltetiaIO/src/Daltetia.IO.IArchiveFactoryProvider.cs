/*
 * Creates archive providers, either at a given file path or as temporary archives.
 */
namespace Daltetia.IO
{
    public interface IArchiveFactoryProvider
    {
        IArchiveProvider Create(string filePath, string name);

        IArchiveProvider CreateTemporary(string name); 
    }
}
