/*
 * Supplies the unity section a0 = 1, which passes input unchanged at 0 dB.
 */
namespace Daltetia.Graphing.Services
{
    internal sealed class BiquadFactory
    {
        public Biquad CreateNullBiquad()
        {
            return new Biquad(1, 0, 0, 0, 0);
        }
    }
}
