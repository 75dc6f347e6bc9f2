using System;
using System.Runtime.Serialization;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Custom serialization binder that maps legacy types from the SerializeLib and GarsanixLib
    /// namespaces to equivalents in this assembly.
    /// </summary>
    /// <remarks>
    /// .ddn files were serialized using .NET Binary Serialization with legacy types. This binder
    /// intercepts type resolution during deserialization and maps these legacy types to the
    /// equivalents in this assembly (sFileInfo → LegacyFileInfo, cMethod → LegacyMethod).
    /// </remarks>
    internal sealed class LegacySerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Bind legacy types from .ddn files to modern equivalents.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly containing the type.</param>
        /// <param name="typeName">Name of the type to bind.</param>
        /// <returns>The modern type equivalent.</returns>
        /// <exception cref="SerializationException">The type is not one of the mapped legacy types.</exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Map legacy types to our types
            if (typeName == "SerializeLib.sFileInfo")
                return typeof(LegacyFileInfo);
            // Types are matched only by full type name; the assembly name is ignored, so any
            // assembly providing these names will bind.
            if (typeName == "GarsanixLib.cMethod")
                return typeof(LegacyMethod);
            // The object count and the method keys are stored as boxed ints.
            if (typeName == "System.Int32")
                return typeof(int);

            // Only the mapped legacy types may be created from a .ddn file
            throw new SerializationException(
                $"Unexpected type '{typeName}' from assembly '{assemblyName}' in DDN file");
        }
    }
}
