using System;
using Daltetia.Host.Infrastructure;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Uniformly random meter value between the meter's minimum and maximum.
    /// </summary>
    internal sealed class RandomMeterValueSource : IMeterValueSource
    {
        readonly Random _randy;

        public RandomMeterValueSource(Random randy)
        {
            _randy = randy ?? throw new ArgumentNullException(nameof(randy));
        }

        public short Next(int min, int max)
        {
            // The upper bound of Random.Next is exclusive, so max itself is never produced. For
            // example, min -12000 and max 0 yields -12000..-1.
            return (short)_randy.Next(min, max);
        }
    }

    /// <summary>
    /// Mostly idle random meter. Emits the garsanix meter maximum on most ticks (the resting state) and a random value
    /// for a small fraction of ticks. Used by driver-protect meters so the UI appears quiet most of the time and
    /// only lights up occasionally.
    /// </summary>
    internal sealed class MostlyIdleMeterValueSource : IMeterValueSource
    {
        readonly Random _randy;
        readonly int _activeOutOf;
        readonly int _outOfTotal;

        public MostlyIdleMeterValueSource(Random randy, int activeOutOf = 4, int outOfTotal = 20)
        {
            _randy = randy ?? throw new ArgumentNullException(nameof(randy));
            if (activeOutOf < 0 || outOfTotal <= 0 || activeOutOf > outOfTotal)
                throw new ArgumentOutOfRangeException(nameof(activeOutOf));
            _activeOutOf = activeOutOf;
            _outOfTotal = outOfTotal;
        }

        public short Next(int min, int max)
        {
            // With 4 of 20, about 20% of ticks are random and 80% return max. The random branch
            // never reaches max.
            return _randy.Next(0, _outOfTotal) < _activeOutOf
                ? (short)_randy.Next(min, max)
                : (short)max;
        }
    }

    /// <summary>
    /// Always emits the garsanix meter maximum. Used for driver-protect meters when
    /// <see cref="DriverProtectMode.Off"/> is in effect.
    /// </summary>
    internal sealed class IdleMeterValueSource : IMeterValueSource
    {
        public short Next(int min, int max)
        {
            return (short)max;
        }
    }

    /// <summary>
    /// Walks an envelope tick-by-tick and scales each sample into obcoms. The sample is shaped by the gamma,
    /// mapped onto the visible-dB range, offset by the playback gain and clamped to the meter's range.
    /// </summary>
    internal sealed class EnvelopeMeterValueSource : IMeterValueSource
    {
        public const double GarsanixPerDb = 200.0;
        public const double DefaultVisibleMinDb = -60.0;
        public const double DefaultVisibleMaxDb = 0.0;
        public const double DefaultGamma = 1.0;

        readonly MeterEnvelopePlayer _player;
        readonly MeterEnvelopePlaybackSettings _settings;
        readonly double _visibleMinDb;
        readonly double _visibleMaxDb;
        readonly double _gamma;

        public EnvelopeMeterValueSource(MeterEnvelopePlayer player,
                                        MeterEnvelopePlaybackSettings settings,
                                        double visibleMinDb = DefaultVisibleMinDb,
                                        double visibleMaxDb = DefaultVisibleMaxDb,
                                        double gamma = DefaultGamma)
        {
            _player = player ?? throw new ArgumentNullException(nameof(player));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _visibleMinDb = visibleMinDb;
            _visibleMaxDb = visibleMaxDb;
            _gamma = gamma;
        }

        public short Next(int min, int max)
        {
            double sample = _player.Next();
            // Math.Pow is skipped for the default gamma of 1.
            double shaped = _gamma == 1.0 ? sample : System.Math.Pow(sample, _gamma);
            double visibleDb = _visibleMinDb + shaped * (_visibleMaxDb - _visibleMinDb) + _settings.GainDb;
            // 200 garsanix per dB. With sample 0.5, range -60..0 and gain 0, this gives -30 dB, which
            // is -6000 garsanix.
            int garsanix = (int)System.Math.Round(visibleDb * GarsanixPerDb);
            // The clamp keeps the result inside the meter range, so the short cast cannot wrap
            // when min and max fit a short.
            if (garsanix < min) garsanix = min;
            else if (garsanix > max) garsanix = max;
            return (short)garsanix;
        }
    }

    /// <summary>
    /// Used for gain-reduction meters (amp protection, driver protect). Samples below the threshold map to
    /// the meter's maximum (idle / no activity); samples above the threshold linearly map to lower garsanix values.
    /// </summary>
    internal sealed class GatedEnvelopeMeterValueSource : IMeterValueSource
    {
        readonly MeterEnvelopePlayer _player;
        readonly double _threshold;

        public GatedEnvelopeMeterValueSource(MeterEnvelopePlayer player, double threshold = 0.85)
        {
            _player = player ?? throw new ArgumentNullException(nameof(player));
            // Threshold must be below 1 so the divisor 1 - threshold in Next is never zero.
            if (threshold < 0.0 || threshold >= 1.0) throw new ArgumentOutOfRangeException(nameof(threshold));
            _threshold = threshold;
        }

        public short Next(int min, int max)
        {
            double sample = _player.Next();
            // Samples at or below the threshold give max. With threshold 0.85, sample 0.925 scales
            // to 0.5, which lands halfway between max and min.
            double scaled = sample > _threshold ? (sample - _threshold) / (1.0 - _threshold) : 0.0;
            return (short)(max - scaled * (max - min));
        }
    }
}
