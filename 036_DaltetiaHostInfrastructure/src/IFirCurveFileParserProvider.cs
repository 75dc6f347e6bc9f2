/*
 * Contract that fills a FirCurveFile passed by ref through two curve calculations; the first takes
 * a maximum tap count that defaults to 768.
 */
namespace Daltetia.Host.Infrastructure;

public interface IFirCurveFileParserProvider {
    void CalculateCurve(ref FirCurveFile firCurveFile, int maxNumberOfTaps = 768);
    void CalculateLorreRoCurve(ref FirCurveFile firCurveFile);
}
