/*
 * Holds a lower and upper double bound whose setters are internal, filled by
 * PresetAgnosticRangeLimitDouble.AsReadonly and read elsewhere through IAgnosticRangeDouble.
 */
using System;
using System.Diagnostics;
using Daltetia.Data;
using Daltetia.Data.Presets;

namespace Daltetia.ModuleConfig.Providers
{
	[DebuggerDisplay("Range: {Lower,nq} .. {Upper,nq}")]
	public sealed class ReadonlyPresetAgnosticRangeLimitDouble : IAgnosticRangeDouble
	{
		public double Upper { get; internal set; }

		public double Lower { get; internal set; }
	}
}
