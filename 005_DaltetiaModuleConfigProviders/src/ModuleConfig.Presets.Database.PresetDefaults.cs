/*
 * Holds a filter's device value, name and group, filled once by PresetSupportedFilter.AsReadonly
 * and handed out through IAgnosticSupportedFilter.
 */
namespace Daltetia.ModuleConfig.Providers
{
	using System;
	using System.Diagnostics;
	using Daltetia.Data;

	[Serializable]
	[DebuggerDisplay("Filter Name: {Name,nq} ({Group,nq}), DeviceValue: {DeviceValue}")]
	internal sealed class ReadonlySupportedAgnosticFilter : IAgnosticSupportedFilter
	{
		public Int32 DeviceValue { get; internal set; }

		public String Name { get; internal set; }

		public SupportedFilterGroup Group { get; internal set; }
	}
}
