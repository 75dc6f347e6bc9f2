/*
 * Defines a sealed, serializable exception type with the usual constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    public sealed class DriveModuleLibraryException
        : Exception
    {
        public DriveModuleLibraryException()
        { }

        public DriveModuleLibraryException(string message)
            : base(message)
        { }

        public DriveModuleLibraryException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization calls this constructor by reflection to rebuild the exception. Because the
        /// class is sealed, the constructor can stay private.
        /// </summary>
        private DriveModuleLibraryException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }
    }
}
