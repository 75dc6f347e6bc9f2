/*
 * Status levels, with None as default; StatusLevelToColourConverter maps each to a colour.
 */
namespace Daltetia.Cataloguing.ViewModel
{
    public enum StatusLevel
    {
        None,
        InProgress,
        Success,
        Warning,
        Caution,
        Error
    }
}
