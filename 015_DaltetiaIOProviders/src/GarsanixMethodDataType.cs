/*
 * Maps numeric method data type codes to named units and kinds, with Null as zero.
 */
namespace Daltetia.IO.Providers
{
    public enum GarsanixMethodDataType
    {
        Null = 0,

        Hz = 1,

        Octaves = 2,

        dB = 3,

        mS = 4,

        Multiply = 5,

        Ratio = 6,

        Watts = 7,

        Ohms = 8,

        Mins = 9,

        mHenries = 10,

        Seconds = 11,

        VoltsLog = 12,

        RPM = 13,

        /// <summary>
        /// Codes skip 14 to 31, and later 36 to 47 and 51 to 62.
        /// </summary>
        Celsius = 32,

        Volts = 33,

        Amps = 34,

        Percent = 35,

        Bool = 48,

        Select = 49,

        Int16 = 50,

        Blob = 63
    }
}
