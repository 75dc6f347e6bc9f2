/*
 * Exception type with no members of its own, only the implicit default constructor.
 */
namespace Daltetia.ModuleConfig {
	using System;

	public sealed class DevicePresetDataNullException : Exception { }
}
