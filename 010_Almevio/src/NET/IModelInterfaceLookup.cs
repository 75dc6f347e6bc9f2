/*
 * Maps an object, method and layer triple to its method information.
 */
namespace Almevio.NET
{
    public interface IModelInterfaceLookup
    {
        MethodInfo Lookup(int objectNum, int methodNum, int layerNum);
    }
}
