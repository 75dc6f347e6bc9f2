/*
 * Holds a violations-free flag and violation messages, settable only inside this assembly.
 */
namespace Daltetia.ModuleConfig {
	using System.Collections.Generic;

	public sealed class AddFolderPoliciesResult {
		public bool IsNoViolations { get; internal set; }
		public IReadOnlyList<string> PolicyViolations { get; internal set; }
	}
}
