/*
 * Init-only pair of alarm reason and severity, not derived from EventArgs.
 */
namespace Daltetia.IO
{
    public sealed class WorstAlarmEventArgs
    {
        public WorstAlarmReason AlarmReason { get; init; }

        public WorstAlarmSeverity WorstAlarmSeverity { get; init; }
    }
}
