/*
 * Kinds of EQ curve: low shelf, bell, high shelf and FIR high shelf, with LowShelf as the default
 * value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [SuppressMessage("Minor Code Smell", "S2344:Enumeration type names should not have \"Flags\" or \"Enum\" suffixes", Justification = "<Pending>")]
    public enum EqCurveType
    {
        LowShelf,
        Bell,
        HighShelf,
        FirHighShelf,
    }
}
