/*
 * Pairs an object number and a method number with an untyped value, all freely settable.
 */
namespace Daltetia.ModuleConfig {
	using System.Diagnostics;

	[DebuggerDisplay("(obj, meth) ({ObjectNumber}, {MethodNumber})   Value: {Value}")]
	public sealed class GarsanixObjectMethodNumber {
		public uint MethodNumber { get; set; }
		public uint ObjectNumber { get; set; }
		public object Value { get; set; }
	}
}
