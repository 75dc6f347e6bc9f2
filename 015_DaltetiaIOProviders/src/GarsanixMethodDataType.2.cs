/*
 * Lists the data types a Garsanix method value can carry, stored as int.
 */
namespace Daltetia.IO.Providers
{
    public enum GarsanixMethodDataType : int
    {
        Null = (0),
        Hz = (1),
        Octaves = (2),
        dB = (3),
        mS = (4),
        Multiply = (5),
        Ratio = (6),
        Watts = (7),
        Ohms = (8),
        Mins = (9),
        mHenries = (10),
        Seconds = (11),
        VoltsLog = (12),
        RPM = (13),
        /// <summary>
        /// The numbering is not contiguous: it jumps from 13 to 32, then to 48 and 63, so no code
        /// should treat these members as a dense range.
        /// </summary>
        Celsius = (32),
        Volts = (33),
        Amps = (34),
        Percent = (35),
        Bool = (48),
        Select = (49),
        Int16 = (50),
        Blob = (63)
    }
}
