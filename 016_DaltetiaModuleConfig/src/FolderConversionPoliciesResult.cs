/*
 * Outcome of a folder conversion policy check: violations-free flag plus messages.
 */
namespace Daltetia.ModuleConfig {
	using System.Collections.Generic;

	public sealed class FolderConversionPoliciesResult {
		public bool IsNoViolations { get; internal set; }
		public IReadOnlyList<string> PolicyViolations { get; internal set; }
	}
}
