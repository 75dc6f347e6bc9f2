namespace Almevio.NET
{
    /// <summary>
    /// Represents a parameter, an integer value with a specific object number, method number, and layer number.
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// objectNum, method and layer together identify one parameter on a device. dataType
        /// describes its value.
        /// </summary>
        int objectNum { get; set; }
        int method { get; set; }
        int layer { get; set; }
        int dataType { get; set; }
    }

    /// <summary>
    /// Represents a parameter that carries a blob of bytes as its value.
    /// </summary>
    public interface IParameterBlob : IParameter
    {
        /// <summary>
        /// The whole value, rather than a single integer.
        /// </summary>
        byte[] blobData { get; set; }
    }

    /// <summary>
    /// Represents an integer parameter. This is a parameter that only has an integer value.
    /// </summary>
    public interface IParameterInt : IParameter
    {
        int value { get; set; }
    }
}
