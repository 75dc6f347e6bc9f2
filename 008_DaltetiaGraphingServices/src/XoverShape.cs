/*
 * Lists the XoverShape choices, valued 0 through 13 in declaration order.
 */
namespace Daltetia.Graphing.Services
{
    public enum XoverShape
    {
        First,
        Bessel2,
        Butterworth2,
        LR2,
        Bessel3,
        Butterworth3,
        Bessel4,
        Butterworth4,
        LR4,
        Hardman4,
        Butterworth8,
        LR8,
        Hardman8,
        LIR
    }
}
