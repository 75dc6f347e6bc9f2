/*
 * Event data carrying a mutable list of nodes, set within this assembly.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Collections.Generic;

	public sealed class OrderChangedEventArgs : EventArgs {
		public List<NodeBase> Items { get; internal set; }
	}
}
