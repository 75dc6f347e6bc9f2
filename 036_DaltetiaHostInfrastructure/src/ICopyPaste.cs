/*
 * Contracts for clipboard copy/paste and for objects that return deep copies.
 */
namespace Daltetia.Host.Infrastructure
{
    public interface ICopyPaste
    {
        void Copy();
        void Paste();
    }

    public interface IDeepCopy
    {
        object Copy();
    }
}
