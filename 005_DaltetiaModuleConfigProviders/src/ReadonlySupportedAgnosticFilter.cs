/*
 * One supported filter's device value, name and group; the internal setters let only this assembly
 * fill them in.
 */
using System;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.ModuleConfig.Providers
{
	[DebuggerDisplay("Filter Name: {Name,nq} ({Group,nq}), DeviceValue: {DeviceValue}")]
	[Serializable]
	internal sealed class ReadonlySupportedAgnosticFilter : IAgnosticSupportedFilter
	{
		public int DeviceValue { get; internal set; }
		public string Name { get; internal set; }
		public SupportedFilterGroup Group { get; internal set; }
	}
}
