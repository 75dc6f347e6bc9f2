/*
 * Follows the library exception's pattern: message and inner-exception constructors plus a private
 * serialization constructor. That is enough because the sealed class cannot be subclassed.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public sealed class DriveModuleLibraryPresetNotFoundExeception : Exception {
		public DriveModuleLibraryPresetNotFoundExeception() { }
		public DriveModuleLibraryPresetNotFoundExeception(string message) : base(message) { }
		public DriveModuleLibraryPresetNotFoundExeception(string message, Exception innerException) : base(message, innerException) { }

		private DriveModuleLibraryPresetNotFoundExeception(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
	}
}
