/*
 * Carries one integer update: object, method index, layer, data type and value.
 */
namespace Almevio.NET
{
    internal class ParameterInt : IParameterInt, IParameter
    {
        public int objectNum { get; set; }

        public int method { get; set; }

        public int layer { get; set; }

        public int dataType { get; set; }

        public int value { get; set; }
    }
}
