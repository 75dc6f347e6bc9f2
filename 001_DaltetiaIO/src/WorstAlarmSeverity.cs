/*
 * Three severity levels for a worst alarm, None being the default zero.
 */
namespace Daltetia.IO
{
    public enum WorstAlarmSeverity
    {
        None,
        Warning,
        Error
    }
}
