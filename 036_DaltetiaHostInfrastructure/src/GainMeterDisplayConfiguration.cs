/*
 * Fixed display range for gain meters, set by the constructor to run from -49 up to 20.
 */
namespace Daltetia.Host.Infrastructure
{
    public sealed class GainMeterDisplayConfiguration
    {
        public double Minimum { get; }

        public double Maximum { get; }

        public GainMeterDisplayConfiguration()
        {
            Maximum = 20;
            Minimum = -49;
        }
    }
}
