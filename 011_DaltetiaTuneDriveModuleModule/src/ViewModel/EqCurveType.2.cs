/*
 * Four EQ curve shapes; LowShelf comes first, so it is the default value.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public enum EqCurveType
    {
        LowShelf,
        Bell,
        HighShelf,
        FirHighShelf,
    }
}
