/*
 * Two FIR file contracts: metadata that lists an array of file extensions, so one reader can claim
 * several, and a reader that loads a FirCurveFile from a file name.
 */
using Daltetia.Branding;


namespace Daltetia.Host.Infrastructure
{
    public interface IFirFileReaderMetadata {
        string[] FileExtension { get; }
    }

    public interface IFirFileReaderProvider {
        FirCurveFile ReadFile(string fileName);
    }
}
