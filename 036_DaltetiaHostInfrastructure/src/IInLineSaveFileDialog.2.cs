/*
 * Contract whose Show returns a bool and which exposes the chosen file path.
 */
namespace Daltetia.Host.Infrastructure;

public interface IInLineSaveFileDialog
{
    bool Show();
    string FilePath { get; }
}
