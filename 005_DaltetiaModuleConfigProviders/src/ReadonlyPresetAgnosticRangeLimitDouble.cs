/*
 * Range returned by PresetAgnosticRangeLimitDouble.AsReadonly. The setters are internal, so
 * outside code can read Lower and Upper but not change them.
 */
using System;
using System.Diagnostics;

namespace Daltetia.ModuleConfig.Providers
{
    [DebuggerDisplay("Range: {" + nameof(Lower) + ",nq} .. {" + nameof(Upper) + ",nq}")]
    public sealed class ReadonlyPresetAgnosticRangeLimitDouble : IAgnosticRangeDouble
    {
        public double Upper { get; internal set; }

        public double Lower { get; internal set; }
    }
}
