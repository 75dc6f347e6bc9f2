/*
 * Contract for a parameterless copy action and a matching paste action.
 */
namespace Daltetia.Host.Infrastructure;

public interface ICopyPaste
{
    void Copy();
    void Paste();
}
