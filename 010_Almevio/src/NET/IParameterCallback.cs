/*
 * Receives parameter updates, with one overload for blob values and one for integer values.
 */
namespace Almevio.NET
{
    public interface IParameterCallback
    {
        void OnParam(IParameterBlob parameter);

        void OnParam(IParameterInt parameter);
    }
}
