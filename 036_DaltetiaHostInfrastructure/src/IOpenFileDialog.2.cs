/*
 * Contract for a dialog opened by a single void Show call.
 */
namespace Daltetia.Host.Infrastructure;

public interface IOpenFileDialog
{
    void Show();
}
