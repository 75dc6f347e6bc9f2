/*
 * Turns a raw byte array into an array of double tap values.
 */
namespace Daltetia.Tune.Charting
{
    public interface IByteArrayToTapsProvider
    {
        double[] Parse( byte[] tapByteArray );
    }
}
