/*
 * Serializable exception with the three usual constructors. The serialization constructor can be
 * private because the class is sealed, so no subclass ever needs to call it.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public sealed class DriveModuleLibraryException : Exception {
		public DriveModuleLibraryException() { }
		public DriveModuleLibraryException(string message) : base(message) { }
		public DriveModuleLibraryException(string message, Exception innerException) : base(message, innerException) { }

		private DriveModuleLibraryException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
	}
}
