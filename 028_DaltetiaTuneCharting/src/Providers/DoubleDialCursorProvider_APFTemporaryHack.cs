using System;
using System.Collections.Generic;
using Daltetia.Core.Behaviors;
using Daltetia.Data;

namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// Gain dial cursor of a bell curve (which may be in all-pass filter mode); it moves like a
    /// <see cref="DoubleDialCursorProvider"/>.
    /// </summary>
    internal sealed class DoubleDialCursorProvider_APFTemporaryHack : DoubleDialCursorProvider
    {
        public DoubleDialCursorProvider_APFTemporaryHack(IReadOnlyList<IQuantisedItem> range, Func<double> getValue, Action<double> setValue)
            : base(range, getValue, setValue)
        {
        }
    }
}
