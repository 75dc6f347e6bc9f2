namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Garsanix data type, carried in bits 24..29 of the method word (so at most 63).
    /// Null, mS and Blob take the values of the project's own list in
    /// Daltetia.ModuleConfig.Providers.DataTypes; only Blob messages carry data bytes
    /// (MessageDecoderProviderBase.GetDataLength).
    /// </summary>
    public enum DataTypes
    {
        Null = 0,
        mS = 4,
        /// <summary>
        /// Stands for Int16 (50) of the project's own list: Parameter carries the value.
        /// </summary>
        UINT16 = 50,
        Blob = 63,
        /// <summary>
        /// "It's a blob message when Garsanix type is 63" (PhysicalGarsanixConnection.Parse).
        /// </summary>
        OBJECT_NEW_TYPE = Blob,
        /// <summary>
        /// Device info strings and other declared buffers travel as blob data.
        /// </summary>
        DECLARED_BUFFER = Blob,
        /// <summary>
        /// Plant assignments name no type of their own; the payload carries the method's type.
        /// </summary>
        Any = Null,
        /// <summary>
        /// No value for a single byte is shown in the project's own list; 51 is its first free
        /// code after Int16.
        /// </summary>
        BYTE = 51,
        dtNtUnsignedByte = BYTE,
        dtNtUnsignedWord = UINT16,
    }
}
