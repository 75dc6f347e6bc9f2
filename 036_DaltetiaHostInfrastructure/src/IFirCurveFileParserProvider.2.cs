/*
 * Contract computing curves on a FIR curve file passed by reference; the tap limit defaults to
 * 768.
 */
namespace Daltetia.Host.Infrastructure;

public interface IFirCurveFileParserProvider
{
    void CalculateCurve(ref FirCurveFile firCurveFile, int maxNumberOfTaps = 768);
    void CalculateLorreRoCurve(ref FirCurveFile firCurveFile);
}
