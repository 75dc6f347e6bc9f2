using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daltetia.FullMode.Module.DdnProviders
{
    /// <summary>
    /// Structure for file information from .ddn files.
    /// Contains model number, panel type, file version, and application metadata.
    /// </summary>
    /// <remarks>
    /// This struct maps to the sFileInfo type from the legacy SerializeLib namespace.
    /// It is used during .ddn file deserialization to extract file metadata.
    /// </remarks>
    [Serializable]
    internal struct LegacyFileInfo
    {
        /// <summary>
        /// Model number of the device.
        /// </summary>
        public int uModel;

        /// <summary>
        /// Panel type indicator.
        /// </summary>
        public ushort uPanelType;

        /// <summary>
        /// File format version number.
        /// </summary>
        public int uFileVersion;

        /// <summary>
        /// Application version string, may be null.
        /// </summary>
        public string strAppVersion;

        /// <summary>
        /// Device sub-version.
        /// </summary>
        public ushort uDeviceVersion;

        /// <summary>
        /// Spare field indicating embedded presets (index 0) and snapshots (index 1).
        /// A non-zero value at index 0 indicates presets are embedded in the file.
        /// </summary>
        public int[] Spares;

        /// <summary>
        /// Gets a value indicating whether the file contains embedded presets.
        /// </summary>
        public bool HasPresets => Spares != null && Spares.Length > 0 && Spares[0] > 0;

        /// <summary>
        /// Gets a value indicating whether the file contains embedded snapshots.
        /// </summary>
        public bool HasSnapshots => Spares != null && Spares.Length > 1 && Spares[1] > 0;
    }

    /// <summary>
    /// Represents a method within a DDN object.
    /// Contains the method index, parameter value, data blob, and type information.
    /// </summary>
    /// <remarks>
    /// Methods define specific operations or settings for a device component (object).
    /// The method index (Mindex) identifies which operation or setting the method represents.
    /// Parameter and blob provide the actual data values.
    /// </remarks>
    internal sealed class DdnMethod
    {
        /// <summary>
        /// Gets or sets the method index number (lower 16 bits of the stored key).
        /// </summary>
        public int Mindex { get; set; }

        /// <summary>
        /// Gets or sets the parameter value (16-bit signed integer).
        /// </summary>
        public short Parameter { get; set; }

        /// <summary>
        /// Gets or sets the binary data blob (may be null or empty).
        /// </summary>
        public byte[] Blob { get; set; }

        /// <summary>
        /// Gets or sets the type flag for the method.
        /// </summary>
        public ushort Type { get; set; }
    }

    /// <summary>
    /// Legacy method record mapped from the GarsanixLib.cMethod type.
    /// </summary>
    [Serializable]
    internal sealed class LegacyMethod : ISerializable
    {
        /// <summary>
        /// The field names and types must match the "param", "blob" and "type" entries read in the
        /// serialization constructor, or deserialization fails.
        /// </summary>
        public short param;
        public byte[] blob;
        public ushort type;

        /// <summary>
        /// This parameterless constructor is not used by BinaryFormatter, which calls the private
        /// SerializationInfo constructor because this type implements ISerializable.
        /// </summary>
        public LegacyMethod() { }

        private LegacyMethod(SerializationInfo info, StreamingContext context)
        {
            // GetInt16 and GetUInt16 throw if an entry is missing, so a record without param or
            // type fails the whole read.
            param = info.GetInt16("param");
            // The blob entry may be null; null is kept as-is and later converted to an empty array
            // or empty string by the entity factories.
            blob = (byte[])info.GetValue("blob", typeof(byte[]));
            type = info.GetUInt16("type");
        }

        /// <summary>
        /// Serializes method data to the stream during .NET serialization.
        /// </summary>
        /// <param name="info">The serialization information object.</param>
        /// <param name="context">The streaming context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the same three entry names the constructor reads, so a value written here can
            // be read back.
            info.AddValue("param", param);
            info.AddValue("blob", blob, typeof(byte[]));
            info.AddValue("type", type);
        }
    }

    /// <summary>
    /// Represents an object (device component) within a DDN file.
    /// Contains an object number and its associated methods.
    /// </summary>
    /// <remarks>
    /// Objects represent physical device components or subsystems (e.g., DSP panel, amplifier channels).
    /// Each object contains one or more methods that control its behavior or store its configuration.
    /// </remarks>
    internal sealed class DdnObject
    {
        /// <summary>
        /// Gets or sets the object number identifier.
        /// </summary>
        public int ObjectNumber { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of methods (keyed by method index).
        /// Initialized to empty dictionary for safe enumeration.
        /// </summary>
        public Dictionary<int, DdnMethod> Methods { get; set; } = new Dictionary<int, DdnMethod>();
    }
}
