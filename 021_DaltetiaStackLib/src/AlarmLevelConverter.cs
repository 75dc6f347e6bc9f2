/*
 * Turns alarm levels into display text and sorts a signed alarm number into a level by its sign.
 */
namespace Daltetia.StackLib
{
    internal sealed class AlarmLevelConverter
    {
        /// <summary>
        /// Normal, Check and Fault get their own names; None and any other value fall through to
        /// "Event".
        /// </summary>
        public string ToString(AlarmLevel level)
        {
            switch (level)
            {
                case AlarmLevel.Normal:
                    return "Normal";
                case AlarmLevel.Check:
                    return "Check";
                case AlarmLevel.Fault:
                    return "Fault";
                default:
                    return "Event";
            }
        }

        /// <summary>
        /// Only the sign counts: -3 gives Check, 0 gives Normal and 7 gives Fault.
        /// </summary>
        public AlarmLevel ToAlarmLevel(int alarmNumber)
        {
            var result = AlarmLevel.Normal;
            if (alarmNumber < 0)
            {
                result = AlarmLevel.Check;
            }
            else if (alarmNumber > 0)
            {
                result = AlarmLevel.Fault;
            }
            return result;
        }
    }
}
