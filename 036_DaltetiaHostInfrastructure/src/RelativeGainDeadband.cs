using System;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Raised through IRelativeDeadbandObserver when a relative gain change hits or leaves the
    /// channel's gain limit. PreParsedGain is the gain as asked for, before any limiting.
    /// </summary>
    public class RelativeGainDeadband : EventArgs
    {
        public RelativeGainDeadband(double preParsedGain, bool relativeGainDeadbandEnabled)
        {
            PreParsedGain = preParsedGain;
            RelativeGainDeadbandEnabled = relativeGainDeadbandEnabled;
        }

        public double PreParsedGain { get; }

        public bool RelativeGainDeadbandEnabled { get; }
    }
}
