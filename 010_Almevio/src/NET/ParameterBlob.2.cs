/*
 * Carries one blob update: object, method index, layer, data type and copied bytes.
 */
namespace Almevio.NET
{
    internal class ParameterBlob : IParameterBlob, IParameter
    {
        public int objectNum { get; set; }

        public int method { get; set; }

        public int layer { get; set; }

        public int dataType { get; set; }

        public byte[] blobData { get; set; }
    }
}
