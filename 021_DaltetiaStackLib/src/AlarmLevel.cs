namespace Daltetia.StackLib
{
    /// <summary>
    /// Severity of one device alarm; None (0) is the level of an alarm number that is not known,
    /// AlarmLevelConverter gives Normal for 0, Check for a negative and Fault for a positive number.
    /// </summary>
    public enum AlarmLevel
    {
        None = 0,
        Normal,
        Check,
        Fault
    }
}
