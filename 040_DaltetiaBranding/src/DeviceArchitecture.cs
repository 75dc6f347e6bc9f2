/*
 * Lists the device architectures, each with a Description attribute giving a readable label.
 */
using System.ComponentModel;

namespace Daltetia.Branding
{
    public enum DeviceArchitecture
    {
        [Description("Flagship Amplifier")]
        Stamp,

        [Description("Flagship Signal Processor")]
        Asc,

        [Description("Lower powered amplifier (based on Stamp tech)")]
        Whitechip
    }
}
