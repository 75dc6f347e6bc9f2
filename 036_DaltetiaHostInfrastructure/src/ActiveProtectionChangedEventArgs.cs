using System;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Carries the protection ratio (0 when inactive, 1 for full scale) and the meter level it was
    /// computed from.
    /// </summary>
    public class ActiveProtectionChangedEventArgs : EventArgs
    {
        public ActiveProtectionChangedEventArgs(double ratio, double meterLevel)
        {
            Ratio = ratio;
            MeterLevel = meterLevel;
        }

        public double Ratio { get; }

        public double MeterLevel { get; }
    }
}
