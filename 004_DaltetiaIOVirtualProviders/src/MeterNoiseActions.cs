using System;
using System.Collections.Generic;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// The two action lists produced by <see cref="MeterNoiseGeneratorFactory.Create"/>. Kept together so
    /// <see cref="GenerateMeterNoiseProvider"/> can swap the entire state at once - Update lambdas pushing
    /// meter values, Idle lambdas pushing the idle payload of every meter when playback stops.
    /// </summary>
    internal sealed class MeterNoiseActions
    {
        /// <summary>
        /// Both lists are required. Empty lists are allowed and make Tick and the drain do nothing.
        /// </summary>
        public MeterNoiseActions(IReadOnlyList<Action> update, IReadOnlyList<Action> idle)
        {
            Update = update ?? throw new ArgumentNullException(nameof(update));
            Idle   = idle   ?? throw new ArgumentNullException(nameof(idle));
        }

        public IReadOnlyList<Action> Update { get; }
        public IReadOnlyList<Action> Idle   { get; }
    }
}
