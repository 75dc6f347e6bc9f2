/*
 * Holds the data type name and method name that an interface lookup returns.
 */
namespace Almevio.NET
{
    public class MethodInfo
    {
        public string StrMethodDataTypeName { get; set; }
        public string StrObjectMethodName { get; set; }
    }
}
