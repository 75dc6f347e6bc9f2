/*
 * Names unit and value kinds with explicit numeric codes, grouped in separate ranges: 0 to 13, 32
 * to 35, 48 to 50, and 63.
 */
namespace Daltetia.ModuleConfig.Providers
{
    public enum DataTypes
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
        Celsius = 32,
        Volts = 33,
        Amps = 34,
        Percent = 35,
        Bool = 48,
        Select = 49,
        Int16 = 50,
        Blob = 63,
    }
}
