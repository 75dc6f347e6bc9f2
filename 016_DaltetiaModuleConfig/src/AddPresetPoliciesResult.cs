/*
 * Pairs a violations-free flag with violation messages; only this assembly sets them.
 */
namespace Daltetia.ModuleConfig {
	using System.Collections.Generic;

	public sealed class AddPresetPoliciesResult {
		public bool IsNoViolations { get; internal set; }
		public IReadOnlyList<string> PolicyViolations { get; internal set; }
	}
}
