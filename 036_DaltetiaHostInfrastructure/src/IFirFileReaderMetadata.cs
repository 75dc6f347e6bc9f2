/*
 * Metadata contract listing the file extensions a FIR file reader handles.
 */
namespace Daltetia.Host.Infrastructure;

public interface IFirFileReaderMetadata
{
    string[] FileExtension { get; }
}
