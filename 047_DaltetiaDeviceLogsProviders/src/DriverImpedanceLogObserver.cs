using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    /// <summary>
    /// Driver impedance log in ohms: the raw range -1204 to 5204 is shown as 0 to 16 ohms.
    /// </summary>
    internal sealed class DriverImpedanceLogObserver : LogEntityDependencyBase<DriverImpedanceLog>
    {
        public override double MinValue => 0;

        public override double MaxValue => 16;

        protected override byte[] Blob => _logSource.Value;
    }
}
