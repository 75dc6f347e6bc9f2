/*
 * Contract reading the named file into a FirCurveFile.
 */
namespace Daltetia.Host.Infrastructure;

public interface IFirFileReaderProvider
{
    FirCurveFile ReadFile(string fileName);
}
