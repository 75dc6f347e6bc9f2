/*
 * Single-method contract whose Execute call runs one parameterless step and returns nothing.
 */
namespace Daltetia.Diagnostics
{
    public interface ILoggingBootStrapProvider
    {
        void Execute();
    }
}
