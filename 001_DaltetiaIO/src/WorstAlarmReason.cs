/*
 * Reasons a device's worst alarm can report, numbered implicitly from zero in declaration order,
 * with warnings before dangers and faults.
 */
namespace Daltetia.IO
{
    public enum WorstAlarmReason 
    {
        /// <summary>
        /// As the first member, No_Alarm is the default value zero.
        /// </summary>
        No_Alarm,
        Psu_Current_Warning,
        IMP_WARN_1,
        IMP_WARN_2,
        IMP_WARN_3,
        IMP_WARN_4,
        IMP_WARN_5,
        IMP_WARN_6,
        IMP_WARN_7,
        IMP_WARN_8,
        Slow_Fan_Warning,
        Psu_Power_Warning,
        Temperature_Warning,
        Starting_Warning,
        Slow_Fan_Fault,
        Psu_Power_Danger,
        VHF_Danger,
        Driver_Current_Danger,
        Mains_Volts_Danger,
        Temperature_Danger,
        HT_Fault,
        Psu_Shutdown_Fault,
        DC_Fault,
        Starting_Fault,
        /// <summary>
        /// Its value equals the number of members declared above it, so it can bound loops over
        /// them.
        /// </summary>
        NUM_ALARMS,// == 24
    }
}
