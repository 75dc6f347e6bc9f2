using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Process-wide meter rendering rate: every polling meter should share this budget so a screen
    /// full of level meters does not each repaint at its own independent cadence.
    /// </summary>
    public static class MeterRenderingConfiguration
    {
        public const int MinMs = 10;
        public const int MaxMs = 500;
        public const int DefaultMs = 33;

        static int _ms = DefaultMs;

        public static int IntervalMs
        {
            get => _ms;
            set
            {
                // Out-of-range values are clamped, not rejected: 5 becomes 10 and 1000 becomes
                // 500.
                var clamped = value < MinMs ? MinMs : (value > MaxMs ? MaxMs : value);
                // No event when the clamped value is unchanged, so setting 600 twice while already
                // at 500 raises nothing.
                if (clamped == _ms) return;
                _ms = clamped;
                NotifyStaticPropertyChanged();
            }
        }

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null)
            => StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
    }
}
