/*
 * Init-only pair of a device's worst alarm reason and severity.
 */
namespace Daltetia.IO
{
    public sealed class WorstAlarmEventArgs
    {
        public WorstAlarmReason AlarmReason { get; init; }

        public WorstAlarmSeverity WorstAlarmSeverity { get; init; }
    }
}
