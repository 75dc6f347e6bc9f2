using Daltetia.Graphing.Services;

namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// Parses raw tap bytes into tap values.
    /// </summary>
    public interface IByteArrayToTapsProvider
    {
        /// <summary>
        /// Parses the specified taps.
        /// </summary>
        /// <param name="tapByteArray">The taps byte array.</param>
        /// <returns></returns>
        double[] Parse(byte[]        tapByteArray);
    }
}
