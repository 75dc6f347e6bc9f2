// Compiler marker for records and init-only setters; .NET Framework 4.8 does not ship it.
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit
    {
    }
}
