using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    /// <summary>
    /// Protection limiting log in decibels: the raw range -8000 to 0 is -40 to 0 dB (raw / 200).
    /// </summary>
    internal sealed class ProtectionLimitingLogObserver : LogEntityDependencyBase<AmpProtectLog>
    {
        public override double MinValue => -40;

        public override double MaxValue => 0;

        protected override byte[] Blob => _logSource.Value;
    }
}
